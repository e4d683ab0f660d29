/*
 * Uploads one picture: a file-browser row picks an image, a display previews it, a slider shows
 * upload progress and an upload row sends it. The chosen path is carried in the file-browser row's
 * secondary text. The preview, the upload check and the display's close handler all read or reset
 * that text. The upload runs on a thread-pool thread, and its changes to controls go through
 * Invoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using XFControls;
using XFSenseUI;
using FBEntities.FBObjects;
using System.IO;
using System.Threading;
using FBEntities;
using XFControls.Utils;

namespace SyveNix
{
    public partial class photoUploader : Form
    {
        public photoUploader() {
            InitializeComponent();
            // The gradient list panel is created in code and handed to the container along with
            // the header from the designer.
            SenseListPanel mainPanel = new SenseListPanel();
            mainPanel.Attributes = XFControls.XFPanels.PanelAttributes.BackgroundGradient;
            mainPanel.ScrollbarColor = Color.Gray;
            xfPanelContainer.SetHeader(senseHeader);
            xfPanelContainer.SetMainPanel(mainPanel);
            senseHeader.CenterText = Settings.LocalizationStrings.uploadPhotosHeader;

            // Filter limits the browser to the picture extensions from Settings; SecondaryText
            // starts as the no-picture caption that the upload check compares against.
            XFSenseUI.XFItems.SenseItemFileBrowser image = new XFSenseUI.XFItems.SenseItemFileBrowser() { MainText = Settings.LocalizationStrings.choosePicture, SecondaryText = Settings.LocalizationStrings.noPicture, Filter = Settings.pictureFileExtensions, MultiLine = true };
            XFSenseUI.XFItems.SenseItem upload = new XFSenseUI.XFItems.SenseItem() { MainText = Settings.LocalizationStrings.uploadPictureButton };
            // Starts at 0 and is not reset after an upload, so it keeps the last reported
            // percentage until the next upload reports.
            XFSenseUI.XFItems.SenseItemSlider percCompSlider = new XFSenseUI.XFItems.SenseItemSlider() { MainText = Settings.LocalizationStrings.percentImageUpload, Percent = 0, ItemType = XFControls.XFPanels.XFPanelItems.XFItemType.IndentedNoDescription };

            XFControls.XFPanels.XFPanelItems.XFItemImageDisplay display = new XFControls.XFPanels.XFPanelItems.XFItemImageDisplay();
            image.Click += delegate(object o, EventArgs e)
            {
                // The picker stores the chosen path in its secondary text, kept whole because the
                // row is multi-line; until a file is picked it holds the "no picture" caption,
                // which fails this check, so nothing is previewed.
                if (File.Exists(image.SecondaryText))
                {
                    display.LoadImage(image.SecondaryText);
                }
            };

            upload.Click += delegate(object o, EventArgs e)
            {
                // A file counts as chosen once the secondary text differs from the no-picture
                // caption; the display's close handler restores that caption.
                if (image.SecondaryText != Settings.LocalizationStrings.noPicture)
                {
                    // DoEvents lets the wait cursor paint before the work is queued.
                    Cursor.Current = Cursors.WaitCursor;
                    Application.DoEvents();
                    EventHandler<PercentCompleteArgs> perc = delegate(object percSender, PercentCompleteArgs percComp)
                                                                 {
                                                                     // Raised by the upload on a pool thread and marshalled
                                                                     // to the slider through Invoke like the result below.
                                                                     Invoke(new Action(delegate() { percCompSlider.Percent = percComp.Percent; }));
                                                                 };

                    WaitCallback wc = delegate(object v)
                    {
                        // The upload runs on a thread-pool thread at lowered priority so the UI
                        // thread keeps drawing while the file is sent; the priority is restored
                        // after it for the pool's later work.
                        ThreadPriority priority = Thread.CurrentThread.Priority;
                        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                        // Posts the file for "me" with an empty third argument and reports
                        // progress through perc; HasError turns the response into a failure flag.
                        bool failed = FBParseUtilities.HasError(FBParseUtilities.PostPictureGraph("me", image.SecondaryText, "", perc));
                        // Invoke holds this pool thread until the message box is dismissed, so the
                        // priority is restored only after that.
                        Invoke(new Action(delegate()
                            {
                                if (failed)
                                    MessageBox.Show(Settings.LocalizationStrings.photoUploadError);
                                else
                                {

                                    MessageBox.Show(Settings.LocalizationStrings.photoUploadSuccess);
                                    display.ClearImage();
                                }
                            }));
                        Thread.CurrentThread.Priority = priority;
                    };
                    ThreadPool.QueueUserWorkItem(wc);
                    // Queueing returns at once, so the default cursor comes back right away and
                    // the wait cursor shows only briefly.
                    Cursor.Current = Cursors.Default;
                    Application.DoEvents();
                }
                else
                    MessageBox.Show(Settings.LocalizationStrings.pickAFile);
            };

            // Resets the caption so the upload check refuses until a new file is chosen, and
            // disposes the browser row's buffer before dropping it.
            display.ImageClosed += delegate(object o, EventArgs e)
            {
                image.SecondaryText = Settings.LocalizationStrings.noPicture;
                if (image.Buffer != null)
                    image.Buffer.Dispose();
                image.Buffer = null;
            };

            // Rows appear in this order: picker, progress slider, preview, upload button.
            mainPanel.Add(image);
            mainPanel.Add(percCompSlider);
            mainPanel.Add(display);
            mainPanel.Add(upload);
        }

       
        private void menuItem1_Click(object sender, EventArgs e) {
            Close();
        }
    }
}
