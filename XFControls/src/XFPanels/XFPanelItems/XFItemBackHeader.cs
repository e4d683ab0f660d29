using System.Drawing;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    /// <summary>
    /// The first row of a list reached by sliding: the "back" image; a tap slides back to the
    /// panel on the left.
    /// </summary>
    public class XFItemBackHeader : XFItemBase
    {
        private const int _padding = 5;
        private Rectangle _image;

        public XFItemBackHeader()
        {
            ItemType = XFItemType.Clickable;
            Style = new XFItemStyle
            {
                BackgroundColor = Color.FromArgb(239, 235, 239),
                SelectedBackgroundColor = Color.FromArgb(189, 182, 189),
                BorderBottomColor = Color.FromArgb(189, 182, 189)
            };
        }

        public override int GetHeight()
        {
            if (_image.IsEmpty)
                _image = this.GetImageRec("back");
            return _image.Height + 2 * _padding;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);
            DrawUI("back", g, new Rectangle(x + _padding, y + _padding, _image.Width, _image.Height));
        }

        public override XFItemClickResult GetClickResult()
        {
            OnClick();
            return XFItemClickResult.SlideRight;
        }
    }
}
