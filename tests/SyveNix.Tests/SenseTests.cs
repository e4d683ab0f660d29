/*
 * Drives Sense items placed in a SenseListPanel inside a ListForm. Taps are aimed at ListForm.Top
 * of the item plus an offset, and drags are sent as Down, Move and Up sequences. Results are read
 * from item properties, from a panel's private item list, or by comparing snapshots encoded as PNG
 * bytes. The file browser test follows a navigation: the tap opens a browser page as the
 * container's main panel, and picking a file returns to the original list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFSenseUI;
using XFSenseUI.XFItems;
using XFSenseUI.XFItems.SenseControls;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>The Sense items in a SenseListPanel, driven by taps and drags.</summary>
    public class SenseTests
    {
        /// <summary>
        /// Reads the private _items list the same way ListForm.Top does.
        /// </summary>
        private static List<IXFItem> Items(XFPanelList list)
        {
            return (List<IXFItem>)typeof(XFPanelList).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
        }

        /// <summary>
        /// Turns item-relative coordinates into list coordinates; an item whose top is 120 tapped
        /// at y 10 receives y 130.
        /// </summary>
        private static void Tap(ListForm form, IXFItem item, int x, int y)
        {
            ListForm.Tap(form.List, x, ListForm.Top(form.List, item) + y);
        }

        /// <summary>
        /// Takes ownership of the bitmap and disposes it. Equal byte arrays are used as the sign of
        /// equal images.
        /// </summary>
        private static byte[] Png(System.Drawing.Bitmap bitmap)
        {
            using (bitmap)
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void FileBrowserListsAFolderAndPicksAFile()
        {
            // A fresh folder holds a subfolder and three files. With the png,jpg filter, c.txt
            // must not appear among the rows.
            string dir = Path.Combine(Path.GetTempPath(), "browse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (string name in new[] { "b.jpg", "a.png", "c.txt" })
                File.WriteAllText(Path.Combine(dir, name), name);

            using (var form = new ListForm(new SenseListPanel()))
            {
                var browser = new SenseItemFileBrowser(dir) { MainText = "Choose", SecondaryText = "none", Filter = "png,jpg" };
                form.List.Add(browser);
                // Tapping the browser item opens its page, which replaces the container's main
                // panel and is cast below.
                Tap(form, browser, 50, 10);
                byte[] unpicked = Png(form.Snapshot());

                var page = (SenseFileBrowserPanel)form.Container.MainPanel;
                page.PanelPaint(System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(10, 10)));
                var rows = Items(page).OfType<SenseItemFileBrowserItem>().ToList();
                Assert.Equal(new[] { "..", "sub" }, rows.Take(2).Select(r => r.MainText));
                // The two files are sorted before comparing, so their order in the page is not
                // checked.
                Assert.Equal(new[] { "a.png", "b.jpg" }, rows.Skip(2).Select(r => r.MainText).OrderBy(n => n));

                ListForm.Tap(page, 50, ListForm.Top(page, rows.Single(r => r.MainText == "a.png")) + 5);
                // Backslashes become slashes and doubled slashes collapse, so the comparison holds
                // whichever separator the browser uses.
                Assert.Equal(Path.Combine(dir, "a.png"), browser.SecondaryText.Replace('\\', '/').Replace("//", "/"));
                Assert.Same(form.List, form.Container.MainPanel);
                // A changed snapshot shows that the picked path is drawn, not only stored.
                Assert.NotEqual(unpicked, Png(form.Snapshot()));
            }
        }

        [Fact]
        public void NumberCountsUpAndDownAndStopsAtItsBounds()
        {
            using (var form = new ListForm(new SenseListPanel()))
            {
                var number = new SenseItemNumber { MainText = "Count", Value = 1, MinValue = 0, MaxValue = 3 };
                form.List.Add(number);
                var control = number.Control.ItemRectangle;
                // x is the centre of a control aligned right inside the padding. For an item 480
                // wide, a control 60 wide and padding 10, that gives 440. top centres the control
                // vertically in the item.
                int x = number.GetWidth() - control.Width - number.Style.PaddingRight + control.Width / 2;
                int top = number.GetHeight() / 2 - control.Height / 2;

                // The assertions expect one tap near the top edge to reach MaxValue 3 and one near
                // the bottom edge to reach MinValue 0.
                Tap(form, number, x, top + 5);
                Assert.Equal(3, number.Value);
                Tap(form, number, x, top + control.Height - 5);
                Assert.Equal(0, number.Value);

                // The big counter steps while held and stops at the release.
                var big = new SenseControlNumberBig { Value = 5, MaxValue = 30 };
                form.List.AddEffect(big);
                var at = new System.Drawing.Point(big.ItemRectangle.X + 5, big.ItemRectangle.Y + 2);
                // The assertion right after the Down call holds only if Down keeps running until
                // the release. The timer therefore has to fire from inside it, and half a second
                // of holding is expected to step 5 up by 1 to 7.
                var release = new System.Windows.Forms.Timer { Interval = 500 };
                release.Tick += (o, e) => { release.Dispose(); form.List.ReceiveMouse(at, XFPanelMouseEvents.Up); };
                release.Start();
                form.List.ReceiveMouse(at, XFPanelMouseEvents.Down);
                Assert.InRange(big.Value, 6, 12);
            }
        }

        [Fact]
        public void TextBoxCancelPutsBackTheTextBeforeTheEdit()
        {
            using (var form = new ListForm(new SenseListPanel()))
            {
                var box = new SenseItemTextBox { Description = "Name" };
                box.TextBox.Text = "kept";
                form.List.Add(box);
                // Tapping near the bottom of the item starts the edit; Cancel must then restore
                // "kept" to both Text and TextBox.Text.
                Tap(form, box, 50, box.GetHeight() - 20);
                box.TextBox.Text = "typed";
                form.Menu.MenuItems.Cast<System.Windows.Forms.MenuItem>().Single(m => m.Text == "Cancel").PerformClick();
                Assert.Equal("kept", box.Text);
                Assert.Equal("kept", box.TextBox.Text);
            }
        }

        [Fact]
        public void TextBoxMasksAPasswordAndTheMenuPaintsItsListWhereItIsDrawn()
        {
            // Renders a password-masked control to PNG bytes. Equal output for narrow and wide
            // characters shows the drawing does not depend on the hidden text.
            Func<string, byte[]> masked = text =>
            {
                var box = new SenseControlTextBox { Text = text };
                box.TextBox.PasswordChar = '*';
                var bitmap = new System.Drawing.Bitmap(300, 100);
                using (var g = System.Drawing.Graphics.FromImage(bitmap)) box.ItemPaint(g, 0, 0);
                return Png(bitmap);
            };
            Assert.Equal(masked("iii"), masked("WWW"));

            var menu = new SenseMenu();
            var row = new XFItemSimpleText("row");
            row.Style.BackgroundColor = System.Drawing.Color.Red;
            menu.MainPanel.Add(row);
            using (var bitmap = new System.Drawing.Bitmap(480, 800))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    menu.GetHeight();
                    menu.ItemPaint(g, 0, 300);
                }
                // The red row is expected just below the menu's top padding when painted at y 300.
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), bitmap.GetPixel(240, 300 + menu.Style.PaddingTop + 3).ToArgb());
            }
        }

        [Fact]
        public void SliderTakesItsPercentFromADrag()
        {
            using (var form = new ListForm(new SenseListPanel()))
            {
                var slider = new SenseItemSlider { MainText = "Volume", Percent = 0 };
                form.List.Add(slider);
                var back = XFControls.Utils.XFGraphics.GetImageRec(new SenseControlSlider(), "slider-back");
                // The slider's back image is aligned right and bottom inside the padding. left is
                // its left edge, and y lies 5 pixels into it.
                int left = slider.GetWidth() - (back.Width + slider.Style.PaddingRight);
                int y = ListForm.Top(form.List, slider) + slider.GetHeight() - (back.Height + slider.Style.PaddingBottom) + 5;

                // The drag moves half the back's width to the right and 60 pixels down. Percent
                // must follow the horizontal move to 50, while the list must not scroll from the
                // vertical one.
                form.List.ReceiveMouse(new System.Drawing.Point(left + 2, y), XFPanelMouseEvents.Down);
                form.List.ReceiveMouse(new System.Drawing.Point(left + back.Width / 4, y + 30), XFPanelMouseEvents.Move);
                form.List.ReceiveMouse(new System.Drawing.Point(left + back.Width / 2, y + 60), XFPanelMouseEvents.Move);
                form.List.ReceiveMouse(new System.Drawing.Point(left + back.Width / 2, y + 60), XFPanelMouseEvents.Up);
                Assert.Equal(50, slider.Percent);
                Assert.Equal(0, form.List.VirtualLocation.Y);
            }
        }

        [Fact]
        public void TogglesCheckBoxAndButtonReactToATap()
        {
            using (var form = new ListForm(new SenseListPanel()))
            {
                var toggle = new SenseControlToggle();
                var stages = new SenseControlThreeStageToggle();
                var check = new SenseControlCheckbox();
                var button = new SenseControlButton("Press");
                foreach (IXFItem item in new IXFItem[] { toggle, stages, check, button })
                    form.List.Add(item);
                int clicks = 0;
                button.Clicked += (o, e) => clicks++;

                // Each control is tapped 5 pixels into its top-left corner.
                Tap(form, toggle, 5, 5);
                Tap(form, stages, 5, 5);
                Tap(form, check, 5, 5);
                Tap(form, button, 5, 5);
                Assert.True(toggle.Enabled);
                Assert.Equal(ThreeStageToggleStages.Off, stages.Stage);
                Assert.True(check.Checked);
                Assert.Equal(1, clicks);

                // Once the button is disabled, a tap must not raise Clicked.
                button.Disabled = true;
                Tap(form, button, 5, 5);
                Assert.Equal(1, clicks);
            }
        }
    }
}
