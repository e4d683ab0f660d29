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

// Example of the control libraries: a WVGA screen with a header and a scrolling list holding a
// loading row, text rows, a row that opens a bottom modal and a row that slides to a picture.
//   ControlsExample.exe [PICTURE_FILE]
class ControlsExample : Form
{
    [STAThread]
    static void Main(string[] args)
    {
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
        Controls.Add(_header);
        _container.SetHeader(_header);
        _container.SetHeaderText("XF controls");

        var list = new XFPanelList { BackColor = Color.White, SavePanelAfterSlide = true };
        _container.SetMainPanel(list);
        list.Add(new XFItemLoading(new SlowWorker { List = list }));

        var modalRow = new XFItemSimpleText("Tap here for a bottom modal") { ItemType = XFItemType.Clickable };
        modalRow.Click += (o, e) =>
        {
            IXFModal modal = list.ShowModal(XFModal.Bottom, "A bottom modal with its buttons. Show the picture?");
            list.ShowModal(modal);
            modal.OnSuccessAction += (s, a) => ShowPicture(list, picture);
            modal.State = XFModalState.Expanding;
        };
        list.Add(modalRow);

        var pictureRow = new XFItemSimpleText("Tap here for the picture panel") { ItemType = XFItemType.Clickable };
        pictureRow.Click += (o, e) => ShowPicture(list, picture);
        list.Add(pictureRow);

        for (int i = 1; i <= 25; i++)
            list.Add("Row " + i + ": a line of text long enough to wrap onto a second line in the list");

        _container.ShowScrollbar(true);
        _container.ShowAlphaBar(true);
    }

    void ShowPicture(XFPanelList list, string picture)
    {
        var image = new XFPanelImage { PanelReceiveSwipe = true };
        image.SetImage(picture);
        image.ExitClick += (o, e) => image.EnableSlide();
        list.SetRightPanel(image);
        list.EnableSlide();
    }

    static string SamplePicture()
    {
        string file = Path.Combine(Path.GetTempPath(), "xf-example.png");
        using (var bitmap = new Bitmap(640, 480))
        using (Graphics g = Graphics.FromImage(bitmap))
        using (var brush = new LinearGradientBrush(new Rectangle(0, 0, 640, 480), Color.SteelBlue, Color.Orange, 45f))
        {
            g.FillRectangle(brush, 0, 0, 640, 480);
            g.FillEllipse(Brushes.White, 220, 140, 200, 200);
            bitmap.Save(file, ImageFormat.Png);
        }
        return file;
    }
}
