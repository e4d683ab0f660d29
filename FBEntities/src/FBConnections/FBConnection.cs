/*
 * Base for Graph connections: a subclass sets type in its constructor, Parse(senderId) returns a
 * downloader for that edge of the sender, and the fetched JSON then goes to Parse(JObject), which
 * hands it with this instance to FBParseUtilities.Parse and sets Parsed.
 */
using FBEntities.FBObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XFControls.Utils;

namespace FBEntities.FBConnections
{
    public class FBConnection : IFBConnection
    {
        /// <summary>
        /// Flag that indicates if the connection contains relevant data
        /// </summary>
        public bool Parsed = false;

        internal string type = "";

        public FBPaging paging;

        private string _senderId;

        public FBConnection()
        {
        }

        public WebDownloaderWrapper Parse(string senderId)
        {
            _senderId = senderId;
            // Example: senderId "me" with type "feed" gives graph.<Domain>.com/me/feed? followed
            // by the auth key.
            var url = "https://graph." + SyveNix.Settings.Domain + ".com/" + senderId + "/" + type + "?" + FBParseUtilities.authKey;
            return new WebDownloaderWrapper(url);
        }

        public void Parse(JObject o)
        {
            // A null object returns early and leaves Parsed false.
            if (o == null)
                return;

            FBParseUtilities.Parse(o, this);

            Parsed = true;
        }
    }
}
