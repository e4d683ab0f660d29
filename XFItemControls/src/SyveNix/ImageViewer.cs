/*
 * A full-screen form that shows one image and, for a photo object, lets the user step through the
 * other photos of the same album. The photo constructor first shows the photo's first image
 * source, then queries the album. When the album result arrives, the form finds the current
 * photo's index and fetches its comment count. Previous and next clicks build a panel for the
 * neighbouring album entry, slide it in and refresh the count. Remote images are downloaded on a
 * worker with up to five attempts and stored in XFGraphics.ImageCache, while ImageUri, _loading
 * and _curIndex are shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using XFControls;
using XFControls.Utils;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFItemControls.XFPanels.XFPanelItems;
using Newtonsoft.Json.Linq;
using FBEntities;
using FBEntities.FBObjects;

namespace SyveNix
{
    public class ImageViewer : Form
    {
        private XFPanelContainer xfPanelContainer;
        /// <summary>
        /// Loading item of the most recent download; each remote GetImagePanel call replaces it,
        /// and DownloadImage reads and clears it.
        /// </summary>
        private XFItemLoading _loading;
        public string ImageUri;
        private FBPhoto _photo;
        private WebDownloaderWrapper _albumWrapper;
        /// <summary>
        /// Rows with object_id and src_big for every photo in the album; null until the album query
        /// answers.
        /// </summary>
        private JArray _album;
        /// <summary>
        /// Index of the shown photo in _album; stays 0 when the photo's id is not among the rows.
        /// </summary>
        private int _curIndex;

        /// <summary>
        /// The id of the photo shown: the album's current one once the album has loaded.
        /// </summary>
        public string PhotoId
        {
            get { return this._album == null ? this._photo.id : this._album[_curIndex]["object_id"].ToString(); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.xfPanelContainer = new XFPanelContainer();
            this.SuspendLayout();
            // 
            // xfPanelContainer
            // 
            this.xfPanelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xfPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.xfPanelContainer.Name = "xfPanelContainer";
            this.xfPanelContainer.Size = new System.Drawing.Size(240, 320);
            this.xfPanelContainer.TabIndex = 0;
            // 
            // ImageViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.xfPanelContainer);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ImageViewer";
            this.Text = "ImageViewer";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closed += new System.EventHandler(this.ImageViewer_Closed);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// First() throws on an empty images list, so the photo needs at least one image; its
        /// source is shown before the album query starts.
        /// </summary>
        public ImageViewer(FBPhoto photo) : this(photo.images.First().source)
        {
            this._photo = photo;
            // Runs after _photo is set, because LoadAlbum returns at once while _photo is null.
            this.LoadAlbum();
        }

        public ImageViewer(string uri)
        {
            InitializeComponent();
            this.ImageUri = uri;
            XFPanelImage root = GetImagePanel(uri);
            this.xfPanelContainer.SetMainPanel(root);
        }

        #endregion

        #region Private Methods

        private XFPanelImage GetImagePanel(string uri)
        {
            XFPanelImage image = new XFPanelImage()
            {
                LoadingString = Settings.LocalizationStrings.Loading + "\n\n" + uri
            };

            // Local files load at once; a well-formed URI starts a background download; any other
            // string leaves the panel showing only its loading text.
            if (System.IO.File.Exists(uri))
            {
                image.SetImage(uri);
            }
            else if (Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute))
            {
                XFWorkerGeneric loadingWorker = new XFWorkerGeneric();
                loadingWorker.Work += new EventHandler(this.DownloadImage);
                this._loading = new XFItemLoading(loadingWorker);
                // Parent is set before DoWork so DownloadImage knows which panel to fill.
                this._loading.Parent = image;
                this._loading.DoWork();
            }

            // Every panel built here, including the slid-in neighbours, routes its buttons back to
            // this form.
            image.PreviousImageClick += ((o, e) => this.PreviousImage());
            image.NextImageClick += ((o, e) => this.NextImage());
            image.CommentsClick += ((o, e) => this.LoadComments());
            image.ExitClick += ((o, e) => this.Close());
            return image;
        }

        /// <summary>
        /// Needs _album loaded; it asks the graph endpoint for the current album entry and writes
        /// the result to whatever panel is main when the answer arrives.
        /// </summary>
        private void LoadCommentCount()
        {
            // build the url
            string url = "https://graph." + Settings.Domain + ".com/" + 
                _album[_curIndex]["object_id"] + "?" + FBParseUtilities.authKey;
            WebDownloaderWrapper comments = new WebDownloaderWrapper(url);
            comments.GetResults += ((o, e) =>
            {
                FBPhoto photo = new FBPhoto();
                photo.Parse(JObject.Parse(e.Text));
                if (photo.comments != null)
                {
                    // Counts the returned comment entries when a data list is present, otherwise
                    // uses the reported count; for example, data with 3 entries gives 3.
                    int commentsCount = photo.comments.data == null ?
                        photo.comments.count : photo.comments.data.Count;
                    ((XFPanelImage)this.xfPanelContainer.MainPanel).CommentCount = commentsCount;
                }
            });
            comments.BeginDownload();
        }

        private void LoadAlbum()
        {
            if (this._photo == null) return;
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a"b becomes a\"b.
            string photoId = this._photo.id == null ? null :
                this._photo.id.Replace("\\", "\\\\").Replace("\"", "\\\"");
            this._albumWrapper = XFItemControlUtils.GetFQL(
                "SELECT object_id, src_big FROM photo " +
                "WHERE aid IN (SELECT aid FROM photo WHERE object_id = \"" + photoId + "\")");
            this._albumWrapper.GetResults += AlbumWrapperGetResults;
            this._albumWrapper.BeginDownload();
        }

        private void AlbumWrapperGetResults(object sender, TextEventArgs e)
        {
            this._album = JArray.Parse(e.Text);
            for (int i = 0; i < this._album.Count; i++)
            {
                // Ids are compared as strings; with no match, _curIndex keeps its earlier value.
                if (_photo.id != _album[i]["object_id"].ToString()) continue;
                _curIndex = i;
                break;
            }
            this.LoadCommentCount();
        }

        private void LoadComments()
        {
            // Yes tells the caller that comments were asked for; PhotoId still names the shown
            // photo after the form closes.
            this.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.Close();
        }

        private void PreviousImage()
        {
            // Stepping back needs a loaded album, a current index above 0 and an album wrapper
            // that is not still downloading.
            if (this._album == null || this._albumWrapper == null ||
                _curIndex == 0 || this._albumWrapper.IsDownloading) return;
            --_curIndex;
            // Strips any double quotes left at either end of the source text.
            ImageUri = _album[_curIndex]["src_big"].ToString().Trim(new char[]{'"'});
            XFPanelImage image = GetImagePanel(ImageUri);
            // The new panel becomes the left neighbour of the main panel, and enabling the slide
            // brings it in.
            this.xfPanelContainer.MainPanel.SetLeftPanel(image);
            this.xfPanelContainer.MainPanel.EnableSlide();
            this.LoadCommentCount();
        }

        private void NextImage()
        {
            // The last valid index is Count - 1; in a 5-item album, next stops at index 4.
            if (this._album == null || this._albumWrapper == null ||
                _curIndex >= _album.Count - 1 || this._albumWrapper.IsDownloading) return;
            ++_curIndex;
            ImageUri = _album[_curIndex]["src_big"].ToString().Trim(new char[]{'"'});
            XFPanelImage image = GetImagePanel(ImageUri);
            this.xfPanelContainer.MainPanel.SetRightPanel(image);
            this.xfPanelContainer.MainPanel.EnableSlide();
            this.LoadCommentCount();
        }

        private void DownloadImage(object sender, EventArgs e)
        {
            // The picture goes to the panel this download was started for, which may not be the
            // main panel yet while it slides in.
            XFPanelImage panel = (XFPanelImage)this._loading.Parent;
            try
            {
                // A cached copy is shown first when its file still exists; the download below
                // still runs and replaces it.
                if (XFGraphics.ImageCache.ContainsKey(this.ImageUri))
                {
                    if (System.IO.File.Exists(XFGraphics.ImageCache[this.ImageUri]))
                    {
                        panel.SetImage(XFGraphics.ImageCache[this.ImageUri]);
                    }
                }
            }
            catch (KeyNotFoundException) { }

            byte[] bytes = DownloadImageFile(this.ImageUri);
            // One first attempt plus up to four retries gives five downloads at most, stopping at
            // the first non-null result.
            for (int i = 0; i < 4 && bytes == null; i++) bytes = DownloadImageFile(this.ImageUri);
            if (bytes != null)
            {
                XFGraphics.CacheImage(this.ImageUri, bytes);
                // After caching, the cache entry for ImageUri holds the path that is passed along
                // with the bytes.
                panel.SetImage(XFGraphics.ImageCache[this.ImageUri], bytes);
            }
            // Clears the field so the next download creates its own loading item.
            if (this._loading != null) this._loading.Dispose();
            this._loading = null;
        }

        /// <returns>The downloaded image data, or null on failure</returns>
        private static byte[] DownloadImageFile(string url)
        {
            // Every failure path, whether from an exception, a status other than OK or a null
            // stream, ends at the final return null, which the caller treats as a reason to retry.
            try
            {
                System.Uri uri = new System.Uri(url);
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
                httpWebRequest.Method = "GET";
                // The stream from AsyncWebDownloader.DeflateStream is read, not the raw response
                // stream, because the response may come gzip- or deflate-encoded.
                httpWebRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
                httpWebRequest.Timeout = WebDownloader.LoginTimeOut;
                httpWebRequest.ProtocolVersion = System.Net.HttpVersion.Version11;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.AllowAutoRedirect = true;
                if (WebDownloader.useEmptyProxy)
                {
                    httpWebRequest.Proxy = System.Net.GlobalProxySelection.GetEmptyWebProxy();
                }

                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // Only a status of OK yields data; any other status falls through to null.
                    if (response.StatusCode.ToString().Equals("OK"))
                    {
                        using (System.IO.Stream responseStream = AsyncWebDownloader.DeflateStream(response))
                        {
                            if (responseStream == null) return null;

                            using (System.IO.MemoryStream compressedFileStream = new System.IO.MemoryStream())
                            {
                                XFGraphics.CopyStream(responseStream, compressedFileStream);
                                // The buffer is rewound before reading so the array, sized to the
                                // whole length, gets every byte.
                                compressedFileStream.Position = 0;
                                byte[] data = new byte[compressedFileStream.Length];
                                compressedFileStream.Read(data, 0, data.Length);
                                return data;
                            }
                        }
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                string text = "";
                if (e.Response != null)
                {
                    using (System.Net.WebResponse errorResponse = e.Response)
                    {
                        using (System.IO.Stream stream = errorResponse.GetResponseStream())
                        {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                            {
                                text = reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private void ImageViewer_Closed(object sender, EventArgs e)
        {
            // Releases the album query's downloader when the form closes.
            if (this._albumWrapper != null) this._albumWrapper.Dispose();
        }

        #endregion
    }
}
