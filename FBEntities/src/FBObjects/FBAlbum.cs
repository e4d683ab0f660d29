/*
 * Models an album read from the graph endpoint and prepares the request that creates a new one.
 * Parse fills the fields through FBParseUtilities and then rebuilds picture from the id it just
 * read. Create reads only name and description and returns a wrapper with PostData set; nothing is
 * sent until the caller runs it.
 */
namespace FBEntities.FBObjects {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FBEntities.FBConnections.User;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using XFControls.Utils;
    
    public class FBAlbum : IFBObject {
        public FBComments comments;
        public int count;
        public DateTime created_time;
        public string description;
        public FBFrom from;
        public string id;
        public string link;
        public string location;
        public string name;
        protected FBPhotos photos;
        public string picture;
        public string type;
        public DateTime updated_time;

        /// <summary>
        /// Created on first read, so callers never get null even before any photos are loaded.
        /// </summary>
        public FBPhotos Photos {
            get {
                if (this.photos == null) this.photos = new FBPhotos();

                return this.photos;
            }

            protected set {
                this.photos = value;
            }
        }

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);

            // Overwrites any parsed picture value with a URL built from the id just parsed and the
            // shared authKey query string.
            this.picture = "https://graph." + SyveNix.Settings.Domain + ".com/" + this.id + "/picture?" + FBParseUtilities.authKey;
        }

        public WebDownloaderWrapper Create() {
            var postData = new Dictionary<string, string>();
            postData.Add("access_token", FBParseUtilities.authKeySplit);
            postData.Add("name", this.name);

            // An empty or null description is left out of the form rather than sent blank.
            if (!string.IsNullOrEmpty(this.description)) postData.Add("description", this.description);

            return new WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/me/albums") { PostData = postData };
        }
    }
}
