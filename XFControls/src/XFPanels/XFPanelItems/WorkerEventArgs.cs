/*
 * Event data carrying the loading worker that is passed to handlers; the Worker property can be
 * reassigned after construction.
 */
using System;

namespace XFControls.XFPanels.XFPanelItems
{
    public class WorkerEventArgs : EventArgs
    {
        IXFItemLoadingWorker _worker;
        public WorkerEventArgs(IXFItemLoadingWorker _worker)
        {
            this.Worker = _worker;
        }

        public IXFItemLoadingWorker Worker
        {
            get { return _worker; }
            set { _worker = value; }
        }
    }
}
