/*
 * States, click results, an event delegate and the contract for a modal with a parent panel. The
 * modal tracks its state and current height, takes clicks by point and reports an
 * XFModalClickResult.
 */
using System;
using System.Windows.Forms;
using XFControls.Utils;
using System.Drawing;
using XFControls.XFPanels.XFPanelItems;


namespace XFControls.XFPanels.XFPanelModals
{
    public enum XFModalState
    {
        Closed,
        Expanding,
        Collapsing,
        Open
    }

    public enum XFModalClickResult
    {
        Yes,
        No,
        Cancel,
        Alert
    }

    /// <summary>
    /// The handler type of IXFModal.OnSuccessAction.
    /// </summary>
    public delegate void ModalEventHandler(object sender, ModalEventArgs e);

    public interface IXFModal : IDisposable
    {
        event ModalEventHandler OnSuccessAction;

        XFPanelBase Parent { get; set; }
        XFModalState State { get; set; }
        Bitmap Buffer { get; set; }
        int CurHeight { get; set; }
        XFItemStyle Style { get; set; }

        int GetHeight();
        void ResetHeight();
        void ItemPaint(Graphics g, int x, int y);
        void SendClick(int x, int y);
        void ClearClick();
        XFModalClickResult GetClickResult();
    }
}
