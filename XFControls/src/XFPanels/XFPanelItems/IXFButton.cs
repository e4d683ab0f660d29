/*
 * Contract for a clickable button that has a parent panel, a size and a Clicked event, and paints
 * itself at a given point.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelModals;

namespace XFControls.XFPanels.XFPanelItems
{
    public interface IXFButton
    {
        //Properties
        XFPanelBase Parent { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        event EventHandler Clicked;
        void Click();
        void ButtonPaint(Graphics g, int x, int y);

    }

}
