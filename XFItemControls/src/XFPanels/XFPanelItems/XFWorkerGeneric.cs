using System;
using XFControls.XFPanels.XFPanelItems;

namespace XFItemControls.XFPanels.XFPanelItems
{
    /// <summary>
    /// A loading worker whose work is whatever its Work handlers do.
    /// </summary>
    public class XFWorkerGeneric : IXFItemLoadingWorker
    {
        public event EventHandler Work;
        public event EventHandler WorkerDone;
        public WorkerSyncState AsyncState { get; set; }

        public void DoWork()
        {
            if (Work != null)
                Work(this, EventArgs.Empty);
            // A handler may dispose the worker, which drops the done handlers.
            if (WorkerDone != null)
                WorkerDone(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Work = null;
            WorkerDone = null;
        }
    }
}
