namespace XFControls.XFPanels
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Forms;
    using XFControls.Utils;
    using XFControls.XFPanels.XFPanelItems;

    ///<summary>
    /// Displays a full screen image with controls to move up and down.
    ///</summary>
    public class XFPanelImage : XFPanelBase
    {
        #region Members

        /// <summary>
        /// Fires when the previous image button is pressed.
        /// </summary>
        public EventHandler PreviousImageClick;

        /// <summary>
        /// Fires when the exit image button is pressed.
        /// </summary>
        public EventHandler ExitClick;

        /// <summary>
        /// Fires when the comments image button is pressed.
        /// </summary>
        public EventHandler CommentsClick;

        /// <summary>
        /// Fires when the next image button is pressed.
        /// </summary>
        public EventHandler NextImageClick;

        /// <summary>
        /// Determines if the user can swipe left or right to change the pictures.
        /// </summary>
        public bool PanelReceiveSwipe;

        /// <summary>
        /// Used to change the loading string.  Please put this in async.
        /// </summary>
        public string LoadingString;

        /// <summary>
        /// The comment count.
        /// </summary>
        public int CommentCount = -1;

        private Timer _clickTimer;
        private string _file;
        private Rectangle _recImg;
        private Rectangle _recControls;
        private bool _zoomed;
        private bool _displayControls;
        private System.Drawing.Bitmap _buffer;
        private bool _reload;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public XFPanelImage()
            : base()
        {
            this.BackColor = Color.Black;
            InitializeComponent();

            this.Width = Screen.PrimaryScreen.Bounds.Width;
            this.Height = Screen.PrimaryScreen.Bounds.Height;
            _clickTimer = new Timer();
            _clickTimer.Interval = 400;
            _clickTimer.Tick += ShowControls;

            var xfItem = new XFPanelItems.XFItemBase();
            _recControls = XFGraphics.GetImageRec(xfItem, "image_controls");
        }

        #region Public functions

        /// <summary>
        /// Records the file and reads only its header for the size; the picture itself is decoded
        /// later, in PanelPaint.
        /// </summary>
        public void SetImage(string file)
        {
            _file = file;
            // The next paint decodes the new picture instead of reusing the old one.
            _reload = true;
            Size img = ImageHeader.GetDimensions(_file);
            _recImg = new Rectangle(0, 0, img.Width, img.Height);
            Damage();
        }

        /// <summary>
        /// Sets the even though it's not safe.  This is a work around until I figure out
        /// how to put it on the visible area.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="array"></param>
        public void SetImage(string file, byte[] array)
        {
            _file = file;
            _reload = true;
            Size img = ImageHeader.GetDimensions(array);

            // A 0x0 result means the header could not be read, so the old rectangle is kept and no
            // repaint is requested.
            if (img.Height == img.Width && img.Height == 0)
                return;

            _recImg = new Rectangle(0, 0, img.Width, img.Height);
            Damage();
        }

        public override void DoSwipe(Point mouseDown, Point mouseUp)
        {
            // A swipe must cover more than a third of the working width to count, e.g. 160 pixels
            // on a 480-wide screen; shorter drags do nothing.
            if (mouseUp.X - mouseDown.X > Screen.PrimaryScreen.WorkingArea.Width / 3)
            {
                // Dragging right goes back, like turning a page.
                PreviousImage();
            }
            else if (mouseDown.X - mouseUp.X > Screen.PrimaryScreen.WorkingArea.Width / 3)
            {
                NextImage();
            }
        }

        public override void PanelPaint(Graphics g)
        {
            //skip the fancy stuff
            Rectangle rec = new Rectangle(0, 0, Parent.Width, Parent.Height);
            g.Clear(BackColor);

            if (!string.IsNullOrEmpty(_file))
            {
                // Once the image draws, the error text is skipped; it is shown only when drawing
                // ran out of memory.
                if (!DrawImageFile(g, rec))
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular))
                    {
                        var middle = font.MeasureString("There was an unknown error.", _recImg);
                        // Centres the text vertically: half the panel height minus half the text
                        // height.
                        rec.Y = (rec.Height >> 1) - (middle.Height >> 1);
                        g.DrawString("There was an unknown error.", rec, XFItemTextAlign.Center, font, Color.White);
                    }
                }
            }
            else
            {
                using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular))
                {
                    var middle = font.MeasureString(LoadingString, _recImg);
                    rec.Y = (rec.Height >> 1) - (middle.Height >> 1);
                    g.DrawString(LoadingString, rec, XFItemTextAlign.Center, font, Color.White);
                }
            }

            // Controls and the comment count are drawn only after a tap has toggled them on.
            if (!_displayControls) return;

            using (var item = new XFPanelItems.XFItemBase())
            {
                item.DrawUI("image_controls", g, _recControls);
            }

            // A negative CommentCount (the default -1) hides the count.
            if (CommentCount < 0) return;

            using (var font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Regular))
            {
                // The controls strip is split into four slots; the count sits a third of the way
                // into the third slot, the comments button, and two thirds down the strip.
                int parentQuad = base.Parent.Width >> 2;
                int quad = (int)(parentQuad * 0.33333334f);
                rec = new Rectangle(parentQuad * 2 + quad, (int)(_recControls.Height * .6666667f), parentQuad, base.Parent.Width);

                g.DrawString(CommentCount.ToString(), rec, XFItemTextAlign.Center, font, Color.White);
            }
        }

        /// <summary>
        /// Saves it into a buffer.  This is used to prevent invalid visuals
        /// when scrolling with the scroll bar.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        private bool DrawImageFile(Graphics g, Rectangle rec)
        {
            // The first successful draw is cached and reused, so the file is decoded only once
            // until SetImage gives a picture or the last one could not be drawn.
            if (_buffer != null && !_reload)
            {
                g.DrawImage(_buffer, 0, 0);
                return true;
            }

            // Covers the case where the size was never set or the byte overload returned early.
            if (_recImg.IsEmpty)
            {
                var img = ImageHeader.GetDimensions(_file);
                _recImg = new Rectangle(0, 0, img.Width, img.Height);
            }

            Rectangle temp = _recImg;
            bool rot = false;

            if (!_zoomed)
            {
                // Landscape pictures are treated as portrait, with width and height swapped, so
                // they fill the tall screen once rotated 90 degrees.
                if (_recImg.Width > _recImg.Height)
                {
                    _recImg = new Rectangle(0, 0, _recImg.Height, _recImg.Width);
                    rot = true;
                }

                temp = XFControlUtils.ScaleToFitInside(rec, _recImg, true);

                // Swaps the fitted size back so that temp holds the unrotated bitmap size that
                // gets loaded.
                if (rot)
                    temp = new Rectangle(temp.X, temp.Y, temp.Height, temp.Width);
            }

            if (_buffer != null)
                _buffer.Dispose();
            _reload = false;
            _buffer = XFBitmapFactory.GetBitmap(rec.Width, rec.Height);
            try
            {
                using (var bGraphics = System.Drawing.Graphics.FromImage(_buffer))
                {
                    using (Bitmap _img = XFGraphics.GetBitmap(_file, new Rectangle(0, 0, temp.Width, temp.Height)))
                    {
                        bGraphics.Clear(this.BackColor);
                        // When the bitmap cannot be loaded yet, a repaint is requested so it is
                        // tried again later.
                        if (_img != null)
                        {
                            if (rot == false)
                                bGraphics.DrawImage(_img, temp.X, temp.Y);
                            else
                            {
                                using (Bitmap _img2 = XFGraphics.GetBitmap(_file, new Rectangle(0, 0, temp.Height, temp.Width)))
                                {
                                    // Rotates the landscape bitmap into a second bitmap whose
                                    // width and height are swapped.
                                    XFGraphics.RotateImage(90, _img, _img2);
                                    bGraphics.DrawImage(_img2, temp.X, temp.Y);
                                }
                            }
                        }
                        else
                        {
                            _reload = true;
                            Damage();
                        }
                    }
                }

                g.DrawImage(_buffer, 0, 0);
                return true;
            }
            catch (OutOfMemoryException)
            {
                // A half-drawn picture is not shown later either.
                _reload = true;
                return false;
            }
        }

        #endregion 

        #region Overloads

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (_state == States.Click)
            {
            }
            else if (_state == States.Idle)
            {

            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {

            // Both a click and a short scroll count as a tap; a tap outside the visible controls
            // toggles them on or off.
            if (_state == States.Click || _state == States.Scroll)
            {
                if (_displayControls && _recControls.Contains(e.X, e.Y))
                {
                    ControlClick(e.X);
                }
                else _displayControls = !_displayControls;
            }
            
            base.OnMouseUp(e);
        }

        private void ControlClick(int x)
        {
            // Each of the four equal slots maps to one button; an x past the last full slot gives
            // 4 and does nothing.
            int quadrant = _recControls.Width >> 2;
            switch (x / quadrant)
            {
                case (0):
                    PreviousImage();
                    break;
                case (1):
                    Exit();
                    break;
                case (2):
                    Comments();
                    break;
                case (3):
                    NextImage();
                    break;
            }
        }

        private void NextImage()
        {
            if (NextImageClick != null)
                NextImageClick(this, new EventArgs());
        }

        private void Comments()
        {
            if (CommentsClick != null)
                CommentsClick(this, new EventArgs());
        }

        private void Exit()
        {
            if (ExitClick != null)
                ExitClick(this, new EventArgs());
        }

        private void PreviousImage()
        {
            if (PreviousImageClick != null)
                PreviousImageClick(this, new EventArgs());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_state == States.Scroll)
            {

            }
            else if (_state == States.Swipe)
            {

            }
        }

        private void ShowControls(object sender, EventArgs e)
        {
            _clickTimer.Enabled = false;
        }

        /// <summary>
        /// Clears the event handlers so listeners are not kept alive, and frees the cached
        /// full-screen bitmap.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            _clickTimer.Dispose();
            _clickTimer = null;
            PreviousImageClick = null;
            ExitClick = null;
            CommentsClick = null;
            NextImageClick = null;
            if (_buffer != null)
                _buffer.Dispose();
            _buffer = null;
        }

        #endregion 

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #endregion
    }
}
