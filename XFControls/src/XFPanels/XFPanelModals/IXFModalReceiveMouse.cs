/*
 * Adds forwarding of mouse moves and releases, with coordinates, to a modal.
 */
using System;

namespace XFControls.XFPanels.XFPanelModals
{
    public interface IXFModalReceiveMouse : IXFModal,IDisposable
    {
        void SendMouseMove(int x, int y);
        void SendMouseUp(int x, int y);
    }
}
