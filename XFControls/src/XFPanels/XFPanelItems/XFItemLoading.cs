/*
 * A list item that shows a status line while a worker runs, and starts that worker the first time
 * the item is painted. DoWork either waits for the parent to finish sliding, starts the worker on
 * a background thread, or runs it on the calling thread. When the worker raises WorkerDone, the
 * item raises WorkFinished, shrinks its height to zero and asks the parent to repaint. Workers
 * that can report progress get UpdateState, so their messages replace the shown text.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    public class XFItemLoading : XFItemBase
    {
        #region worker Events
        /// <summary>
        /// Add and remove lock the instance, so handlers attached from different threads are not
        /// lost.
        /// </summary>
        public event WorkEventHandler WorkFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _workFinished += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _workFinished -= value; }
        }
        #endregion
        #region Variables
        public delegate void WorkEventHandler(object sender, WorkerEventArgs e);

        public bool Async = true;
        public bool WaitTillFinishSlide;
        /// <summary>
        /// Band height in pixels. It is halved on low-resolution screens and set to 0 when the item
        /// is hidden or the work is done.
        /// </summary>
        private int height = 50;
        private Thread _sharedThread;

        private readonly IXFItemLoadingWorker _worker;
        private bool _hasWorked;
        private EventHandler _workerDone;
        private WorkEventHandler _workFinished;

        private String _status = "Loading...";
        private EventHandler _finishSlide;
        #endregion

        #region Constructor
        public XFItemLoading(IXFItemLoadingWorker worker, bool visible) : this(worker)
        {
            // This runs after the other constructors, so a hidden item ends at 0 even after the
            // resolution halving.
            if (!visible) height = 0;
        }

        public XFItemLoading(IXFItemLoadingWorker worker) : this()
        {
            _worker = worker;
            if (worker is IXFItemUpdatingWorker)
                ((IXFItemUpdatingWorker)worker).WorkerUpdate = UpdateState;
        }

        public XFItemLoading()
        {
            _hasWorked = false;
            Style = new XFItemStyle
            {
                BackgroundColor = Color.White,
                TextColor = Color.White,
                TextFont =
                    new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold)
            };

            ItemType = XFItemType.Display;

            switch (XFGraphics.GetScreenResolution())
            {
                case ScreenResolution.QVGA:
                case ScreenResolution.RotatedQVGA:
                case ScreenResolution.Unknown:
                    // Shifting right by one halves the height, so 50 becomes 25.
                    height = height >> 1;
                    break;
            }

            // The worker may raise this from its own thread. Off the UI thread it calls Damage on
            // a parent that is not yet disposed; on the UI thread it calls Invalidate.
            _workerDone = (o, e) =>
            {
                if (_workFinished != null)
                    _workFinished(this, new WorkerEventArgs(_worker));

                height = 0;
                if (Parent.InvokeRequired)
                {
                    if (!Parent.IsDisposed)
                    {
                        Parent.Damage(true);
                    }
                }
                else
                    Parent.Invalidate();
            };
        }
        #endregion

        #region Methods
        public override int GetHeight()
        {
            // The buffer is created lazily, and only when there is height to draw into.
            if (Buffer == null && height > 0)
                Buffer = XFBitmapFactory.GetBitmap(GetWidth(false), height);

            return height;
        }

        public void UpdateState(String state)
        {
            // Because this flag is set here, a status update that arrives before the first paint
            // also stops DoWork from starting the worker.
            _hasWorked = true;
            _status = state;
            Invalidate(true, ThreadPriority.AboveNormal);
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);
            if (!_hasWorked)
            {
                DoWork();
            }
            int width = GetWidth();

            DrawUI("loading_bg", g, new Rectangle(x, y, width, height));

            // This centers the text. With width 240 and a text width of 80, i = 120 - 40 = 80.
            int i = width >> 1;
            if (Style == null) return;
            i -= (int)(g.MeasureString(_status, Style.TextFont).Width / 2);
            using( SolidBrush s = new SolidBrush(Style.TextColor))
                g.DrawString(_status, Style.TextFont, s, i, y + 2);
        }

        public void DoWork()
        {
            if (_hasWorked) return;
            if (WaitTillFinishSlide && Parent != null && Parent.State != States.Idle)
            {
                // A non-null _finishSlide means the retry is already registered, so repeated
                // paints during a slide add only one handler.
                if (_finishSlide != null) return;
                _finishSlide = (o, e) => DoWork();
                Parent.OnFinishSlide += _finishSlide;
            }
            else
            {
                if (_finishSlide != null)
                    Parent.OnFinishSlide -= _finishSlide;
                // The flag is set before the worker starts, so later paints do not launch it a
                // second time.
                _hasWorked = true;
                // ForceSync overrides everything else. ForceAsync uses a thread even when Async is
                // false. Otherwise Async decides.
                if (_worker != null && (Async || _worker.AsyncState == WorkerSyncState.ForceAsync) &&
                    _worker.AsyncState != WorkerSyncState.ForceSync)
                {
                    ThreadStart t = new ThreadStart(doWork);
                    _sharedThread = new Thread(t) { IsBackground = true };
                    _sharedThread.Start();

                }
                else
                {
                    doWork();
                }
            }
        }

        private void doWork()
        {
            // The done handler is subscribed before DoWork starts, so a completion raised during
            // the call is still seen.
            if (_worker == null) return;

            //Handle Worker Done with thread safety
            _worker.WorkerDone += _workerDone;

            //Start work
            _worker.DoWork();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Handlers are cleared first, so a worker that finishes during disposal raises no
            // WorkFinished.
            _workFinished = null;

            if (_worker == null) return;
            _worker.Dispose();
        }
        #endregion
    }
}
