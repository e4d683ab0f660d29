/*
 * Builds the feed screen and drives it through event handlers. The constructor puts a loading row
 * on the feed panel, and that row's worker runs LoadFeed, which downloads the user and then the
 * home feed and adds one row a post on the UI thread. A row's click either likes the post on a
 * pool thread or opens the photo viewer modally; a Yes from the viewer slides a comments panel in
 * to the right of the feed.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using FBEntities;
using FBEntities.FBConnections.User;
using FBEntities.FBObjects;
using FBEntities.FBObjects.User;
using Newtonsoft.Json.Linq;
using XFControls;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFItemControls.XFPanels.XFPanelItems;
using XFSenseUI;

namespace SyveNix
{
    /// <summary>
    /// The screen after sign-in: the signed-in user's news feed, one row a post, under the
    /// notification banner. A photo post opens the photo viewer, whose comments answer shows the
    /// comments of the photo it shows; a tap on a post's likes likes it. The menu opens the photo
    /// upload, or closes the screen.
    /// </summary>
    public class Main : Form
    {
        private XFPanelContainer xfPanelContainer;
        private XFSenseUI.XFItems.SenseHeader senseHeader;
        private MainMenu mainMenu;
        private MenuItem miUpload;
        private MenuItem miClose;

        private readonly SenseListPanel _feed;
        private readonly FBNotifications _notifications;

        public Main()
        {
            InitializeComponent();
            _feed = new SenseListPanel
            {
                Attributes = PanelAttributes.BackgroundGradient,
                ScrollbarColor = Color.Gray,
                SavePanelAfterSlide = true
            };
            xfPanelContainer.SetHeader(senseHeader);
            xfPanelContainer.SetMainPanel(_feed);
            xfPanelContainer.ShowScrollbar(true);

            // Updates run from here until the Closed handler disposes the notifications, so this
            // form owns them for its whole life.
            _notifications = new FBNotifications();
            xfPanelContainer.UpdateNotification = _notifications;
            _notifications.StartUpdates();

            // The loading row fetches the feed on its first paint, away from the UI thread.
            var worker = new XFWorkerGeneric();
            worker.Work += (o, e) => LoadFeed();
            _feed.Add(new XFItemLoading(worker));
        }

        private void InitializeComponent()
        {
            this.mainMenu = new MainMenu();
            this.miUpload = new MenuItem();
            this.miClose = new MenuItem();
            this.xfPanelContainer = new XFPanelContainer();
            this.senseHeader = new XFSenseUI.XFItems.SenseHeader();
            this.SuspendLayout();
            this.mainMenu.MenuItems.Add(this.miUpload);
            this.mainMenu.MenuItems.Add(this.miClose);
            this.miUpload.Text = Settings.LocalizationStrings.uploadPhotosHeader;
            this.miUpload.Click += new EventHandler(this.miUpload_Click);
            this.miClose.Text = "Close";
            this.miClose.Click += (o, e) => Close();
            this.xfPanelContainer.Dock = DockStyle.Fill;
            this.xfPanelContainer.Location = new Point(0, 25);
            this.xfPanelContainer.Name = "xfPanelContainer";
            this.xfPanelContainer.Size = new Size(240, 243);
            this.senseHeader.Dock = DockStyle.Top;
            this.senseHeader.Location = new Point(0, 0);
            this.senseHeader.Name = "senseHeader";
            this.senseHeader.Size = new Size(240, 25);
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.xfPanelContainer);
            this.Controls.Add(this.senseHeader);
            this.Menu = this.mainMenu;
            this.Name = "Main";
            this.Text = "SyveNix";
            this.WindowState = FormWindowState.Maximized;
            this.Closed += (o, e) => _notifications.Dispose();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs on the loading row's worker thread. The user is read first because its Home
        /// connection and id build the feed request; an error from either download returns at once
        /// and leaves the feed panel as it is.
        /// </summary>
        private void LoadFeed()
        {
            var me = new FBPerson { id = "me" };
            string json = me.GetWebDownloader().Download();
            if (FBParseUtilities.HasError(json))
                return;
            me.Parse(JObject.Parse(json));
            FBHome home = me.Home;
            json = home.Parse(me.id).Download();
            if (FBParseUtilities.HasError(json))
                return;
            home.Parse(JObject.Parse(json));
            // The panel and header belong to the UI thread, so rows are added through Invoke.
            _feed.Invoke((Action)(() =>
            {
                senseHeader.CenterText = me.name;
                senseHeader.Invalidate();
                foreach (FBPost post in home.data)
                    _feed.Add(PostItem(post));
                _feed.Invalidate();
            }));
        }

        private XFItemPost PostItem(FBPost post)
        {
            var item = new XFItemPost(post);
            // The likes area is checked first, so a tap on the likes of a photo post likes it
            // instead of opening the viewer.
            item.Click += (o, e) =>
            {
                if (item.ClickedArea == XFItemPostArea.Likes)
                    Like(item);
                else if (post.type == "photo")
                    ShowPhoto(post);
            };
            return item;
        }

        /// <summary>
        /// Likes the post, then reads it again so the row shows the new count.
        /// </summary>
        private static void Like(XFItemPost item)
        {
            // Post waits on the network, so it runs off the UI thread; a failed like skips the
            // re-read and leaves the row's count as it was.
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (FBParseUtilities.HasError(item.Post.Like().Post()))
                    return;
                item.Post.Parse();
                item.Invalidate(true);
            });
        }

        private void ShowPhoto(FBPost post)
        {
            // A photo with no images opens nothing.
            var photo = new FBPhoto(post.link);
            if (photo.images.Count == 0)
                return;
            // Yes is the viewer's request for comments; any other result returns to the feed, and
            // the viewer is disposed either way.
            using (var viewer = new ImageViewer(photo))
                if (viewer.ShowDialog() == DialogResult.Yes)
                {
                    // The viewer may have stepped to another photo of the album.
                    if (viewer.PhotoId != photo.id)
                    {
                        photo = new FBPhoto { id = viewer.PhotoId };
                        photo.Parse();
                    }
                    ShowComments(photo);
                }
        }

        /// <summary>
        /// Slides in the photo's comments, below a back row.
        /// </summary>
        private void ShowComments(FBPhoto photo)
        {
            // Matches the feed's width; with null comments the panel holds only the back row.
            var comments = new SenseListPanel { Width = _feed.Width, Attributes = PanelAttributes.BackgroundGradient, ScrollbarColor = Color.Gray };
            comments.AddHeaderItem(new XFItemBackHeader());
            if (photo.comments != null)
                foreach (FBComment comment in photo.comments.data)
                    comments.Add(new XFItemPost(comment.ToPost()));
            _feed.SetRightPanel(comments);
            _feed.EnableSlide();
        }

        private void miUpload_Click(object sender, EventArgs e)
        {
            // The upload dialog is modal and is disposed once it closes.
            using (var upload = new photoUploader())
                upload.ShowDialog();
        }
    }
}
