/*
 * Holds comments fetched from the graph endpoint: FBComments wraps a list of FBComment plus an
 * FBPaging. Each FBComment can refill itself by id or be recast as an FBPost. All three types hand
 * their JSON to FBParseUtilities.
 */
namespace FBEntities.FBObjects {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FBEntities.FBConnections;

    using Newtonsoft.Json.Linq;

    using XFControls.Utils;

    public class FBComments : IFBObject {
        public int count;
        public List<FBComment> data;
        public FBPaging paging;

        public FBComments() {
            // Starts with an empty list so data is never null, even when no comments are parsed.
            this.data = new List<FBComment>();
        }

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);         
        }
    }

    public class FBComment : IFBObject {

        public DateTime created_time;
        public FBFrom from;
        public string id;
        public string message;
        public int likes;
        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }

        /// <summary>
        /// As in FBEvent.Parse, an empty or failed download leaves the comment unchanged.
        /// </summary>
        public void Parse() {
            // Without an id there is no URL to fetch, so nothing happens.
            if (string.IsNullOrEmpty(this.id)) return;

            string url = string.Format("https://graph.{0}.com/{1}?{2}", SyveNix.Settings.Domain, this.id, FBParseUtilities.authKey);
            var webr = new WebDownloaderWrapper(url);
            string json = webr.Download();
            if (string.IsNullOrEmpty(json)) return;
            var obj = JObject.Parse(json);
            this.Parse(obj);
        }

        public FBPost ToPost() {
            FBPost fbp = new FBPost();
            fbp.id = this.id;
            fbp.from = this.from;
            fbp.message = this.message;
            fbp.created_time = this.created_time;
            // Marked as a comment post. The like count moves into PeopleWhoLiked, and two actions
            // are appended, Like first and then Comment.
            fbp.type = "comment";
            fbp.PeopleWhoLiked = new FBConnections.FBLikesConnection() {
                count = this.likes
            };
            fbp.actions.Add(new FBAction() {
                name = "Like"
            });
            fbp.actions.Add(new FBAction() {
                name = "Comment"
            });

            return fbp;
        }
    }

    public class FBPaging : IFBObject {
        public string next;
        public string previous;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }
    }
}
