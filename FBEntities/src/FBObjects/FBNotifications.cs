/*
 * Keeps the current notification list and notification summary in step with two endpoints, and
 * raises events when they change. The constructor queues one fetch of each on the thread pool.
 * StartUpdates adds a Forms timer that queues both again every interval, and ManualUpdate runs
 * both on the calling thread. Each fetch replaces _list or _notification wholesale, and the change
 * events fire on whichever thread ran the fetch. Dispose stops the timer and drops every
 * subscriber.
 */
namespace FBEntities.FBObjects {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using XFControls.Utils;

    public class FBNotifications : IUpdateable, IDisposable {
        /// <summary>
        /// Both URLs end in &amp; so the constructor can append the authKey query string directly.
        /// </summary>
        private readonly string getListUrl = string.Format("https://graph.{0}.com/me/notifications/?include_read=1&", SyveNix.Settings.Domain); 
        private readonly string getUrl = string.Format("https://api.{0}.com/method/notifications.get?format=JSON&", SyveNix.Settings.Domain);
        private List<FBNotificationListObject> _list;
        private FBNotificationObject _notification;
        private Timer _timer;

        public event EventHandler Updated;

        public bool Show {
            set;
            get;
        }

        /// <summary>
        /// Timer interval in milliseconds: one minute.
        /// </summary>
        private int time = 60000;

        public FBNotifications() {
            this.getUrl += FBParseUtilities.authKey;
            this.getListUrl += FBParseUtilities.authKey;
            this._list = new List<FBNotificationListObject>();

            var updateNoti = new System.Threading.WaitCallback(updateNotification);
            var updateListCallback = new System.Threading.WaitCallback(updateList);

            System.Threading.ThreadPool.QueueUserWorkItem(updateNoti);
            System.Threading.ThreadPool.QueueUserWorkItem(updateListCallback);
        }

        public void StartUpdates() {
            // Disposing any earlier timer keeps repeated calls from leaving two timers queuing
            // fetches.
            if (this._timer != null) this._timer.Dispose();
            this._timer = new Timer();
            this._timer.Interval = time;
            this._timer.Tick += new EventHandler((object o, EventArgs e) => {
                var updateNoti = new System.Threading.WaitCallback(updateNotification);
                var updateListCallback = new System.Threading.WaitCallback(updateList);

                System.Threading.ThreadPool.QueueUserWorkItem(updateNoti);
                System.Threading.ThreadPool.QueueUserWorkItem(updateListCallback);
            });
            this._timer.Enabled = true;
        }

        public int GetNumber() {
            // Counts entries whose unread flag is 1, the same figure Parse compares between
            // fetches.
            return this._list.Where(i => i.unread == 1).Count();
        }

        public void OnClick() {
            if (this.Clicked != null) this.Clicked(this, new EventArgs());
        }

        public event EventHandler Clicked;
        public event UpdateEventHandler ListUpdated;
        public event UpdateEventHandler NotificationUpdated;

        public List<FBNotificationListObject> GetNotificationList() {
            // Puts unread entries first, then the newest updated_time first, and returns a new
            // list each time.
            return this._list.OrderByDescending(i => i.unread).ThenByDescending(i => i.updated_time).ToList<FBNotificationListObject>();
        }

        public FBNotificationObject GetNotifictaions() {
            return this._notification;
        }

        public void ManualUpdate() {
            // Runs synchronously on the caller's thread, list first, and raises the same events as
            // the timed fetches.
            this.updateList(null);
            this.updateNotification(null);
        }

        private void updateList(object val) {
            var webr = new WebDownloaderWrapper(this.getListUrl);
            string list = webr.Download();
            if (string.IsNullOrEmpty(list)) {
                return;
            }

            Parse(list);
        }

        public void Parse(string json) {
            var obj = JObject.Parse(json);
            var val = (obj["data"] as JArray);
            var list = new List<FBNotificationListObject>();

            // Without a data array the previous list is kept unchanged and no event fires.
            if (val == null) {
                return;
            }

            foreach (var v in val) {
                // Null entries are skipped rather than parsed into empty objects.
                if (v.Type == JTokenType.Null) {
                    continue;
                }

                var no = new FBNotificationListObject();
                no.Parse(v as JObject);
                list.Add(no);
            }

            // The fetched list is always kept; a change, which raises the events, is detected only
            // through the unread count.
            int count = _list.Where(i => i.unread == 1).Count();
            int newCount = list.Where(i => i.unread == 1).Count();
            this._list = list;
            if (count == newCount) {
                return;
            }

            // Show is true only when the unread count grew. For example, 2 unread before and 3 now
            // gives true, and 3 before and 1 now gives false; both cases raise the events.
            this.Show = (count < newCount);
            if (this.ListUpdated != null) this.ListUpdated(this, new EventArgs());
            if (this.Updated != null) this.Updated(this, new EventArgs());
        }

        private void updateNotification(object val) {
            var webr = new WebDownloaderWrapper(this.getUrl);
            string resp = webr.Download();
            if (string.IsNullOrEmpty(resp)) {
                return;
            }

            var obj = JObject.Parse(resp);
            var noo = new FBNotificationObject(obj);

            // The first successful fetch always raises the events; later fetches raise them only
            // when Equals reports a change in counts.
            if (this._notification == null || !this._notification.Equals(noo)) {
                this._notification = noo;
                if (this.NotificationUpdated != null) this.NotificationUpdated(this, new EventArgs());
                if (this.Updated != null) this.Updated(this, new EventArgs());
            }   
        }

        public void Dispose() {
            if (this._timer != null) this._timer.Dispose();
            this.Updated = null;
            this.Clicked = null;
            this.ListUpdated = null;
            this.NotificationUpdated = null;
        }
    }
}
