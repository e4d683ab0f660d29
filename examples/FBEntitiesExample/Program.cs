/*
 * Runs the Graph entity classes end to end for the account whose token is the first command-line
 * argument. It builds an FBDataSource from that token, downloads me and stops with exit code 1 if
 * the reply is an error. Later steps reuse me, its first friend or the new post. Reads download
 * and then parse, writes build a request and send it with Post, and the post's deletion runs
 * asynchronously and is waited on through an event.
 */
using System;
using System.Linq;
using System.Threading;
using FBEntities;
using FBEntities.FBConnections.User;
using FBEntities.FBObjects;
using FBEntities.FBObjects.User;
using Newtonsoft.Json.Linq;
using SyveNix;

// Example of the Graph entities library: reads me and the home feed, posts on a friend's wall,
// likes, comments and deletes that post, sets a status, lists the notifications, searches places,
// creates an album and a note and names a friend from the friends cache.
//   FBEntitiesExample.exe ACCESS_TOKEN
class FBEntitiesExample
{
    static int Main(string[] args)
    {
        // The instance is not kept. With no command-line argument, args[0] throws
        // IndexOutOfRangeException before anything is sent.
        new FBDataSource("access_token=" + args[0]);
        var me = new FBPerson { id = "me" };
        string json = me.GetWebDownloader().Download();
        if (FBParseUtilities.HasError(json))
        {
            Console.WriteLine("Error: " + json);
            return 1;
        }
        me.Parse(JObject.Parse(json));
        FBHome home = me.Home;
        // The inner Parse(me.id) returns a downloader for me's home feed, and its JSON is fed back
        // to the JObject overload, which fills home.data. The First() below throws if the feed is
        // empty.
        home.Parse(JObject.Parse(home.Parse(me.id).Download()));
        Console.WriteLine("Me: {0} ({1}), {2} posts in the home feed, the newest from {3}",
            me.name, me.id, home.data.Count, home.data.First().from.name);

        // First() throws InvalidOperationException if me has no friends.
        FBProxyPerson friend = me.Friends.data.First();
        // The returned post carries what the server reports, so the Single() below needs exactly
        // one recipient.
        FBPost post = FBPost.PostOnWall(new FBPost { message = "Hello from the example", to = new FBTo { data = { friend } } });
        Console.WriteLine("Posted {0} on {1}'s wall: {2}", post.id, post.to.data.Single().name, post.message);

        // Like and AddComment only build the requests and Post sends them. The argument-less Parse
        // re-reads the post by its id, so the counts printed are the server's.
        post.Like().Post();
        post.AddComment("A comment from the example").Post();
        post.Parse();
        Console.WriteLine("Liked and commented: {0} like(s), {1} comment(s): {2}",
            post.likes.count, post.comments.data.Count, post.comments.data.Last().message);

        var deleted = new ManualResetEvent(false);
        var delete = post.Delete();
        delete.GetResults += (o, e) => deleted.Set();
        delete.BeginDelete();
        // BeginDelete returns at once and GetResults sets the event. The wait lasts at most 10000
        // ms and its result is ignored, so a slow delete shows up below as "still there".
        deleted.WaitOne(10000);
        var gone = new FBPost { id = post.id };
        // A new FBPost holding only the id is read again, and a null message afterwards is taken
        // to mean the post no longer exists.
        gone.Parse();
        Console.WriteLine("Deleted {0}: {1}", post.id, gone.message == null ? "gone" : "still there");

        me.UpdateStatus("Trying the example").Post();
        FBStatuses statuses = me.Statuses;
        statuses.Parse(JObject.Parse(statuses.Parse(me.id).Download()));
        Console.WriteLine("Status: " + statuses.data.First().message);

        using (var notifications = new FBNotifications())
        {
            // ManualUpdate fills the count and the list before either is read. The using block
            // disposes the object afterwards.
            notifications.ManualUpdate();
            Console.WriteLine("Notifications, {0} unread: {1}", notifications.GetNumber(),
                string.Join("; ", notifications.GetNotificationList().Select(n => n.title)));
        }

        // Latitude and longitude are passed as strings.
        var places = new FBPlaces("52.3705", "4.8955");
        places.Parse(places.GetDownloadWrapper().Download());
        Console.WriteLine("Places near 52.3705, 4.8955: " + string.Join(", ", places.data.Select(p => p.name)));

        // Create builds a request whose Post result is JSON text, and its "id" field names the new
        // object. If that field is absent, ToString throws NullReferenceException.
        string album = JObject.Parse(new FBAlbum { name = "Example album", description = "made by the example" }.Create().Post())["id"].ToString();
        string note = JObject.Parse(new FBNote { subject = "Example note", message = "Note text" }.Create().Post())["id"].ToString();
        Console.WriteLine("Created album {0} and note {1}", album, note);

        // Building an FBProxyPerson from an id alone fills its name from the friends cache, and an
        // unknown id leaves the name null.
        Console.WriteLine("Friend {0} from the friends cache: {1}", friend.id, new FBProxyPerson(friend.id).name);
        return 0;
    }
}
