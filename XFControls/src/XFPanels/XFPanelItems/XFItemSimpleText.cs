/*
 * Displays a block of text as a list item whose height comes from measuring the text wrapped to
 * the item's width. The measured height is cached until SetString or ResetHeight clears it, and
 * painting draws a bottom line and the text.
 */
using System.Drawing;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems {
	public class XFItemSimpleText : XFItemBase {

		public string Text { get; private set; }

		private int _height;

		public XFItemSimpleText() {
			init();
		}

		public XFItemSimpleText(string text) {
			Text = text;
			init();
		}

		private void init() {
			// -1 marks the height as not yet measured.
			_height = -1;
			Style = new XFItemStyle {
				SelectedBackgroundAlign = XFItemBackgroundAlign.Center,
				TextFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular)
			};
			ItemType = XFItemType.Display;
		}

		public void SetString(string text) {
			Text = text;
			ResetHeight();
		}

		public override int GetHeight() {
			if (!Visible)
				return 0;
			if (_height > 0)
				return _height;
			int setWidth = GetWidth() - (Style.PaddingLeft + Style.PaddingRight);
			// Text is measured at the width inside the left and right padding, and 5 pixels plus
			// the top and bottom padding are added.
			_height = Style.TextFont.MeasureString(Text, new Rectangle(0, 0, setWidth, 0)).Height + 5 + Style.PaddingTop + Style.PaddingBottom;

			// The bitmap is made only on the first measure, so a later change in height does not
			// resize it.
			if (Buffer == null)
				Buffer = XFBitmapFactory.GetBitmap(GetWidth(false), _height);
			return _height;
		}

		public override void ResetHeight() {
			_height = -1;
		}

		public override void ItemPaint(Graphics g, int x, int y) {
			base.ItemPaint(g, x, y);
			int setWidth = GetWidth() - (Style.PaddingLeft + Style.PaddingRight);
			using (var pen = new Pen(Color.Black)) {
				// The separator sits on the item's last pixel row.
				g.DrawLine(pen, 0, y + (_height - 1), GetWidth(), y + (_height - 1));
			}
			g.DrawString(Text, new Rectangle(x + Style.PaddingLeft, y + 2 + Style.PaddingTop, setWidth, GetHeight()), Style);
		}
	}
}
