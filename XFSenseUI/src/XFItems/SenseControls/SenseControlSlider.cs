/*
 * A horizontal slider: Percent, from 0 to 100, places a knob over a background image, with a green
 * fill up to the knob. Moving the pointer across the item sets Percent.
 */
using System;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;
using System.Windows.Forms;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlSlider : SenseControl
    {
        private int _height;
        public int Percent { get; set; }

        public SenseControlSlider()
        {
            ItemRectangle = new Rectangle();
            _height = -1;
            ItemType = XFItemType.Control;
        }

        public override int GetHeight()
        {
            if (_height > -1)
                return _height;
            else
            {
                ItemRectangle = XFGraphics.GetImageRec(this, "slider-back");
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
            DrawUI("slider-back", g, new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height));

            Rectangle point = XFGraphics.GetImageRec(this,"slider-point");

            // The knob's left edge runs from 0 to the width minus the knob width. Example: width
            // 200, knob 20, Percent 50 gives 90.
            int loc = (int)(Percent / 100.0 * (ItemRectangle.Width - point.Width));

            // The green fill starts half a knob in and is loc wide.
            DrawUI("slider-green", g, new Rectangle(x + (point.Width >> 1), y, loc, ItemRectangle.Height), false);
            DrawUI("slider-point", g, new Rectangle(x + loc, y, point.Width, point.Height));
        }

        public override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);

            // x is relative to the item. Inside the item Percent is x*100/width, truncated, so x
            // 150 of 200 gives 75. Left of the item gives 0; at or past the right edge gives 100.
            if (x >= 0 && x < ItemRectangle.Width)
            {
                Percent = x * 100 / ItemRectangle.Width;
            }
            else if (x < 0)
                Percent = 0;
            else
                Percent = 100;

        }

        /// <summary>
        /// Knob hit test: localY must be above 0, and localX must be within a twelfth of the screen
        /// working width of the knob's left edge (under 40 on a 480-wide screen).
        /// </summary>
        internal bool OnDot(int localX, int localY)
        {
            Rectangle point = XFGraphics.GetImageRec(this, "slider-point");
            int loc = (int)(Percent / 100.0 * (ItemRectangle.Width - point.Width));
            if (localY > 0 && Math.Abs(localX - loc) < Screen.PrimaryScreen.WorkingArea.Width / 12)
                return true;
            else
                return false;
        }
    }
}
