/*
 * Full user profile from Graph JSON, with connection objects for each of the user's edges created
 * lazily. Each capitalized property returns its lowercase public field and creates an empty
 * connection on first read. Most of these properties make no request, but Friends loads the cached
 * friends list and FriendsCheckins downloads checkins in a blocking call until it has parsed them.
 * Parse passes the JSON to FBParseUtilities, marks the person parsed and raises Updated.
 * GetWebDownloader and UpdateStatus return downloaders for the caller to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FBEntities.FBConnections.User;
using System.Runtime.CompilerServices;
using XFControls.Utils;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace FBEntities.FBObjects.User
{
    public class FBPerson : IFBUpdatable
    {
        /// <summary>
        /// Becomes true on the first Parse call with a non-null object; this class never resets it.
        /// </summary>
        public bool Parsed = false;

        public string about;

        public FBActivities activities;

        public FBAlbums albums;

        public string bio;

        public string birthday;

        public FBBooks books;

        public FBCheckins checkins;

        /// <summary>
        /// Initialised to an empty list, so it is non-null before any Parse; work is set up the
        /// same way.
        /// </summary>
        public List<FBEducation> education = new List<FBEducation>();


        public string email;

        public FBEvents events;

        public FBFeed feed;

        public string first_name;

        public FBFriends friends;

        public FBCheckins friendsCheckins;

        public string gender;

        public FBGroups groups;

        /// <summary>
        /// Json.NET skips properties marked JsonIgnore, so serialization writes only the lowercase
        /// fields and never triggers the lazy creation or the FriendsCheckins download.
        /// </summary>
        [JsonIgnore]
        public FBHome Home
        {
            get
            {
                if (home == null)
                    home = new FBHome();
                return home;
            }
            protected set
            {
                home = value;
            }
        }

        [JsonIgnore]
        public FBFeed Feed
        {
            get
            {
                if (feed == null)
                    feed = new FBFeed();
                return feed;
            }
            protected set
            {
                feed = value;
            }
        }

        [JsonIgnore]
        public FBTagged Tagged
        {
            get
            {
                if (tagged == null)
                    tagged = new FBTagged();
                return tagged;
            }
            protected set
            {
                tagged = value;
            }
        }

        [JsonIgnore]
        public FBPosts Posts
        {
            get
            {
                if (posts == null)
                    posts = new FBPosts();
                return posts;
            }
            protected set
            {
                posts = value;
            }
        }

        [JsonIgnore]
        public FBPicture Picture
        {
            // The URL is built from id on first read and then kept, so read Picture only after id
            // is set; with a null id the URL has an empty id segment.
            get
            {
                if (picture == null)
                    picture = new FBPicture(id);
                return picture;
            }
            protected set
            {
                picture = value;
            }
        }

        [JsonIgnore]
        public FBFriends Friends
        {
            // Unlike the other properties, the first read also parses the cached friends JSON, so
            // the list comes from the cache without a request; with no cache it stays empty.
            get
            {
                if (friends == null)
                {
                    friends = new FBFriends();
                    friends.ParseCached();
                }
                return friends;
            }
            protected set
            {
                friends = value;
            }
        }

        [JsonIgnore]
        public FBActivities Activities
        {
            get
            {
                if (activities == null)
                    activities = new FBActivities();
                return activities;
            }
            protected set
            {
                activities = value;
            }
        }

        [JsonIgnore]
        public FBInterests Interests
        {
            get
            {
                if (interests == null)
                    interests = new FBInterests();
                return interests;
            }
            protected set
            {
                interests = value;
            }
        }

        [JsonIgnore]
        public FBMusic Music
        {
            get
            {
                if (music == null)
                    music = new FBMusic();
                return music;
            }
            protected set
            {
                music = value;
            }
        }

        [JsonIgnore]
        public FBBooks Books
        {
            get
            {
                if (books == null)
                    books = new FBBooks();
                return books;
            }
            protected set
            {
                books = value;
            }
        }

        [JsonIgnore]
        public FBMovies Movies
        {
            get
            {
                if (movies == null)
                    movies = new FBMovies();
                return movies;
            }
            protected set
            {
                movies = value;
            }
        }

        [JsonIgnore]
        public FBTelevision Television
        {
            get
            {
                if (television == null)
                    television = new FBTelevision();
                return television;
            }
            protected set
            {
                television = value;
            }
        }

        [JsonIgnore]
        public FBLikes Likes
        {
            get
            {
                if (likes == null)
                    likes = new FBLikes();
                return likes;
            }
            protected set
            {
                likes = value;
            }
        }

        [JsonIgnore]
        public FBPhotos Photos
        {
            get
            {
                if (photos == null)
                    photos = new FBPhotos();
                return photos;
            }
            protected set
            {
                photos = value;
            }
        }

        [JsonIgnore]
        public FBAlbums Albums
        {
            get
            {
                if (albums == null)
                    albums = new FBAlbums();
                return albums;
            }
            protected set
            {
                albums = value;
            }
        }

        [JsonIgnore]
        public FBStatuses Statuses
        {
            get
            {
                if (statuses == null)
                    statuses = new FBStatuses();
                return statuses;
            }
            protected set
            {
                statuses = value;
            }
        }

        [JsonIgnore]
        public FBLinks Links
        {
            get
            {
                if (links == null)
                    links = new FBLinks();
                return links;
            }
            protected set
            {
                links = value;
            }
        }

        [JsonIgnore]
        public FBNotes Notes
        {
            get
            {
                if (notes == null)
                    notes = new FBNotes();
                return notes;
            }
            protected set
            {
                notes = value;
            }
        }

        [JsonIgnore]
        public FBEvents Events
        {
            get
            {
                if (events == null)
                    events = new FBEvents();
                return events;
            }
            protected set
            {
                events = value;
            }
        }

        [JsonIgnore]
        public FBInbox Inbox
        {
            get
            {
                if (inbox == null)
                    inbox = new FBInbox();
                return inbox;
            }
            protected set
            {
                inbox = value;
            }
        }

        /// <summary>
        /// A new FBInbox has type "inbox", the same edge that Inbox uses.
        /// </summary>
        [JsonIgnore]
        public FBInbox Outbox
        {
            get
            {
                if (outbox == null)
                    outbox = new FBInbox();
                return outbox;
            }
            protected set
            {
                outbox = value;
            }
        }

        [JsonIgnore]
        public FBCheckins Checkins
        {
            get
            {
                if (checkins == null)
                    checkins = new FBCheckins();
                return checkins;
            }
            protected set
            {
                checkins = value;
            }
        }

        [JsonIgnore]
        public FBCheckins FriendsCheckins
        {
            // Every read before a successful parse makes a blocking download. An empty response
            // returns null and leaves the field unparsed, so the next read tries again.
            get
            {
                if (friendsCheckins == null)
                    friendsCheckins = new FBCheckins();

                if (!friendsCheckins.Parsed)
                {
                    // The query goes to search with type=checkin rather than to this person's id,
                    // so the result does not depend on id.
                    var url = "https://graph." + SyveNix.Settings.Domain + ".com/search?type=checkin&" + FBParseUtilities.authKey;
                    var downloader = new WebDownloaderWrapper(url);
                    var res = downloader.Download();
                    if (String.IsNullOrEmpty(res))
                        return null;
                    var o = JObject.Parse(res);
                    friendsCheckins.Parse(o);
                }
                return friendsCheckins;
            }
            // Unlike most connection properties here, the setter is public; a connection that is
            // already parsed is returned without a download.
            set
            {
                friendsCheckins = value;
            }
        }

        [JsonIgnore]
        public FBGroups Groups
        {
            get
            {
                if (groups == null)
                    groups = new FBGroups();
                return groups;
            }
            set
            {
                groups = value;
            }
        }

        public XFControls.Utils.WebDownloaderWrapper UpdateStatus(string status)
        {
            // Passes the status text as one name-value pair in the string array to the REST method
            // status.set.
            return FBParseUtilities.PostTextREST(id, "status.set", new string[] { "status", status });
        }

        public void Poke()
        {
        }

        /// <summary>
        /// Returns null for an empty id; otherwise it returns a downloader for /{id} with the auth
        /// key, whose result the caller can pass to Parse.
        /// </summary>
        public WebDownloaderWrapper GetWebDownloader()
        {
            if (String.IsNullOrEmpty(id))
                return null;
            // Example: id "42" gives graph.<Domain>.com/42? followed by the auth key.
            var url = "https://graph." + SyveNix.Settings.Domain + ".com/" + id + "?" + FBParseUtilities.authKey;
            return new WebDownloaderWrapper(url);
        }

        public FBHome home;

        public FBObject hometown;

        public string id;

        public FBInbox inbox;

        public string[] interested_in;

        public FBInterests interests;

        public string last_name;

        public FBLikes likes;

        public string link;

        public FBLinks links;

        public FBObject location;

        public string[] meeting_for;

        public FBMovies movies;

        public FBMusic music;

        public string name;

        public FBNotes notes;

        public FBInbox outbox;

        public FBPhotos photos;

        public FBPicture picture;

        public string political;

        public FBPosts posts;

        public string quotes;

        public string relationship_status;

        public string religion;

        public FBPerson significant_other;

        public FBStatuses statuses;

        public FBTagged tagged;

        public FBTelevision television;

        public int timezone;

        public DateTime updated_time;

        public bool verified;

        public string website;

        public List<FBWork> work = new List<FBWork>();

        /// <summary>
        /// Handler list behind Updated; Parse and Update invoke it.
        /// </summary>
        private UpdateEventHandler _Updated;

        /// <summary>
        /// Parses a Person from a Json object
        /// </summary>
        /// <param name="o">Json object containing the person data</param>
        public void Parse(JObject o)
        {
            if (o == null)
                return;

            Parsed = true;

            FBParseUtilities.Parse(o, this);

            if (_Updated != null)
                _Updated(this, new EventArgs());
        }
        public event UpdateEventHandler Updated
        {
            // Synchronized accessors lock on this instance while the handler list changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _Updated += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _Updated -= value; }
        }
        /// <summary>
        /// Raises Updated with empty EventArgs without parsing or changing any data.
        /// </summary>
        public void Update()
        {
            if (_Updated != null)
                _Updated(this, new EventArgs());
        }
    }
}
