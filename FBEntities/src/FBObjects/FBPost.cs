/*
 * Post object from Graph JSON, with comment and like connections created lazily and methods that
 * act on the post. PostOnWall sends a message in a blocking call and then fetches the created
 * post. Parse and ParseGetUser fetch a post by its id. Like, AddComment and Delete return a
 * WebDownloaderWrapper rather than a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using FBEntities.FBConnections;
using System.Web;
using XFControls.Utils;

namespace FBEntities.FBObjects
{
    public class FBPost : IFBUpdatable
    {
        /// <summary>
        /// Actions that may be invoked on this post
        /// </summary>
        public List<FBAction> actions = new List<FBAction>();

        public string attribution;

        /// <summary>
        /// Caption of the link (appears beneath the link name)
        /// </summary>
        public string caption;

        public FBComments comments;

        /// <summary>
        /// Backing field for Comments; it is separate from the comments field, which holds an
        /// FBComments value.
        /// </summary>
        protected FBCommentsConnection commentsConnection;

        public DateTime created_time;

        /// <summary>
        /// Description of the link (appears beneath the link caption)
        /// </summary>
        public string description;

        public FBFrom from;

        public string icon;

        public string id;
        
        public FBLikesConnection likes;

        public string link;

        public string message;

        public string name;

        public string picture;

        public string source;

        public FBTo to;

        public string type;

        public DateTime updated_time;

        public FBCommentsConnection Comments
        {
            get
            {
                // Created on first read, so callers get an empty connection rather than null.
                if (commentsConnection == null)
                    commentsConnection = new FBCommentsConnection();
                return commentsConnection;
            }
            protected set
            {
                commentsConnection = value;
            }
        }

        public FBLikesConnection PeopleWhoLiked
        {
            get
            {
                // Reads and writes the public likes field, so any stored value is returned
                // unchanged; only null is replaced with a new connection.
                if (likes == null)
                    likes = new FBLikesConnection();
                return likes;
            }
            set
            {
                likes = value;
            }
        }
        /// <summary>
        /// Parses a Post from a Json object
        /// </summary>
        /// <param name="text">Json object containing the post data</param>
        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }

        private UpdateEventHandler _Updated;
        public event UpdateEventHandler Updated
        {
            // Synchronized accessors lock on this instance while the handler list changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _Updated += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _Updated -= value; }
        }

        /// <summary>
        /// Sends post.message to the feed of the first recipient in post.to and waits for the
        /// response. It then builds a new post from the returned id and fetches that post. post.to
        /// must hold at least one entry.
        /// </summary>
        public static FBPost PostOnWall(FBPost post)
        {
            var data = new Dictionary<string, string>();
            data.Add("access_token", FBParseUtilities.authKeySplit);
            data.Add("message", post.message);
            var userId = post.to.data[0].id;
            var str = WebDownloader.MakeRequest(new Uri(String.Format("https://graph.{0}.com/{1}/feed", SyveNix.Settings.Domain, userId)), XFControls.Utils.HttpVerb.POST, data);
            var p = new FBPost();
            var o = JObject.Parse(str);
            // Any quote characters at either end of the returned id are removed.
            p.id = o["id"].ToString().Trim(new char[]{'"'});
            // This second request reads the full post; if it returns nothing, p keeps only its id.
            p.Parse();
            return p;
        }

        public void Parse()
        {
            if (String.IsNullOrEmpty(id))
                return;
            var url = "https://graph." + SyveNix.Settings.Domain + ".com/" + id + "?" + FBParseUtilities.authKey;
            var downloader = new XFControls.Utils.WebDownloaderWrapper(url);
            var res = downloader.Download();
            if (String.IsNullOrEmpty(res))
                return;
            var o = JObject.Parse(res);
            Parse(o);
        }

        /// <summary>
        /// id must not be null, because Contains runs before the emptiness check. An id without "_"
        /// is fetched, prefixed with the author's id and fetched again; an id that already contains
        /// "_" is fetched once.
        /// </summary>
        public void ParseGetUser()
        {
            ParseGetUser(!id.Contains("_"));
        }

        private void ParseGetUser(bool loop)
        {
            if (String.IsNullOrEmpty(id))
                return;
            var url = "https://graph." + SyveNix.Settings.Domain + ".com/" + id + "?" + FBParseUtilities.authKey;
            var downloader = new XFControls.Utils.WebDownloaderWrapper(url);
            var res = downloader.Download();
            if (String.IsNullOrEmpty(res))
                return;
            var o = JObject.Parse(res);
            Parse(o);
            if (loop)
            {
                // Example: id "456" with from.id "123" becomes "123_456" and is fetched with loop
                // false, so the recursion stops after two requests; if the first download fails,
                // the id is not prefixed.
                id = from.id + "_" + id;
                ParseGetUser(false);
            }
        }

        /// <summary>
        /// Likes something on facebook
        /// </summary>
        public WebDownloaderWrapper Like()
        {
            return FBParseUtilities.Like(id);
        }

        public WebDownloaderWrapper AddComment(string comment)
        {
            // Posts the comment text to the comments edge of this post's id through
            // FBParseUtilities.PostText.
            return FBParseUtilities.PostText(id, "comments", comment);
        }

        /// <summary>
        /// Sends the token and method=delete, so the call deletes whether it goes as DELETE
        /// (BeginDelete) or as POST.
        /// </summary>
        public WebDownloaderWrapper Delete()
        {
            var data = new Dictionary<string, string>();
            data.Add("access_token", FBParseUtilities.authKeySplit);
            data.Add("method", "delete");
            return new WebDownloaderWrapper(String.Format("https://graph.{0}.com/{1}", SyveNix.Settings.Domain, id))
                    {
                        PostData = data
                    };
        }
    }
}
