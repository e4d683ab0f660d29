/*
 * One entry of the notifications list, filled by FBParseUtilities. The unread field is read as a
 * flag, where 1 means unread. MarkAsRead posts the request that FBParseUtilities.MarkAsRead builds
 * from the entry's id.
 */
namespace FBEntities.FBObjects {
    using System;

    using Newtonsoft.Json.Linq;

    using XFControls.Utils;

    public class FBNotificationListObject : IFBObject {
        public FBApplication application;
        public FBFrom from;
        public string id;
        public string link;
        public string message;
        public FBProxyPerson to;
        public string title;
        public int unread;

        public DateTime updated_time;
        public DateTime created_time;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }

        public void MarkAsRead() {
            FBParseUtilities.MarkAsRead(this.id).Post();
        }
    }
}
