using System;
using System.IO;
using System.Linq;
using System.Threading;
using FBEntities;
using FBEntities.FBConnections.User;
using FBEntities.FBObjects;
using FBEntities.FBObjects.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>
    /// The Facebook stand-in, started once; the entity layer is pointed at it and signed in as
    /// the data file's user Sam.
    /// </summary>
    public class FacebookServer : IDisposable
    {
        public readonly Server Server;

        public FacebookServer()
        {
            string c = StandIns.Certs;
            Server = StandIns.Start("facebook_server.py", "--cert " + Path.Combine(c, "localhost.pem") + " --key " + Path.Combine(c, "localhost.key"));
            SyveNix.Settings.Domain = "stub@localhost:" + Server.Port + "/fb";
            // authKey is the whole query pair that is appended after "?" in each request.
            FBParseUtilities.authKey = "access_token=sam-token";
        }

        public static JObject Get(string path)
        {
            // Returns the parsed JSON for any Graph path, which lets tests check what the server
            // holds after a write.
            return JObject.Parse(new XFControls.Utils.WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/" + path + "?" + FBParseUtilities.authKey).Download());
        }

        public void Dispose() { Server.Dispose(); }
    }

    [CollectionDefinition("facebook")]
    public class FacebookCollection : ICollectionFixture<FacebookServer> { }

    /// <summary>The entity jobs through the FB classes against stubs/facebook_server.py.</summary>
    [Collection("facebook")]
    public class FBTests
    {
        public FBTests(FacebookServer server) { }

        private static FBPost NewWallPost(string text)
        {
            // Posts to id 1001, which the tests below read back as Alice Archer.
            return FBPost.PostOnWall(new FBPost { message = text, to = new FBTo { data = { new FBProxyPerson { id = "1001" } } } });
        }

        [Fact]
        public void ReadsObjectsAndConnections()
        {
            var me = new FBPerson { id = "me" };
            // "me" resolves to Sam, and nested objects such as hometown and education's
            // concentrations are parsed too.
            me.Parse(JObject.Parse(me.GetWebDownloader().Download()));
            Assert.Equal("Sam Sample", me.name);
            Assert.Equal("Springfield", me.hometown.name);
            Assert.Equal(new[] { "Physics", "Music" }, me.education.Single().concentration.Select(c => c.name));

            FBHome home = me.Home;
            home.Parse(JObject.Parse(home.Parse(me.id).Download()));
            Assert.True(home.Parsed);
            FBPost photoPost = home.data.Single(p => p.type == "photo");
            Assert.Equal("Bob Baker", photoPost.from.name);
            Assert.Equal(2, photoPost.likes.count);
            Assert.Contains("fbid=3001", photoPost.link);
            Assert.Equal(DateTimeKind.Utc, photoPost.created_time.Kind);
            // created_time is parsed as UTC and must fall between 110 and 130 minutes before now.
            Assert.InRange(DateTime.UtcNow - photoPost.created_time, TimeSpan.FromMinutes(110), TimeSpan.FromMinutes(130));
        }

        [Fact]
        public void PostsOnAWallAndReadsThePostBack()
        {
            FBPost post = NewWallPost("Hello Alice, from the tests");
            // Wall post ids contain an underscore, as in 1000_2003.
            Assert.Contains("_", post.id);
            Assert.Equal("Hello Alice, from the tests", post.message);
            Assert.Equal("Alice Archer", post.to.data.Single().name);
            var wall = new FBFeed();
            // Alice's wall feed, read as a separate connection, must list the new post.
            wall.Parse(JObject.Parse(wall.Parse("1001").Download()));
            Assert.Contains(wall.data, p => p.id == post.id);
        }

        [Fact]
        public void LikesCommentsAndDeletes()
        {
            FBPost post = NewWallPost("Like me");
            post.Like().Post();
            post.AddComment("A comment").Post();
            post.Parse();
            Assert.Equal(1, post.likes.count);
            Assert.Equal("A comment", post.comments.data.Single().message);

            var done = new ManualResetEvent(false);
            var delete = post.Delete();
            delete.GetResults += (o, e) => done.Set();
            delete.BeginDelete();
            // The delete runs asynchronously and is waited on for up to 10 s. Afterwards, a direct
            // read of the post must return an error reply.
            Assert.True(done.WaitOne(10000));
            Assert.True(FBParseUtilities.HasError(new XFControls.Utils.WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/" + post.id + "?" + FBParseUtilities.authKey).Download()));

            // The same downloader sent as a POST deletes too.
            FBPost other = NewWallPost("Delete me by POST");
            other.Delete().Post();
            Assert.True(FBParseUtilities.HasError(new XFControls.Utils.WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/" + other.id + "?" + FBParseUtilities.authKey).Download()));
        }

        [Fact]
        public void StatusUpdateShowsInStatuses()
        {
            var me = new FBPerson { id = "1000" };
            // The Guid makes the text unique, so the newest status must be the one just posted for
            // user 1000.
            string text = "Status " + Guid.NewGuid();
            Assert.False(FBParseUtilities.HasError(me.UpdateStatus(text).Post()));
            FBStatuses statuses = me.Statuses;
            statuses.Parse(JObject.Parse(statuses.Parse(me.id).Download()));
            Assert.Equal(text, statuses.data.First().message);
        }

        [Fact]
        public void NotificationsAreCountedListedAndMarkedRead()
        {
            using (var notifications = new FBNotifications())
            {
                notifications.ManualUpdate();
                // At the start there is one unread share. After MarkAsRead and another update both
                // counts are 0, while a new FBNotifications still lists the read notification.
                Assert.Equal(1, notifications.GetNumber());
                Assert.Equal(1, notifications.GetNotifictaions().UnreadShares);
                FBNotificationListObject first = notifications.GetNotificationList().First();
                Assert.Equal("Alice Archer wrote on your wall.", first.title);

                first.MarkAsRead();
                notifications.ManualUpdate();
                Assert.Equal(0, notifications.GetNumber());
                Assert.Equal(0, notifications.GetNotifictaions().UnreadShares);
                using (var allRead = new FBNotifications())
                {
                    allRead.ManualUpdate();
                    Assert.NotEmpty(allRead.GetNotificationList());
                }
                // FBNotificationObject parses counts straight from JSON and accepts empty pokes
                // and shares objects.
                Assert.Equal(1, new FBNotificationObject(JObject.Parse(@"{""messages"": {""unread"": 1}, ""pokes"": {}, ""shares"": {}}")).UnreadMessages);
                // Unread again for the program's tests.
                new XFControls.Utils.WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/" + first.id)
                {
                    // The bare token (authKeySplit) is sent as a form field together with
                    // unread=1, written straight to the notification.
                    PostData = { { "access_token", FBParseUtilities.authKeySplit }, { "unread", "1" } }
                }.Post();
            }
        }

        [Fact]
        public void SearchesPlacesNearAPoint()
        {
            // Here the coordinates are written with commas, and Search narrows the results to a
            // single place.
            var places = new FBPlaces("52,3705", "4,8955") { Search = "harbour" };
            places.Parse(places.GetDownloadWrapper().Download());
            Assert.Equal("Harbour Cafe", places.data.Single().name);
            Assert.Equal("Springfield", places.data.Single().location.city);
        }

        [Fact]
        public void CreatesAnAlbumAndANote()
        {
            string album = JObject.Parse(new FBAlbum { name = "Test album", description = "made by a test" }.Create().Post())["id"].ToString();
            string note = JObject.Parse(new FBNote { subject = "Test note", message = "Note text" }.Create().Post())["id"].ToString();
            var albums = new FBAlbums();
            // The album is read back through the FBAlbums connection and the note through a direct
            // Get.
            albums.Parse(JObject.Parse(albums.Parse("me").Download()));
            Assert.Equal("Test album", albums.data.Single(a => a.id == album).name);
            Assert.Equal("Note text", FacebookServer.Get(note)["message"].ToString());
        }

        [Fact]
        public void FriendsComeFromTheCache()
        {
            Assert.Contains("Alice Archer", FBCache.GetCache("friends"));
            Assert.Equal("Bob Baker", new FBProxyPerson("1002").name);
            // An id that is not in the friends cache leaves the name null rather than throwing.
            Assert.Null(new FBProxyPerson("4242").name);
        }

        [Fact]
        public void ParsingRules()
        {
            var person = new FBPerson();
            person.Parse(JObject.Parse(@"{""id"": ""5"", ""timezone"": ""not a number"", ""verified"": true,
                ""picture"": ""https://example.invalid/p.png"", ""no_such_field"": {""a"": 1},
                ""interested_in"": [""female"", ""male""], ""updated_time"": ""2011-01-02T03:04:05+0000"",
                ""significant_other"": {""id"": ""6"", ""name"": ""Pat""}, ""work"": [{""id"": ""w"", ""name"": ""Shop""}]}"));
            Assert.Equal("5", person.id);
            // A timezone that is not a number becomes 0, a picture given as a plain string is left
            // null, and unknown fields are ignored. A "+0000" time parses as UTC.
            Assert.Equal(0, person.timezone);
            Assert.True(person.verified);
            Assert.Null(person.picture);
            Assert.Equal(new[] { "female", "male" }, person.interested_in);
            Assert.Equal(new DateTime(2011, 1, 2, 3, 4, 5, DateTimeKind.Utc), person.updated_time);
            Assert.Equal(DateTimeKind.Utc, person.updated_time.Kind);
            Assert.Equal("Pat", person.significant_other.name);
            Assert.Equal("Shop", person.work.Single().name);
            // A photo.php address with no photo id gives a post with no picture.
            Assert.Null(new FBPhoto("https://www.facebook.com/photo.php").ToPost().picture);

            // A download that gets no answer leaves the object as it was.
            string domain = SyveNix.Settings.Domain;
            // Nothing listens on port 1, so the download fails. The test checks that Parse then
            // keeps the existing message, and finally restores the domain.
            SyveNix.Settings.Domain = "stub@localhost:1/fb";
            try
            {
                var comment = new FBComment { id = "4001", message = "kept" };
                comment.Parse();
                Assert.Equal("kept", comment.message);
            }
            finally { SyveNix.Settings.Domain = domain; }
        }
    }
}
