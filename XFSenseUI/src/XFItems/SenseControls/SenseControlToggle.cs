/*
 * An on/off switch that draws "toggle-on" or "toggle-off" at its position and flips Enabled each
 * time a click result is requested. Its height is taken once from the "toggle-on" image; -1 means
 * it must be measured again.
 */
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlToggle : SenseControl
    {
        int _height = 0;

        public bool Enabled { get; set; }

        public SenseControlToggle()
        {
            ItemRectangle = new Rectangle();
            _height = -1;
            ItemType = XFItemType.Fixed;
        }


        public override int GetHeight()
        {
            if (_height > -1) return _height;
            // ItemRectangle takes the size of the "on" image, and both states are drawn into a
            // rectangle of that size.
            ItemRectangle = XFGraphics.GetImageRec(this, "toggle-on");
            _height = ItemRectangle.Height;
            return _height;
        }

        public override void ResetHeight()
        {
            _height = -1;
        }


        public override void ItemPaint(Graphics g, int x, int y)
        {
            if (Enabled)
                DrawUI("toggle-on", g, new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height));
            else
                DrawUI("toggle-off", g, new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height));
   
        }

        public override XFItemClickResult GetClickResult()
        {
            // Every call flips the state, so each click result query counts as one toggle.
            Enabled = !Enabled;
            return XFItemClickResult.Idle;
        }

    }
}
