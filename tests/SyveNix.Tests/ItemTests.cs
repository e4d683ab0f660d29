/*
 * Exercises the app's own list items and its image viewer against the server fixture of the
 * "facebook" collection. Each test builds a ListForm or a viewer and drives it with simulated taps
 * or direct handler calls. It then checks snapshots, private fields read by reflection, and the
 * events raised. Downloads and comment counts arrive later, so they are awaited with UI.WaitFor,
 * which pumps messages until a condition holds or fifteen seconds pass.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FBEntities.FBObjects;
using Newtonsoft.Json.Linq;
using XFControls;
using XFControls.Utils;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFItemControls;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>The app's own items (005) and the image viewer, against the Facebook stand-in.</summary>
    [Collection("facebook")]
    public class ItemTests
    {
        /// <summary>
        /// The fixture is accepted but not stored; no test here refers to it directly.
        /// </summary>
        public ItemTests(FacebookServer server) { }

        private static T Field<T>(object o, string name) { return UI.Field<T>(o, name); }
        private static bool WaitFor(Func<bool> done) { return UI.WaitFor(done); }

        /// <summary>
        /// Counts pixels with a clear blue channel and dark red and green, after clipping the
        /// rectangle to the bitmap; a rectangle from x -5 to 10 scans only columns 0 through 9.
        /// </summary>
        private static int NavyPixels(Bitmap b, Rectangle r)
        {
            int n = 0;
            for (int x = Math.Max(r.Left, 0); x < Math.Min(r.Right, b.Width); x++)
                for (int y = Math.Max(r.Top, 0); y < Math.Min(r.Bottom, b.Height); y++)
                {
                    Color c = b.GetPixel(x, y);
                    if (c.B > 60 && c.R < 60 && c.G < 60) n++;
                }
            return n;
        }

        [Fact]
        public void PostItemPaintsItsCountsAndReportsATapOnLikes()
        {
            var post = new FBPost { id = "1001_2001" };
            post.Parse();
            using (var form = new ListForm())
            {
                var item = new XFItemPost(post);
                form.List.Add(item);
                // Starts at Post, so the first assertion passes only if the tap on the likes
                // rectangle changes it, and the second tap must set it back.
                XFItemPostArea tapped = XFItemPostArea.Post;
                item.Click += (o, e) => tapped = ((XFItemPost)o).ClickedArea;
                // Both rectangles come from private fields by reflection, so renaming _likesRec or
                // _commentsRec fails the test with MissingFieldException.
                var likes = Field<Rectangle>(item, "_likesRec");
                var comments = Field<Rectangle>(item, "_commentsRec");
                Assert.False(likes.IntersectsWith(comments));

                using (Bitmap shot = form.Snapshot())
                {
                    // More than 20 navy pixels in a strip 200 wide along the top, starting at x
                    // 55, counts as author text having been drawn.
                    Assert.True(NavyPixels(shot, new Rectangle(55, 0, 200, 20)) > 20, "author");
                    Assert.True(NavyPixels(shot, likes) > 20, "likes");
                    Assert.True(NavyPixels(shot, comments) > 20, "comments");
                }
                // Taps the centre of the likes rectangle; for a rectangle at (300, 100) sized 60
                // by 20 that is (330, 110).
                form.Tap(likes.X + likes.Width / 2, likes.Y + likes.Height / 2);
                Assert.Equal(XFItemPostArea.Likes, tapped);
                // (5, 5) lies outside both count rectangles, so the item must report its default
                // Post area.
                form.Tap(5, 5);
                Assert.Equal(XFItemPostArea.Post, tapped);
            }
        }

        [Fact]
        public void ImageViewerShowsAPhotoAndStepsThroughItsAlbum()
        {
            var photo = new FBPhoto("https://www.facebook.com/photo.php?fbid=3001&set=a.4001");
            using (var viewer = new SyveNix.ImageViewer(photo))
            {
                var container = Field<XFPanelContainer>(viewer, "xfPanelContainer");
                // The panel is re-read from the container on every call, so a main panel replaced
                // while stepping is still found.
                Func<XFPanelImage> panel = () => (XFPanelImage)container.MainPanel;
                Assert.True(WaitFor(() => panel().CommentCount == 2), "comment count");
                Assert.True(WaitFor(() => Field<string>(panel(), "_file") != null), "downloaded");
                Assert.EndsWith("/images/3001.png", viewer.ImageUri);

                // The handler is called directly with the panel as sender. ImageUri is checked at
                // once, so the step must change it synchronously, while the download and the
                // comment count are awaited afterwards.
                panel().NextImageClick(panel(), EventArgs.Empty);
                Assert.EndsWith("/images/3002.png", viewer.ImageUri);
                Assert.True(WaitFor(() => Field<string>(panel(), "_file") != null), "next downloaded");
                Assert.True(WaitFor(() => panel().CommentCount == 0), "next comment count");

                panel().PreviousImageClick(panel(), EventArgs.Empty);
                Assert.EndsWith("/images/3001.png", viewer.ImageUri);
            }
        }

        [Fact]
        public void ImageDisplayLoadsAFileAndReportsItsClosing()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var source = new Bitmap(40, 30)) source.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            using (var form = new ListForm())
            {
                var display = new XFItemImageDisplay();
                form.List.Add(display);
                // An empty display takes no height until an image is loaded.
                Assert.Equal(0, display.GetHeight());
                display.LoadImage(file);
                // The 30-pixel-high source is expected to give a display more than 300 pixels
                // tall.
                Assert.True(display.GetHeight() > 300);
                bool closed = false;
                display.ImageClosed += (o, e) => closed = true;
                // The tap lands 20 pixels in from the right edge at the top. It must both raise
                // ImageClosed and collapse the height back to 0.
                form.Tap(display.GetWidth() - 20, 20);
                Assert.True(closed);
                Assert.Equal(0, display.GetHeight());
            }
        }

        /// <summary>
        /// Exposes the protected OnClick so a click can be simulated without mouse input.
        /// </summary>
        private class TappedCheckBox : XFCheckBox
        {
            public void Tap() { OnClick(EventArgs.Empty); }
        }

        [Fact]
        public void CheckBoxTogglesOnATap()
        {
            // Each OnClick flips Checked, starting from unchecked.
            var box = new TappedCheckBox();
            box.Tap();
            Assert.True(box.Checked);
            box.Tap();
            Assert.False(box.Checked);
        }
    }
}
