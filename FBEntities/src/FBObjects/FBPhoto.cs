/*
 * Photo object with its tags and image sizes, filled from Graph JSON. A photo can also be built
 * from a post URL: the fbid query value becomes the id, and the photo is fetched and parsed at
 * once. ToPost turns a photo into an FBPost for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FBEntities.FBConnections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace FBEntities.FBObjects
{
    public class FBPhoto : IFBObject
    {
        public DateTime created_time;

        public FBFrom from;

        public int height;

        public string icon;

        public string id;

        public List<FBImage> images;

        public string link;

        public string name;

        public string picture;

        public string source;

        public FBTags tags;

        public DateTime updated_time;

        public int width;
        public FBComments comments;

        public FBPhoto()
        {
            images = new List<FBImage>();
        }

        public FBPhoto(string postUrl)
        {
            // The lazy group stops at the first & or at the end of the string: for
            // "photo.php?fbid=123&set=a" the id is "123".
            var idRegEx = new Regex("fbid=(?<id>.*?)(?:[&]|$)");
            images = new List<FBImage>();
            if (idRegEx.IsMatch(postUrl))
            {
                id = idRegEx.Match(postUrl).Groups["id"].Value;
                // Runs a blocking download inside the constructor; when the URL has no fbid, id
                // stays null and images stays empty.
                Parse();
            }
        }

        /// <summary>
        /// Parses a Photo from a Json object
        /// </summary>
        /// <param name="text">Json object containing the photo data</param>
        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }

        /// <summary>
        /// Fetches /{id} with the auth key and parses the result into this object; an empty id
        /// skips the request.
        /// </summary>
        public void Parse()
        {
            if (String.IsNullOrEmpty(id))
                return;
            var url = "https://graph." + SyveNix.Settings.Domain + ".com/" + id + "?" + FBParseUtilities.authKey;
            var downloader = new XFControls.Utils.WebDownloaderWrapper(url);
            var res = downloader.Download();
            // A failed download leaves res empty and the photo unchanged.
            if (String.IsNullOrEmpty(res))
                return;
            var o = JObject.Parse(res);
            Parse(o);
        }

        /// <summary>
        /// Only id, from, link, picture and created_time carry over; the type is fixed to "Photo"
        /// with Like and Comment actions, and tags and comments are not copied.
        /// </summary>
        public FBPost ToPost()
        {
            return new FBPost
            {
                id = id,
                from = from,
                link = link,
                // A photo without images, such as one built from a link without fbid, keeps its picture.
                picture = images.Count > 0 ? images.First().source : picture,
                created_time = created_time,
                type = "Photo",
                actions = new List<FBAction>
				{
					new FBAction() {name = "Like"},
					new FBAction() {name = "Comment"}
				}
            };
        }
    }

    /// <summary>
    /// Wraps the data list of tag entries found under a photo's tags.
    /// </summary>
    public class FBTags : IFBObject
    {
        public FBTags()
        {
            data = new List<FBTag>();
        }

        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }

        public List<FBTag> data;
    }

    public class FBTag : IFBObject
    {
        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }
        public DateTime created_time;
        
        public string id;
        
        public string name;
        
        public float x;
        
        public float y;
    }

    /// <summary>
    /// One size of a photo; ToPost uses the source of the first entry in images.
    /// </summary>
    public class FBImage : IFBObject
    {
        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }
        public int height;

        public string source;

        public int width;
    }
}
