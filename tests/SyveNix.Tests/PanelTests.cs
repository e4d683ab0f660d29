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
        public readonly XFPanelContainer Container = new XFPanelContainer { Dock = DockStyle.Fill };
        public readonly XFPanelList List;

        public ListForm() : this(new XFPanelList())
        {
        }

        public ListForm(XFPanelList list)
        {
            List = list;
            ClientSize = new Size(480, 800);
            Menu = new MainMenu();
            Controls.Add(Container);
            Container.SetMainPanel(List);
        }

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

        public static void Tap(XFPanelBase panel, int x, int y)
        {
            panel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Down);
            panel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Up);
        }

        /// <summary>The top of an item in the list's client area.</summary>
        public static int Top(XFPanelList list, IXFItem item)
        {
            var items = (System.Collections.Generic.List<IXFItem>)typeof(XFPanelList)
                .GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(list);
            return items.TakeWhile(i => i != item).Sum(i => i.GetHeight()) + list.VirtualLocation.Y;
        }
    }

    /// <summary>The XF panels drawn through the device stand-in.</summary>
    public class PanelTests
    {
        private static XFItemSimpleText Row(string text, Color color)
        {
            var item = new XFItemSimpleText(text);
            item.Style.BackgroundColor = color;
            return item;
        }

        [Fact]
        public void ListPaintsItemsWhereTheyAreLaidOut()
        {
            using (var form = new ListForm())
            {
                var row = Row("first", Color.Red);
                form.List.Add(row);
                form.List.Add(Row("second", Color.Lime));
                int first = row.GetHeight();
                using (Bitmap shot = form.Snapshot())
                {
                    Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(400, 5).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(400, first + 5).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), shot.GetPixel(400, 2 * first + 50).ToArgb());
                }
            }
        }

        [Fact]
        public void ATapReachesTheItemUnderIt()
        {
            using (var form = new ListForm())
            {
                var first = Row("first", Color.Red);
                var second = Row("second", Color.Lime);
                second.ItemType = XFItemType.Clickable;
                form.List.Add(first);
                form.List.Add(second);
                object clicked = null;
                first.Click += (o, e) => clicked = o;
                second.Click += (o, e) => clicked = o;
                form.Tap(100, first.GetHeight() + 5);
                Assert.Same(second, clicked);
                clicked = null;
                form.Tap(100, 5);
                Assert.Null(clicked);
            }
        }

        [Fact]
        public void TextMeasuringWrapsAtTheWidth()
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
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
            Assert.Throws<FileNotFoundException>(() => XFGraphics.CreateThumbnailFromFile("/no/such/picture.png", 10, 10));
        }
    }
}
