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
        private static List<IXFItem> Items(XFPanelList list)
        {
            return (List<IXFItem>)typeof(XFPanelList).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
        }

        private static void Tap(ListForm form, IXFItem item, int x, int y)
        {
            ListForm.Tap(form.List, x, ListForm.Top(form.List, item) + y);
        }

        [Fact]
        public void FileBrowserListsAFolderAndPicksAFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "browse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (string name in new[] { "b.jpg", "a.png", "c.txt" })
                File.WriteAllText(Path.Combine(dir, name), name);

            using (var form = new ListForm(new SenseListPanel()))
            {
                var browser = new SenseItemFileBrowser(dir) { MainText = "Choose", SecondaryText = "none", Filter = "png,jpg" };
                form.List.Add(browser);
                Tap(form, browser, 50, 10);

                var page = (SenseFileBrowserPanel)form.Container.MainPanel;
                page.PanelPaint(System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(10, 10)));
                var rows = Items(page).OfType<SenseItemFileBrowserItem>().ToList();
                Assert.Equal(new[] { "..", "sub" }, rows.Take(2).Select(r => r.MainText));
                Assert.Equal(new[] { "a.png", "b.jpg" }, rows.Skip(2).Select(r => r.MainText).OrderBy(n => n));

                ListForm.Tap(page, 50, ListForm.Top(page, rows.Single(r => r.MainText == "a.png")) + 5);
                Assert.Equal(Path.Combine(dir, "a.png"), browser.SecondaryText.Replace('\\', '/').Replace("//", "/"));
                Assert.Same(form.List, form.Container.MainPanel);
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
                int x = number.GetWidth() - control.Width - number.Style.PaddingRight + control.Width / 2;
                int top = number.GetHeight() / 2 - control.Height / 2;

                Tap(form, number, x, top + 5);
                Assert.Equal(3, number.Value);
                Tap(form, number, x, top + control.Height - 5);
                Assert.Equal(0, number.Value);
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
                int left = slider.GetWidth() - (back.Width + slider.Style.PaddingRight);
                int y = ListForm.Top(form.List, slider) + slider.GetHeight() - (back.Height + slider.Style.PaddingBottom) + 5;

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

                Tap(form, toggle, 5, 5);
                Tap(form, stages, 5, 5);
                Tap(form, check, 5, 5);
                Tap(form, button, 5, 5);
                Assert.True(toggle.Enabled);
                Assert.Equal(ThreeStageToggleStages.Off, stages.Stage);
                Assert.True(check.Checked);
                Assert.Equal(1, clicks);

                button.Disabled = true;
                Tap(form, button, 5, 5);
                Assert.Equal(1, clicks);
            }
        }
    }
}
