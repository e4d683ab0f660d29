/*
 * A fixed-height section divider: the base paints the "topic-spacer" background image, then Text
 * is drawn in bold monospace at the left and top padding.
 */
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;

namespace XFSenseUI.XFItems
{
    public class SenseItemDivider : SenseItemBase
    {
        #region Private members
        private int _height;
        #endregion

        #region Properties
        public string Text { get; set; }
        #endregion

        #region Constructor
        public SenseItemDivider()
        {
            // Height is fixed at 32 and Text is never measured, so long text is neither wrapped
            // nor cut.
            _height = 32;
            Style = new XFItemStyle()
            {
                BackgroundImageString = "topic-spacer",
                TextFont = new Font(FontFamily.GenericMonospace, 8, FontStyle.Bold),
                TextColor = Color.FromArgb(239, 235, 239),
                Padding = 5,
                PaddingBottom = 12,
                PaddingLeft = 10,
                PaddingRight = 16
            };
        }
        #endregion

        #region Overrides
        public override int GetHeight()
        {
            return _height;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);

            using (SolidBrush br = new SolidBrush(Style.TextColor))
                g.DrawString(Text, Style.TextFont, br, x + Style.PaddingLeft, y + Style.PaddingTop);
        }
        #endregion
    }
}
