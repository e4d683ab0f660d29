/*
 * Provides ListForm, a 480 by 800 form whose fill-docked panel container shows an XFPanelList,
 * with helpers that snapshot the visible list, send a down-then-up tap, and find an item's top
 * from the list's private item list. The remaining tests draw XF panels, modals and graphics
 * helpers either through that form or straight into bitmaps. They check colours at computed pixel
 * positions. Input goes through ReceiveMouse instead of real mouse events, and several tests reach
 * private fields by reflection, so renaming those fields breaks them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XFControls;
using XFControls.Utils;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>A WVGA form holding a panel container with a list, as the screens build it.</summary>
    public class ListForm : Form
    {
        /// <summary>
        /// Initialised before the constructor body runs, so the container already exists when it is
        /// added to Controls and given the list.
        /// </summary>
        public readonly XFPanelContainer Container = new XFPanelContainer { Dock = DockStyle.Fill };
        public readonly XFPanelList List;

        /// <summary>
        /// Uses a plain XFPanelList; the other overload lets callers pass a subclass such as
        /// SenseListPanel.
        /// </summary>
        public ListForm() : this(new XFPanelList())
        {
        }

        public ListForm(XFPanelList list)
        {
            List = list;
            ClientSize = new Size(480, 800);
            // Other tests look up menu items such as Cancel on this menu, so the form needs one.
            Menu = new MainMenu();
            Controls.Add(Container);
            Container.SetMainPanel(List);
        }

        /// <summary>
        /// Uses the list's width and the container's height, so only the visible area is drawn. The
        /// caller owns the bitmap and must dispose it.
        /// </summary>
        public Bitmap Snapshot()
        {
            var bitmap = new Bitmap(List.Width, Container.Height);
            List.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return bitmap;
        }

        public void Tap(int x, int y)
        {
            Tap(List, x, y);
        }

        /// <summary>
        /// Sends Down and Up at the same point with no Move between, so the panel sees no drag.
        /// </summary>
        public static void Tap(XFPanelBase panel, int x, int y)
        {
            panel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Down);
            panel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Up);
        }

        /// <summary>The top of an item in the list's client area.</summary>
        public static int Top(XFPanelList list, IXFItem item)
        {
            // Reads the private _items list by reflection; the cast fails if that field changes
            // type.
            var items = (System.Collections.Generic.List<IXFItem>)typeof(XFPanelList)
                .GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(list);
            // Sums the heights of the items before the given one and adds the scroll offset. With
            // items 40 and 60 high above it and VirtualLocation.Y of -30, the result is 70. An
            // item not in the list gets the total height plus the offset.
            return items.TakeWhile(i => i != item).Sum(i => i.GetHeight()) + list.VirtualLocation.Y;
        }
    }

    /// <summary>The XF panels drawn through the device stand-in.</summary>
    public class PanelTests
    {
        /// <summary>
        /// Gives each row a solid background so its extent can be found by pixel colour.
        /// </summary>
        private static XFItemSimpleText Row(string text, Color color)
        {
            var item = new XFItemSimpleText(text);
            item.Style.BackgroundColor = color;
            return item;
        }

        [Fact]
        public void ListPaintsItemsWhereTheyAreLaidOut()
        {
            XFPanelList list;
            using (var form = new ListForm())
            {
                list = form.List;
                var row = Row("first", Color.Red);
                form.List.Add(row);
                form.List.Add(Row("second", Color.Lime));
                // Measured after Add; the second row is expected to start exactly where the first
                // ends.
                int first = row.GetHeight();
                using (Bitmap shot = form.Snapshot())
                {
                    // x 400 sits well inside the 480-pixel width, clear of anything drawn at the
                    // right edge.
                    Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(400, 5).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(400, first + 5).ToArgb());
                    // The white check assumes the second row ends less than 50 pixels below 2 *
                    // first.
                    Assert.Equal(Color.White.ToArgb(), shot.GetPixel(400, 2 * first + 50).ToArgb());
                }
            }
            // Disposed with its form, the list stops its repaint timer.
            Assert.False(UI.Field<Timer>(list, "_invalidateTimer").Enabled);
        }

        [Fact]
        public void ScrollbarHidesAndTheAlphabetBarTakesATapBelowItsLastLetter()
        {
            using (var form = new ListForm())
            {
                // Eighty rows make the list far taller than the view, so the scrollbar has
                // something to show.
                for (int i = 0; i < 80; i++)
                    form.List.Add(Row("row " + i, Color.White));
                form.List.Resize();
                form.List.ScrollbarColor = Color.Red;
                form.List.ShowScrollbar(true);
                // Samples 2 pixels in from the right edge at y 10; the rows are white, so red
                // there means the bar was drawn.
                Func<bool> barShown = () => { using (Bitmap shot = form.Snapshot()) return shot.GetPixel(form.List.Width - 2, 10).ToArgb() == Color.Red.ToArgb(); };
                Assert.True(barShown());
                form.List.ShowScrollbar(false);
                Assert.False(barShown());

                // Starts as a space, so a 'Z' can only come from the tap.
                char letter = ' ';
                form.List.ShowAlphaBar(true);
                UI.Field<XFPanelAlphabetBar>(form.List, "_alphabar").LetterChanged += c => letter = c;
                // Aims 50 pixels below the bottom of the visible container at the bar's edge; the
                // test expects this to select the last letter rather than nothing.
                var below = new Point(form.List.Width - 2, form.Container.Height + 50);
                form.List.ReceiveMouse(below, XFPanelMouseEvents.Down);
                form.List.ReceiveMouse(below, XFPanelMouseEvents.Up);
                Assert.Equal('Z', letter);
            }
        }

        [Fact]
        public void ImagePanelDrawsTheNewestPicture()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // Every call overwrites the same file with a solid 40 by 60 image.
            Action<Color> save = color =>
            {
                using (var source = new Bitmap(40, 60))
                {
                    using (Graphics g = Graphics.FromImage(source)) g.Clear(color);
                    source.Save(file, ImageFormat.Png);
                }
            };
            using (var form = new ListForm())
            using (var target = new Bitmap(form.Container.Width, form.Container.Height))
            using (Graphics g = Graphics.FromImage(target))
            {
                var panel = new XFPanelImage();
                form.Container.SetMainPanel(panel);
                // Repaints the panel into the target and returns the colour of its centre pixel.
                Func<int> middle = () => { panel.PanelPaint(g); return target.GetPixel(target.Width / 2, target.Height / 2).ToArgb(); };

                // Not there yet at the first paint, then downloaded; then another picture.
                panel.SetImage(file);
                Assert.Equal(Color.Black.ToArgb(), middle());
                // No SetImage call comes between this save and the paint, so the panel must pick
                // up a file that appears after it was set.
                save(Color.Blue);
                Assert.Equal(Color.Blue.ToArgb(), middle());
                save(Color.Red);
                // The path is unchanged; the test expects a second SetImage with it to show the
                // rewritten content.
                panel.SetImage(file);
                Assert.Equal(Color.Red.ToArgb(), middle());
            }
        }

        [Fact]
        public void ExpanderReportsOneReleasePerStretch()
        {
            using (var form = new ListForm())
            {
                // With the threshold at 60, setting the height to 100 puts the expander past it.
                // Of the two taps that follow, only one may raise ReleasePostThreshold.
                var expander = new XFItemExpander { Threshold = 60, Max = 200, PreThresholdText = "Pull", PostThresholdText = "Release" };
                form.List.Add(expander);
                int released = 0;
                expander.ReleasePostThreshold += (o, e) => released++;
                expander.SetHeight(100);
                form.List.ReceiveMouse(new Point(5, 5), XFPanelMouseEvents.Down);
                form.List.ReceiveMouse(new Point(5, 5), XFPanelMouseEvents.Up);
                form.List.ReceiveMouse(new Point(5, 5), XFPanelMouseEvents.Down);
                form.List.ReceiveMouse(new Point(5, 5), XFPanelMouseEvents.Up);
                Assert.Equal(1, released);
            }
        }

        [Fact]
        public void BottomModalWrapsItsTextInsideItsPadding()
        {
            // The modal is painted at the screen's working width, so the target bitmap matches it.
            int width = Screen.PrimaryScreen.WorkingArea.Width;
            using (var form = new ListForm())
            using (var target = new Bitmap(width, 400))
            {
                // Made and then set, as a screen shows it.
                var modal = (XFControls.XFPanels.XFPanelModals.XFModalBottom)form.List.ShowModal(XFModal.Bottom, string.Join(" ", Enumerable.Repeat("words", 60)));
                form.List.ShowModal(modal);
                using (Graphics g = Graphics.FromImage(target))
                {
                    g.Clear(Color.White);
                    modal.ItemPaint(g, 0, 0);
                }
                // With a height of 300 and PaddingBottom of 10, rows 5 to 279 are checked.
                int textBottom = modal.GetHeight() - 2 * modal.Style.PaddingBottom;
                // Every pixel in the right padding strip must be light (red above 128), meaning no
                // dark text was drawn into the padding.
                for (int x = width - modal.Style.PaddingRight; x < width; x++)
                    for (int y = 5; y < textBottom; y++)
                        Assert.True(target.GetPixel(x, y).R > 128, "text at " + x + "," + y);
            }
        }

        [Fact]
        public void ATapReachesTheItemUnderIt()
        {
            using (var form = new ListForm())
            {
                var first = Row("first", Color.Red);
                var second = Row("second", Color.Lime);
                // Only the second row is made clickable; the first keeps its default type.
                second.ItemType = XFItemType.Clickable;
                form.List.Add(first);
                form.List.Add(second);
                object clicked = null;
                first.Click += (o, e) => clicked = o;
                second.Click += (o, e) => clicked = o;
                // Five pixels past the first row's height lands inside the second row.
                form.Tap(100, first.GetHeight() + 5);
                Assert.Same(second, clicked);
                clicked = null;
                // This tap hits the first row, which is not clickable, so no Click may be raised.
                form.Tap(100, 5);
                Assert.Null(clicked);
            }
        }

        [Fact]
        public void TextMeasuringWrapsAtTheWidth()
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                // The rectangle's width is the wrapping width. A string of eight words at 100 wide
                // must stay within that width and take at least three single-line heights.
                Size line = font.MeasureString("word", new Rectangle(0, 0, 400, 0));
                Size wrapped = font.MeasureString("word word word word word word word word", new Rectangle(0, 0, 100, 0));
                Assert.True(wrapped.Width <= 100, "width " + wrapped.Width);
                Assert.True(wrapped.Height >= 3 * line.Height, "height " + wrapped.Height);
            }
        }

        [Fact]
        public void ImageFileIsScaledIntoItsRectangle()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var source = new Bitmap(20, 10))
            {
                using (Graphics g = Graphics.FromImage(source)) g.Clear(Color.Blue);
                source.Save(file, ImageFormat.Png);
            }
            using (var target = new Bitmap(100, 100))
            {
                using (Graphics g = Graphics.FromImage(target))
                {
                    g.Clear(Color.White);
                    // The 20 by 10 image is stretched to fill (10, 20) through (69, 49). The
                    // points checked sit just inside two opposite corners, just right of the area
                    // and just below it.
                    g.DrawUIFileAlphaChannel(file, new Rectangle(10, 20, 60, 30));
                }
                Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(11, 21).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(68, 48).ToArgb());
                Assert.Equal(Color.White.ToArgb(), target.GetPixel(71, 40).ToArgb());
                Assert.Equal(Color.White.ToArgb(), target.GetPixel(40, 51).ToArgb());
            }
        }

        [Fact]
        public void AMissingImageFileIsAFileNotFound()
        {
            // The two lookups fail differently. A missing file throws FileNotFoundException, while
            // an unknown image name gives Rectangle.Empty.
            Assert.Throws<FileNotFoundException>(() => XFGraphics.CreateThumbnailFromFile("/no/such/picture.png", 10, 10));
            Assert.Equal(Rectangle.Empty, XFGraphics.GetImageRec("no-such-image"));
        }

        [Fact]
        public void ImagesTakeTheScreensVariantAndRoundedGradientsKeepTheirInside()
        {
            // Resources/probe.png is 1x1, the VGA and WVGA variants 2x2.
            Assert.Equal(new Size(2, 2), XFGraphics.GetImageRec(this, "probe").Size);

            using (var target = new Bitmap(100, 60))
            {
                using (Graphics g = Graphics.FromImage(target))
                {
                    g.Clear(Color.White);
                    // With 10-pixel corners, the centre must be a red-blue mix with both channels
                    // above 60 and little green, showing the inside was filled and not left white.
                    g.DrawRoundedRectangleGradiantFill(Color.Red, Color.Blue, new Rectangle(0, 0, 100, 60), 10);
                }
                Color middle = target.GetPixel(50, 30);
                Assert.True(middle.R > 60 && middle.B > 60 && middle.G < 60, "middle " + middle);
            }
        }
    }
}
