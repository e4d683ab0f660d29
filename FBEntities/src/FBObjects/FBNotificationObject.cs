/*
 * Summarises the notifications.get response: unread counts and latest ids for messages, pokes and
 * shares, plus id lists of friend, group and event requests. Everything is read once, in the
 * constructor. FBNotifications compares instances with Equals to decide whether to raise its
 * update events.
 */
namespace FBEntities.FBObjects {
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    public class FBNotificationObject {
        public List<long> EventRequests;
        public List<long> FriendRequests;
        public List<long> GroupRequests;

        public long MostRecentMessageId;
        public long MostRecentPokeId;
        public long MostRecentShareId;

        public int UnreadMessages;
        public int UnreadPokes;
        public int UnreadShares;

        public FBNotificationObject(JObject obj) {
            this.FriendRequests = new List<long>();
            this.GroupRequests = new List<long>();
            this.EventRequests = new List<long>();

            var messages = (obj["messages"] as JObject);
            var pokes = (obj["pokes"] as JObject);
            var shares = (obj["shares"] as JObject);
            // If any of the three summary objects is missing, the instance stays at zero counts
            // and empty lists.
            if (messages == null || pokes == null || shares == null) {
                return;
            }

            // A missing request array counts as an empty one.
            var friend_requests = (obj["friend_requests"] as JArray) ?? new JArray();
            var group_invites = (obj["group_invites"] as JArray) ?? new JArray();
            var event_invites = (obj["event_invites"] as JArray) ?? new JArray();

            // Each value is read only when present, so a missing key leaves the field at 0. The
            // casts use Json.NET's explicit token conversions.
            if (messages["unread"] != null) this.UnreadMessages = (int)messages["unread"];
            if (messages["most_recent"] != null) this.MostRecentMessageId = (long)messages["most_recent"];
            if (pokes["unread"] != null) this.UnreadPokes = (int)pokes["unread"];
            if (pokes["most_recent"] != null) this.MostRecentPokeId = (long)pokes["most_recent"];
            if (shares["unread"] != null) this.UnreadShares = (int)shares["unread"];
            if (shares["most_recent"] != null) this.MostRecentShareId = (long)shares["most_recent"];

            // doing a hard update on the request
            foreach (var v in friend_requests) {
                // Each element goes through an explicit long cast, so the arrays are expected to
                // hold numeric ids.
                this.FriendRequests.Add((long)v);
            }

            foreach (var v in group_invites) {
                this.GroupRequests.Add((long)v);
            }

            foreach (var v in event_invites) {
                this.EventRequests.Add((long)v);
            }
        }

        public override bool Equals(object obj) {
            if (obj is FBNotificationObject) {
                FBNotificationObject no = obj as FBNotificationObject;

                // Only unread counts and list sizes are compared. The most-recent ids and the ids
                // inside the lists are ignored, so swapping one request for another still counts
                // as equal.
                return this.UnreadMessages == no.UnreadMessages
                    && this.UnreadPokes == no.UnreadPokes
                    && this.UnreadShares == no.UnreadShares
                    && this.FriendRequests.Count == no.FriendRequests.Count
                    && this.GroupRequests.Count == no.GroupRequests.Count
                    && this.EventRequests.Count == no.EventRequests.Count;
            }

            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
