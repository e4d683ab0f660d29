/*
 * Builds a 480 by 800 form whose container holds a header and a scrolling Sense list, fills the
 * list with sample items, and wires taps on some rows to a bottom modal, a menu, an effect or a
 * slide to a picture panel. A worker adds a row after two seconds, and a timer copies the
 * controls' states into one row's text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using XFControls;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFControls.XFPanels.XFPanelModals;
using XFSenseUI;
using XFSenseUI.XFItems;
using XFSenseUI.XFItems.SenseControls;

// Example of the control libraries: a WVGA screen with a header and a scrolling list holding one
// of each Sense item, then a loading row, a row that opens a bottom modal, a row that slides to a
// picture and text rows, with the alphabet bar and the scrollbar.
//   ControlsExample.exe [PICTURE_FILE]
class ControlsExample : Form
{
    [STAThread]
    static void Main(string[] args)
    {
        // With no argument, a picture generated in the temp folder is used.
        Application.Run(new ControlsExample(args.Length > 0 ? args[0] : SamplePicture()));
    }

    /// <summary>Loads nothing for two seconds, then adds rows to the list.</summary>
    class SlowWorker : IXFItemLoadingWorker
    {
        public event EventHandler WorkerDone;
        public WorkerSyncState AsyncState { get; set; }
        public XFPanelList List;

        public void DoWork()
        {
            Thread.Sleep(2000);
            // Add changes the list's items and height, so it runs on the list's UI thread through
            // Invoke; WorkerDone is raised only after that call returns.
            List.Invoke((Action)(() => List.Add("Loaded after two seconds")));
            if (WorkerDone != null) WorkerDone(this, EventArgs.Empty);
        }

        public void Dispose() { }
    }

    readonly XFPanelContainer _container = new XFPanelContainer { Dock = DockStyle.Fill };
    readonly XFPanelHeader _header = new XFPanelHeader { Dock = DockStyle.Top, Height = 50 };

    ControlsExample(string picture)
    {
        Text = "XF controls";
        StartPosition = FormStartPosition.Manual;
        Location = new Point(0, 0);
        ClientSize = new Size(480, 800);
        Controls.Add(_container);
        // The header is added after the filling container, so it is docked first and takes the top
        // 50 pixels, leaving the rest to the container.
        Controls.Add(_header);
        _container.SetHeader(_header);
        _container.SetHeaderText("XF controls");

        Menu = new MainMenu();
        Menu.MenuItems.Add(new MenuItem("Exit", (o, e) => Close()));
        var list = new SenseListPanel { BackColor = Color.FromArgb(239, 235, 239), SavePanelAfterSlide = true };
        // With only the gradient flag set, XFPanelList paints its background fading from white at
        // the top to BackColor.
        list.Attributes = PanelAttributes.BackgroundGradient;
        _container.SetMainPanel(list);
        AddSenseItems(list);
        list.Add(new XFItemLoading(new SlowWorker { List = list }));

        // A Clickable row is pressed and asked for its click result by the list; a Display row
        // would be ignored.
        var modalRow = new XFItemSimpleText("Tap here for a bottom modal") { ItemType = XFItemType.Clickable };
        modalRow.Click += (o, e) =>
        {
            IXFModal modal = list.ShowModal(XFModal.Bottom, "A bottom modal with its buttons. Show the picture?");
            list.ShowModal(modal);
            // The success handler opens the picture panel, the same action as the next row.
            modal.OnSuccessAction += (s, a) => ShowPicture(list, picture);
            modal.State = XFModalState.Expanding;
        };
        list.Add(modalRow);

        var pictureRow = new XFItemSimpleText("Tap here for the picture panel") { ItemType = XFItemType.Clickable };
        pictureRow.Click += (o, e) => ShowPicture(list, picture);
        list.Add(pictureRow);

        // Twenty-five wrapping rows make the list taller than the view, so it scrolls and the
        // scrollbar has something to show.
        for (int i = 1; i <= 25; i++)
            list.Add("Row " + i + ": a line of text long enough to wrap onto a second line in the list");

        _container.ShowScrollbar(true);
        _container.ShowAlphaBar(true);
    }

    void AddSenseItems(XFPanelList list)
    {
        list.Add(new SenseItemDivider { Text = "Sense items" });
        var item = new SenseItem { MainText = "Sense item", SecondaryText = "Tap a row or a control" };
        list.Add(item);
        list.Add(new SenseItemSlider { MainText = "Slider (drag the dot)", Percent = 30 });
        list.Add(new SenseItemNumber { MainText = "Number", SecondaryText = "Hold the counter, or tap the row", Value = 5, MinValue = 0, MaxValue = 99 });
        list.Add(new SenseItemTextBox { Description = "Text box" });
        list.Add(new SenseItemFileBrowser(Path.GetTempPath()) { MainText = "File browser", SecondaryText = "No file", Filter = "png,jpg" });
        var dropDown = new SenseControlDropDown { Text = "Drop-down" };
        dropDown.ItemType = XFItemType.Clickable;
        dropDown.Click += (o, e) => list.AddEffect(new SenseControlDropDownEffect(300, 100, 0, dropDown.Text));
        list.Add(dropDown);
        var toggle = new SenseControlToggle();
        var stages = new SenseControlThreeStageToggle();
        var check = new SenseControlCheckbox();
        // The three controls are kept in variables so the timer below can read their states.
        foreach (IXFItem control in new IXFItem[] { toggle, stages, check })
            list.Add(control);
        var button = new SenseControlButton("Button: open the menu");
        button.Clicked += (o, e) =>
        {
            var menu = new SenseMenu();
            menu.MainPanel.Add(new SenseItem { MainText = "A menu row", SecondaryText = "Tap outside the menu to close it" });
            list.ShowModal(menu);
            menu.State = XFModalState.Expanding;
        };
        list.Add(button);
        // The modal dims the screen and has no way to close (its buttons are never painted).
        var modal = new SenseControlButton("Button: dim with the modal");
        modal.Clicked += (o, e) => list.AddEffect(new SenseControlModal(SenseControlModalButtons.Ok) { Title = "Modal" });
        list.Add(modal);

        // The skins' images are blank placeholders, so this row shows the controls' states.
        var timer = new System.Windows.Forms.Timer { Interval = 300, Enabled = true };
        // The tick fires every 300 milliseconds on the UI thread, as a Windows Forms timer does.
        timer.Tick += (o, e) =>
        {
            string text = string.Format("Toggle {0}, three-stage {1}, check box {2}", toggle.Enabled ? "on" : "off", stages.Stage, check.Checked ? "checked" : "unchecked");
            // Repainting only when the text changed spares the row a redraw on every tick.
            if (text == item.SecondaryText) return;
            item.SecondaryText = text;
            item.Invalidate(true);
        };
    }

    void ShowPicture(XFPanelList list, string picture)
    {
        // Each call builds a new image panel and makes it the list's right panel before sliding to
        // it.
        var image = new XFPanelImage { PanelReceiveSwipe = true };
        image.SetImage(picture);
        image.ExitClick += (o, e) => image.EnableSlide();
        list.SetRightPanel(image);
        list.EnableSlide();
    }

    static string SamplePicture()
    {
        // The same temp file is overwritten on each run.
        string file = Path.Combine(Path.GetTempPath(), "xf-example.png");
        using (var bitmap = new Bitmap(640, 480))
        using (Graphics g = Graphics.FromImage(bitmap))
        using (var brush = new LinearGradientBrush(new Rectangle(0, 0, 640, 480), Color.SteelBlue, Color.Orange, 45f))
        {
            g.FillRectangle(brush, 0, 0, 640, 480);
            // The 200 by 200 circle at (220,140) is centred in the 640 by 480 picture, around
            // (320,240).
            g.FillEllipse(Brushes.White, 220, 140, 200, 200);
            bitmap.Save(file, ImageFormat.Png);
        }
        return file;
    }
}
