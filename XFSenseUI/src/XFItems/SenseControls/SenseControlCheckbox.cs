/*
 * A checkbox item that flips Checked on each click and draws the checked or unchecked image, sized
 * from the checked image.
 */
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlCheckbox : SenseControl
    {
        private int _height;

        public bool Checked { get; set; }

        public SenseControlCheckbox()
        {
            ItemRectangle = new Rectangle();
            _height = -1;
            ItemType = XFItemType.Control;
        }

        /// <summary>
        /// The size is read from the checked image once and cached; ResetHeight sets -1 to force a
        /// new read.
        /// </summary>
        public override int GetHeight()
        {
            if (_height > -1)
                return _height;
            else
            {
                ItemRectangle = XFGraphics.GetImageRec(this, "check-checked");
                _height = ItemRectangle.Height;
                return _height;
            }
        }

        public override void ResetHeight()
        {
            _height = -1;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            DrawUI(Checked ? "check-checked" : "check-unchecked", g, new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height));
        }

        /// <summary>
        /// Toggles on every click; the result is whatever the base class returns.
        /// </summary>
        public override XFItemClickResult GetClickResult()
        {
            Checked = !Checked;
            return base.GetClickResult();
        }
    }
}
