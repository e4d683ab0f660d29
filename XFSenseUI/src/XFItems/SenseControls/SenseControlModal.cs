/*
 * Paints a modal dialog overlay. It darkens the grandparent's client area, builds one button for
 * each flag set in the constructor's SenseControlModalButtons value, and divides the padded width
 * among those buttons. The button set is fixed when the item is created, but the list is rebuilt
 * on every paint.
 */
using System.Collections.Generic;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlModal : SenseItemBase
    {

        public string Title { get; set; }
        public SenseControl Control { get; set; }
        /// <summary>
        /// Flag combination chosen at construction; ItemPaint tests each flag on its own with a
        /// bitwise AND.
        /// </summary>
        SenseControlModalButtons _buttons;

        public SenseControlModal( SenseControlModalButtons buttons)
        {
            _buttons = buttons;
            Style = new XFItemStyle()
            {
                Padding = 40,
                PaddingBottom = 20,
                PaddingTop = 20,
                TextFont = new Font(FontFamily.GenericSansSerif, 12),
                TextColor = Color.White,
                TextAlign = XFItemTextAlign.VCenter
            };
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            List<SenseControlButton> buttons = new List<SenseControlButton>();

            // Reads Parent.Parent, so the item must sit two levels deep before it is painted.
            XFControlUtils.DrawBlackout(g, Parent.Parent.ClientRectangle);
            int width = GetWidth(false) - (Style.PaddingLeft + Style.PaddingRight);
            Rectangle local = new Rectangle(0, 0, width, 0);

            SenseControlButton cb;

            // Buttons are added in a fixed order (Cancel, Close, No, Yes, Ok), whatever order the
            // flags were combined in.
            if((_buttons & SenseControlModalButtons.Cancel) == SenseControlModalButtons.Cancel)
            {
                cb = new SenseControlButton("Cancel");
                buttons.Add(cb);
            }

            if((_buttons & SenseControlModalButtons.Close) == SenseControlModalButtons.Close)
            {
                cb = new SenseControlButton("Close");
                buttons.Add(cb);
            }

            if((_buttons & SenseControlModalButtons.No) == SenseControlModalButtons.No)
            {
                cb = new SenseControlButton("No");
                buttons.Add(cb);
            }

            if ((_buttons & SenseControlModalButtons.Yes) == SenseControlModalButtons.Yes)
            {
                cb = new SenseControlButton("Yes");
                buttons.Add(cb);
            }

            if ((_buttons & SenseControlModalButtons.Ok) == SenseControlModalButtons.Ok)
            {
                cb = new SenseControlButton("Ok");
                buttons.Add(cb);
            }

            // At least one flag must be set: with none, Count is zero and the integer division
            // throws. For example, width 400, horizontal padding 80 and two buttons give 200 - 80
            // = 120.
            local.Width = width / buttons.Count - (Style.PaddingLeft + Style.PaddingRight);
        }
    }
}
