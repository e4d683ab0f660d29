/*
 * Wraps one URL in asynchronous GET, POST, DELETE and file downloads through AsyncWebDownloader,
 * and in blocking Download and Post calls through WebDownloader. Each Begin method sets
 * IsDownloading and starts a timer that first ticks after one second and then every half second.
 * It then sends the request with Callback or CallbackFile as the completion. The callback clears
 * IsDownloading. On success it disposes the timer and raises GetResults, or it runs the image
 * callbacks and raises DownloadFileComplete. On failure the timer stays alive, so its next tick
 * releases the old request and calls the same Begin method again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using XFControls.Utils;
using GetImageDelegate = XFControls.Utils.XFGraphics.GetImageDelegate;

namespace XFControls.Utils
{
    public class WebDownloaderWrapper : IDisposable
    {
        /// <summary>
        /// Each Begin method sets this and the completion callbacks clear it; while it is true,
        /// further Begin calls and timer ticks return at once.
        /// </summary>
        public bool IsDownloading;
        #region "Properties"

        public string Url { get; private set; }

        public event EventHandler<TextEventArgs> GetResults;
        public event EventHandler DownloadFileComplete;

        /// <summary>
        /// After a successful file download, each delegate receives the downloaded MemoryStream in
        /// list order, before DownloadFileComplete is raised.
        /// </summary>
        public List<GetImageDelegate> GetImageCallbacks = new List<GetImageDelegate>();
        public object Tag;

        /// <summary>
        /// The constructor sets an empty dictionary; Begin methods send it with MakeRequest only
        /// when it has entries, while Download and Post only test it for null.
        /// </summary>
        public Dictionary<string, string> PostData { get; set; }

        #endregion
        //
        // Constructors
        //
        public WebDownloaderWrapper(string url)
        {
            Url = url;
            PostData = new Dictionary<string, string>();
        }

        #region "Methods"

        /// <summary>
        /// The check _tries++ &lt; 4 passes for tries 0 to 3, so at most four restarts follow the
        /// first attempt.
        /// </summary>
        private const int _webRetries = 4;
        bool _error;
        Timer _redoTimer;
        /// <summary>
        /// Nothing in the shown code resets this, so retries used by one Begin method reduce those
        /// left for the others on the same instance.
        /// </summary>
        int _tries;
        /// <summary>
        /// Handle of the request in flight; it is released with ClearAsync before each retry and in
        /// Dispose.
        /// </summary>
        IAsyncResult _result;
        
        /// <summary>
        /// Invokes an async Post Request to the server
        /// Note: Must bind to GetResults event.
        /// </summary>
        public void BeginPost()
        {
            if (IsDownloading) return;

            IsDownloading = true;
            _redoTimer = new Timer(RedoTimerTickPost, null, 1000, 500);
            _result = Utils.AsyncWebDownloader.MakeRequest(new Uri(Url), HttpVerb.POST, PostData, Callback);
        }
        public void BeginDelete()
        {
            if (IsDownloading) return;

            IsDownloading = true;
            _redoTimer = new Timer(RedoTimerTickDelete, null, 1000, 500);
            _result = Utils.AsyncWebDownloader.MakeRequest(new Uri(Url), HttpVerb.DELETE, PostData, Callback);
        }
        /// <summary>
        /// Invokes an async request to the server.
        /// Note: Must bind to GetResults event.
        /// </summary>
        public void BeginDownload()
        {
            if (IsDownloading) return;

            IsDownloading = true;
            _redoTimer = new Timer(RedoTimerTick, null, 1000, 500);
            // A non-empty PostData turns the GET into a MakeRequest call that carries the pairs;
            // otherwise DownloadData fetches the plain URL.
            if (PostData != null && PostData.Count > 0)
                _result = Utils.AsyncWebDownloader.MakeRequest(new Uri(Url), HttpVerb.GET, PostData, Callback);
            else
                _result = Utils.AsyncWebDownloader.DownloadData(Url, Callback);
        }

        /// <summary>
        /// Invokes an async file download from the server
        /// Note: Must bind to DownloadFileComplete event.
        /// </summary>
        public void BeginDownloadFile()
        {
            if (IsDownloading) return;

            IsDownloading = true;
            _redoTimer = new Timer(RedoTimerTickFile, null, 1000, 500);
            if (PostData != null && PostData.Count > 0)
                _result = Utils.AsyncWebDownloader.MakeRequest(new Uri(Url), HttpVerb.GET, PostData, CallbackFile);
            else
                _result = Utils.AsyncWebDownloader.DownloadDataFile(Url, CallbackFile);
        }

        void RedoTimerTick(object state)
        {
            // A tick gets past this check only after a callback has cleared IsDownloading without
            // disposing this timer, which happens when the request failed.
            if (IsDownloading) return;

            // The old timer is disposed because the Begin call below creates a new one; once the
            // retries run out nothing restarts, and IsDownloading stays false.
            _redoTimer.Dispose();
            Utils.AsyncWebDownloader.ClearAsync(_result);

            if (_tries++ < _webRetries)
            {
                BeginDownload();
            }
        }
        void RedoTimerTickPost(object state)
        {
            if (IsDownloading) return;

            _redoTimer.Dispose();
            Utils.AsyncWebDownloader.ClearAsync(_result);

            if (_tries++ < _webRetries)
            {
                BeginPost();
            }
        }
        void RedoTimerTickDelete(object state)
        {
            if (IsDownloading) return;

            _redoTimer.Dispose();
            Utils.AsyncWebDownloader.ClearAsync(_result);

            if (_tries++ < _webRetries)
            {
                BeginDelete();
            }
        }
        void RedoTimerTickFile(object state)
        {
            if (IsDownloading) return;

            _redoTimer.Dispose();
            Utils.AsyncWebDownloader.ClearAsync(_result);

            // An OutOfMemoryException thrown while restarting the file download is caught and
            // dropped here, so it does not escape the timer callback.
            try
            {
                if (_tries++ < _webRetries)
                {
                    BeginDownloadFile();
                }
            }catch(OutOfMemoryException)
            {
            }
        }

        /// <summary>
        /// Downloads the page and return the results.
        /// </summary>
        /// <returns></returns>
        public string Download()
        {
            // Blocking form that runs on the calling thread and returns the response text; with
            // the constructor's empty dictionary it still goes through MakeRequest.
            return PostData != null ? 
                WebDownloader.MakeRequest(new Uri(Url), HttpVerb.GET, PostData) : 
                WebDownloader.DownloadHTML(Url);
        }
        public string Post()
        {
            // When PostData is null, this calls DownloadHTML with the URL alone instead of sending
            // a POST request.
            return PostData != null ?
                WebDownloader.MakeRequest(new Uri(Url), HttpVerb.POST, PostData) :
                WebDownloader.DownloadHTML(Url);
        }

        private void Callback(object text, SuccessEventArgs args)
        {
            _error = !args.Success;
            // Disposing the timer after success stops any retry; it goes before IsDownloading is
            // cleared, so no tick starts the request again.
            if (args.Success)
                _redoTimer.Dispose();
            IsDownloading = false;

            if (!args.Success) return;

            // Lowers the priority of the thread running this callback, so GetResults handlers run
            // at the lowest priority.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            // The result is turned into a string with ToString, so a successful completion must
            // pass a non-null object.
            if (GetResults != null)
                GetResults(this, new TextEventArgs(text.ToString()));
        }

        private void CallbackFile(object mem, SuccessEventArgs args)
        {
            _error = !args.Success;
            if (args.Success)
                _redoTimer.Dispose();
            IsDownloading = false;

            if (!args.Success) return;

            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            for (var i = 0; i < GetImageCallbacks.Count; i++ )
            {
                // The cast expects the file download to pass a MemoryStream; every callback
                // receives the same stream instance.
                GetImageCallbacks[i]((System.IO.MemoryStream)mem);
            }
            if (DownloadFileComplete != null)
                DownloadFileComplete(this, EventArgs.Empty);
        }
        #endregion

        public void Dispose()
        {
            // No request was ever started, so there is no timer or async handle to release.
            if (_result == null) return;
            if (_redoTimer != null)
                _redoTimer.Dispose();

            AsyncWebDownloader.ClearAsync(_result);
        }
    }
}
