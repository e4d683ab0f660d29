/*
 * Holds data for asynchronous HTTP work. PercentCompleteArgs carries a progress figure in an
 * event. RequestState bundles a request, a completion handler and an optional byte payload.
 */
using System;
using System.Net;

namespace XFControls.Utils
{
    public class PercentCompleteArgs : EventArgs
    {
        int percent;

        /// <summary>
        /// The value is stored as given, with no range check, so callers decide whether it runs
        /// from 0 to 100.
        /// </summary>
        public PercentCompleteArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent
        {
            get { return percent; }
            set { percent = value; }
        }
    }

    public class RequestState
    {
        HttpWebRequest request;
        byte[] _data;
        public EventHandler<SuccessEventArgs> OnComplete;

        public HttpWebRequest Request
        {
            get { return request; }
            set { request = value; }
        }
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so Request and OnComplete are set before
        /// Data; the other constructor leaves Data null.
        /// </summary>
        public RequestState(HttpWebRequest request, EventHandler<SuccessEventArgs> complete, byte[] data) : this(request, complete)
        {
            Data = data;
        }

        public RequestState(HttpWebRequest request, EventHandler<SuccessEventArgs> complete)
        {
            Request = request;
            OnComplete = complete;
        }
    }
}
