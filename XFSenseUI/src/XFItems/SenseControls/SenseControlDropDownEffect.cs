/*
 * Draws a drop-down menu effect from three images (a centred "selected" strip, a menu body and a
 * bottom cap) with optional text, and removes itself when the mouse is released. The constructor
 * fixes the total height, vertical offset, extra top padding and text. ItemPaint lays out the
 * images from those values, and OnMouseUp dismisses the effect.
 */
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;
using XFControls.XFPanels;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlDropDownEffect : SenseItemBase
    {
        int _height = 0;
        int _localY = 0;
        int _localTopPadding;
        string _display;
        public SenseControlDropDownEffect(int height, int localY, int localTopPadding, string display)
        {
            _localTopPadding = localTopPadding;
            _localY = localY;
            _height = height;
            _display = display;
            Style = new XFItemStyle() { TextFont = new Font(FontFamily.GenericSansSerif, 10), TextColor = Color.Black, Padding = 10 };

        }

        public override void ItemPaint(Graphics g, int xOrg, int y)
        {
            Rectangle sel = XFGraphics.GetImageRec(this, "dropdown-selected");
            Rectangle rec = XFGraphics.GetImageRec(this, "dropdownmenu");
            Rectangle bot = XFGraphics.GetImageRec(this, "dropdownmenu-bottom");


            // Centres the selected strip horizontally, with each shift halving a value: an item
            // 480 wide and a strip 400 wide give 240 - 200 = 40.
            int w = (GetWidth() >> 1) - (sel.Width >> 1);


            // The body gets whatever height is left, so the bottom cap ends exactly at _localY +
            // _height. For example, _height 300, PaddingTop 10, cap 20 and local padding 30 give a
            // body from _localY+40 to _localY+280, then the cap fills up to 300.
            var height = _height - (Style.PaddingTop + bot.Height + _localTopPadding);

            Rectangle d1 = new Rectangle(w, _localY + Style.PaddingTop + _localTopPadding, rec.Width, height);
            DrawUI("dropdownmenu", g, d1, false);

            d1 = new Rectangle(w, _localY + _height - bot.Height, bot.Width, bot.Height);
            DrawUI("dropdownmenu-bottom", g, d1, false);
            // The selected strip starts PaddingTop above the body. It is drawn last so it lies on
            // top of the body's upper edge.
            d1 = new Rectangle(w, _localY+_localTopPadding, sel.Width, sel.Height);
            DrawUI("dropdown-selected", g, d1, false);

            if (!string.IsNullOrEmpty(_display))
            {
                using (SolidBrush brushc = new SolidBrush(Style.TextColor))
                {
                    g.DrawString(_display, Style.TextFont, brushc, new RectangleF(Style.PaddingLeft + w, Style.PaddingTop + _localY + _localTopPadding, sel.Width, sel.Height));
                }
            }
        }

        public override void OnMouseUp()
        {
            // A list parent is blurred as a whole; any other parent only drops this effect.
            if (Parent is XFPanelList)
                ((XFPanelList)Parent).OnBlur();
            else Parent.ClearEffect(this);
        }

    }
}
