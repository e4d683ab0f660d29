/*
 * Drives the program's forms through the UI helper, as a user would: it reads private fields and
 * calls handlers by name, taps at points given relative to an item, and polls with UI.WaitFor for
 * results that background downloads deliver. The class is in the "facebook" collection with
 * FBTests, so xUnit runs them one at a time against one shared server. Changes a test makes on the
 * server, such as likes or uploaded photos, stay for later tests. Each test instance starts signed
 * in as Sam through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using FBEntities;
using Newtonsoft.Json.Linq;
using SyveNix;
using XFControls;
using XFControls.Utils;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFItemControls;
using XFSenseUI.XFItems;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>The program's jobs through its forms, against the stand-ins.</summary>
    [Collection("facebook")]
    public class AppTests
    {
        /// <summary>
        /// Asking for FacebookServer makes xUnit create the shared fixture, which points
        /// Settings.Domain at the server, before this constructor runs. xUnit builds a new instance
        /// for each test, so each test starts with Sam's token again, even after a test has set
        /// another one.
        /// </summary>
        public AppTests(FacebookServer server)
        {
            new FBDataSource("access_token=sam-token");
        }

        private static List<IXFItem> Items(XFPanelBase list)
        {
            // Each call reads the private list again, so lambdas given to WaitFor see items that
            // are added after loading.
            return UI.Field<List<IXFItem>>(list, "_items");
        }

        private static void Tap(XFPanelList list, IXFItem item, Point at)
        {
            // Adds the item's top to the Y offset, so callers give points inside the item. For
            // example, (250, 10) means 250 px across and 10 px below the item's top edge.
            ListForm.Tap(list, at.X, ListForm.Top(list, item) + at.Y);
        }

        /// <summary>A shown Main with its feed loaded.</summary>
        private static Main OpenMain(out XFPanelList feed)
        {
            var main = new Main();
            // Show starts the feed loading, and the items arrive in the background. The helper
            // therefore waits until at least three posts are listed, and "feed" is the message
            // shown if the wait runs out.
            main.Show();
            var list = UI.Field<XFPanelList>(main, "_feed");
            Assert.True(UI.WaitFor(() => Items(list).OfType<XFItemPost>().Count() >= 3), "feed");
            feed = list;
            return main;
        }

        [Fact]
        public void LoginSucceedsAndMainShowsTheFeedUnderTheNotifications()
        {
            var auth = new Authentication("sam@example.com", "secret");
            // On success, AuthKey holds the whole "access_token=..." pair, which is then handed to
            // a new FBDataSource as the program does after sign-in.
            Assert.Equal(AuthenticationReturn.Success, auth.Authenticate());
            Assert.Equal("access_token=sam-token", auth.AuthKey);
            new FBDataSource(auth.AuthKey);

            XFPanelList feed;
            using (Main main = OpenMain(out feed))
            {
                var posts = Items(feed).OfType<XFItemPost>().Select(p => p.Post).ToList();
                Assert.Contains(posts, p => p.from.name == "Bob Baker" && p.type == "photo");
                Assert.Equal("Sam Sample", UI.Field<XFPanelHeader>(main, "senseHeader").CenterText);
                IUpdateable banner = UI.Field<XFPanelContainer>(main, "xfPanelContainer").UpdateNotification;
                // The banner is filled in the background, so the test polls until it is shown with
                // one unread notification. FBTests sets that notification back to unread so this
                // count holds whatever order the tests run in.
                Assert.True(UI.WaitFor(() => banner.Show && banner.GetNumber() == 1), "banner");
            }
        }

        [Fact]
        public void SignInAnswersBadLoginAndTimeOut()
        {
            Assert.Equal(AuthenticationReturn.BadLogin, new Authentication("sam@example.com", "wrong").Authenticate());
            // An empty password also counts as a bad login rather than an error.
            Assert.Equal(AuthenticationReturn.BadLogin, new Authentication("sam@example.com", "").Authenticate());

            // Port 0 lets the operating system pick a free port. The listener takes connections
            // into its backlog but never reads from them or answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            string domain = Settings.Domain;
            int timeout = WebDownloader.LoginTimeOut;
            try
            {
                Settings.Domain = "stub@127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/fb";
                // With the domain pointed at the silent port and the timeout cut to 1000 ms,
                // Authenticate returns TimeOut instead of waiting for a reply.
                WebDownloader.LoginTimeOut = 1000;
                Assert.Equal(AuthenticationReturn.TimeOut, new Authentication("sam@example.com", "secret").Authenticate());
            }
            finally
            {
                // Domain and LoginTimeOut are static, so they are restored in finally. Otherwise
                // later tests in the collection would be sent to the silent port.
                Settings.Domain = domain;
                WebDownloader.LoginTimeOut = timeout;
                silent.Stop();
            }
        }

        [Fact]
        public void WebLoginTakesTheTokenOrItsCodeFromTheSuccessAddress()
        {
            var request = (HttpWebRequest)WebRequest.Create(Authentication.authURL);
            request.Method = "POST";
            // Redirects are turned off so the redirect's Location header can be read. The server
            // answers the form with the success URL followed by a code query parameter.
            request.AllowAutoRedirect = false;
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] form = System.Text.Encoding.ASCII.GetBytes("email=sam%40example.com&password=secret&redirect_uri=" + Uri.EscapeDataString(Authentication.successUrl));
            using (Stream s = request.GetRequestStream()) s.Write(form, 0, form.Length);
            string location;
            using (var response = (HttpWebResponse)request.GetResponse()) location = response.Headers["Location"];
            Assert.StartsWith(Authentication.successUrl + "?code=", location);

            using (var web = new LoginWeb(Authentication.authURL, Authentication.authKeyURL, Authentication.successUrl))
            {
                // TakeToken returns false for any address other than the success URL. For the
                // success URL with a code, it sets updated and token_text to the full token pair.
                Assert.False(web.TakeToken(new Uri(Authentication.authURL)));
                Assert.True(web.TakeToken(new Uri(location)));
                Assert.True(web.updated);
                Assert.Equal("access_token=sam-token", web.token_text);
            }
            using (var web = new LoginWeb(Authentication.authURL, Authentication.authKeyURL, Authentication.successUrl))
            {
                // A token in the fragment is taken as it stands: token_text keeps only the
                // access_token pair and drops expires_in.
                web.TakeToken(new Uri(Authentication.successUrl + "#access_token=abc&expires_in=0"));
                Assert.Equal("access_token=abc", web.token_text);
            }
        }

        [Fact]
        public void RememberMeKeepsTheKeyEncryptedAndForgetsItUnchecked()
        {
            string file = Path.Combine(LoginCustom.GetCurrent_Directory(), "SyveNixSettings.xml");
            // The settings file is deleted first, so leftovers from an earlier run cannot affect
            // what is loaded.
            File.Delete(file);
            using (var login = new LoginCustom())
            {
                // The form is never shown, so its Load handler is called directly. The private
                // auth field is set to a key-only Authentication in place of a real sign-in.
                UI.Call(login, "LoginCustom_Load", login, EventArgs.Empty);
                UI.Field<TextBox>(login, "tbUserName").Text = "sam@example.com";
                UI.Field<XFCheckBox>(login, "xfCheckBox").Checked = true;
                typeof(LoginCustom).GetField("auth", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(login, new Authentication("access_token=sam-token"));
                UI.Call(login, "saveSettings");
            }
            string stored = XDocument.Load(file).Root.Element("auth_key").Value;
            // The stored key must differ from the plain key and decrypt back to it.
            Assert.NotEqual("access_token=sam-token", stored);
            Assert.Equal("access_token=sam-token", stored.Decrypt());

            using (var login = new LoginCustom())
            {
                // A second form loads the saved file and restores the user name, the key and the
                // checked box. Unchecking the box and saving then removes the file.
                UI.Call(login, "LoginCustom_Load", login, EventArgs.Empty);
                Assert.Equal("sam@example.com", UI.Field<TextBox>(login, "tbUserName").Text);
                Assert.Equal("access_token=sam-token", UI.Field<Authentication>(login, "auth").AuthKey);
                var remember = UI.Field<XFCheckBox>(login, "xfCheckBox");
                Assert.True(remember.Checked);
                remember.Checked = false;
                UI.Call(login, "saveSettings");
            }
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void MenuOpensAboutAndExitCloses()
        {
            var login = new LoginCustom();
            login.Show();
            UI.Call(login, "miAbout_Click", login, EventArgs.Empty);
            // Single() requires exactly one About form to be open after the menu click.
            Form about = Application.OpenForms.OfType<About>().Single();
            about.Close();
            UI.Call(login, "miExit_Click", login, EventArgs.Empty);
            // Either a disposed form or a hidden one counts as closed after Exit.
            Assert.True(login.IsDisposed || !login.Visible);
        }

        [Fact]
        public void TheLikesAreaLikesThePost()
        {
            XFPanelList feed;
            using (OpenMain(out feed))
            {
                XFItemPost mine = Items(feed).OfType<XFItemPost>().Single(p => p.Post.id == "1000_2003");
                // Tapping the centre of the post's private likes rectangle sends a like. The first
                // wait reads the server's count and the second reads the item's own post, which
                // only changes after the reply arrives.
                Rectangle likes = UI.Field<Rectangle>(mine, "_likesRec");
                Tap(feed, mine, new Point(likes.X + likes.Width / 2, likes.Y + likes.Height / 2));
                Assert.True(UI.WaitFor(() => (int)FacebookServer.Get("1000_2003")["likes"]["count"] == 1), "liked");
                Assert.True(UI.WaitFor(() => mine.Post.likes.count == 1), "shown");
            }
        }

        [Fact]
        public void APhotoPostOpensTheViewerAndItsCommentsAnswerShowsThePhotosComments()
        {
            XFPanelList feed;
            using (Main main = OpenMain(out feed))
            {
                // Single() requires exactly one photo post in the feed. The list shown collects
                // the viewer's image address at the start and at the end of each round.
                XFItemPost photo = Items(feed).OfType<XFItemPost>().Single(p => p.Post.type == "photo");
                var container = UI.Field<XFPanelContainer>(main, "xfPanelContainer");
                var shown = new List<string>();
                // Opens the viewer, steps through the album, answers "comments", reads the comments
                // shown and slides back to the feed.
                Func<string[], string[]> commentsAfter = steps =>
                {
                    UI.WhenOpen<ImageViewer>(viewer =>
                    {
                        shown.Add(viewer.ImageUri);
                        // The stepping methods only work once the album list is downloaded, so the
                        // callback first waits for _album to be set and its wrapper to be idle.
                        UI.WaitFor(() => UI.Field<JArray>(viewer, "_album") != null && !UI.Field<WebDownloaderWrapper>(viewer, "_albumWrapper").IsDownloading);
                        foreach (string step in steps) UI.Call(viewer, step);
                        shown.Add(viewer.ImageUri);
                        // Closing with Yes is the answer that opens the photo's comments instead
                        // of going back to the feed.
                        viewer.DialogResult = DialogResult.Yes;
                    });
                    // The tap at (250, 10) inside the photo post opens the viewer, and once it
                    // closes the container's main panel is a new comments list.
                    Tap(feed, photo, new Point(250, 10));
                    var comments = (XFPanelList)container.MainPanel;
                    Assert.NotSame(feed, comments);
                    string[] messages = Items(comments).OfType<XFItemPost>().Select(p => p.Post.message).ToArray();
                    comments.EnableSlide();
                    // EnableSlide lets the comments panel slide away, and the wait confirms that
                    // the feed is the main panel again before the next round.
                    Assert.True(UI.WaitFor(() => container.MainPanel == feed), "back to the feed");
                    return messages;
                };
                // In the first round the viewer steps forward and back, so it ends on the photo it
                // opened and shows that photo's two comments. In the second round one step forward
                // reaches a photo with no comments. Entries 0 and 1 of shown both hold 3001, entry
                // 3 holds 3002, and entry 2 is not checked.
                Assert.Equal(new[] { "Beautiful light", "I want to go there" }, commentsAfter(new[] { "NextImage", "PreviousImage" }));
                Assert.Empty(commentsAfter(new[] { "NextImage" }));
                Assert.EndsWith("/images/3001.png", shown[0]);
                Assert.EndsWith("/images/3001.png", shown[1]);
                Assert.EndsWith("/images/3002.png", shown[3]);
            }
        }

        [Fact]
        public void UploadAsksForAPictureThenSendsIt()
        {
            string picture = Path.Combine(Path.GetTempPath(), "upload-test.png");
            using (var bitmap = new Bitmap(30, 20)) bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            // The server's photo count is read first so that the upload can be measured as exactly
            // one more photo.
            int before = ((JArray)FacebookServer.Get("me/photos")["data"]).Count;
            using (var upload = new photoUploader())
            {
                upload.Show();
                var list = (XFPanelList)UI.Field<XFPanelContainer>(upload, "xfPanelContainer").MainPanel;
                var browser = Items(list).OfType<SenseItemFileBrowser>().Single();
                SenseItem send = Items(list).OfType<SenseItem>().Single();

                // Message boxes are recognised by their type name. The first tap, made with no
                // file chosen, must show a box and leave the server's photo count unchanged.
                Func<Form, bool> messageBox = f => f.GetType().Name == "MessageBoxForm";
                bool asked = false;
                UI.WhenOpen<Form>(box => { asked = true; box.Close(); }, messageBox);
                Tap(list, send, new Point(100, 10));
                Assert.True(asked);
                Assert.Equal(before, ((JArray)FacebookServer.Get("me/photos")["data"]).Count);

                // Setting the browser's text chooses the file, so the second tap uploads the 30×20
                // PNG.
                browser.SecondaryText = picture;
                bool told = false;
                UI.WhenOpen<Form>(box => { told = true; box.Close(); }, messageBox);
                Tap(list, send, new Point(100, 10));
                // The progress reaches the slider only through the UI thread's messages.
                System.Threading.Thread.Sleep(1500);
                // The sleep blocks the thread that owns the forms, so the queued progress messages
                // are not handled yet and the slider still reads 0. Once the result box has been
                // seen, the slider must read 100.
                Assert.Equal(0, Items(list).OfType<SenseItemSlider>().Single().Percent);
                Assert.True(UI.WaitFor(() => told), "result shown");
                Assert.Equal(100, Items(list).OfType<SenseItemSlider>().Single().Percent);
            }
            // The count is checked after the form is disposed: exactly one photo was added.
            Assert.Equal(before + 1, ((JArray)FacebookServer.Get("me/photos")["data"]).Count);
        }
    }
}
