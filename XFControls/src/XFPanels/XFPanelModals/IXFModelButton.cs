/*
 * Contract for a modal's button: text, selection and style, a height that can be reset, painting
 * at a point and a click result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;


namespace XFControls.XFPanels.XFPanelModals
{
    public interface IXFModelButton : IDisposable
    {
        string Text { get; set; }
        bool Selected { get;set; }
        XFItemStyle Style { get; set; }
        int GetHeight();
        void ResetHeight();
        XFModalClickResult GetClickResult();
        void ItemPaint(Graphics g, int x, int y);
    }
}
