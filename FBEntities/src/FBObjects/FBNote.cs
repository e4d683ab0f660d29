/*
 * Note object parsed from Graph JSON. It converts to an FBPost for shared display, and it can
 * build a POST request that creates a note under /me/notes from its subject and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using XFControls.Utils;

namespace FBEntities.FBObjects
{
    public class FBNote : IFBObject
    {
        public FBComments comments;

        public DateTime created_time;

        public FBFrom from;

        public string icon;

        public string id;

        public string message;

        public string subject;

        public DateTime updated_time;

        /// <summary>
        /// Parses a Note from a Json object
        /// </summary>
        /// <param name="text">Json object containing the note data</param>
        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }

        /// <summary>
        /// Maps subject to the post's name and message to its description, and sets the post type
        /// to "inbox"; likes and actions are left at their defaults.
        /// </summary>
        public FBPost ToPost()
        {
            return new FBPost
            {
                id = id,
                from = from,
                name = subject,
                description = message,
                icon = icon,
                created_time = created_time,
                updated_time = updated_time,
                comments = comments,
				type = "inbox"
            };
        }

        /// <summary>
        /// Only configures a WebDownloaderWrapper whose PostData holds access_token, subject and
        /// message; this method makes no call on the wrapper.
        /// </summary>
        public WebDownloaderWrapper Create()
        {
            var data = new Dictionary<string, string>();
            data.Add("access_token", FBParseUtilities.authKeySplit);
            data.Add("subject", subject);
            data.Add("message", message);
            return new WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/me/notes")
                    {
                        PostData = data
                    };
        }
    }
}
