/*
 * Implements a scrollable, slidable Windows CE panel that draws everything through an off-screen
 * bitmap and treats touch input as a state machine held in _state. A mouse down picks a mode:
 * notification strip, alphabet bar, effect, modal or a plain click. Mouse moves can turn a click
 * into a swipe or a drag scroll, and releasing a drag starts kinetic scrolling, which OnPaint
 * advances one step per frame. Panels link to left and right neighbours; a slide paints both into
 * a double-width buffer, steps an offset in a message-pumping loop, then hands the main role to
 * the neighbour through FinishSlide. Damage only sets flags, which a 100 ms timer turns into
 * Invalidate and, on request, Reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;
using XFControls.XFPanels.XFPanelModals;
using System.Windows.Forms.VisualStyles;
using System.IO;
using System.Reflection;
using Microsoft.WindowsCE.Forms;

namespace XFControls.XFPanels
{
    /// <summary>
    /// Base panel: subclasses draw their content by overriding PanelPaint and react to horizontal
    /// swipes by overriding DoSwipe, while this class owns buffering, scroll limits, sliding,
    /// modals and the notification strip.
    /// </summary>
    public class XFPanelBase : Panel
    {
        /// <summary>
        /// LeftPanel and RightPanel link panels in both directions; SetLeftPanel and SetRightPanel
        /// keep the back links, and a slide moves to one of these neighbours.
        /// </summary>
        public XFPanelBase LeftPanel { get; protected set; }
        public XFPanelBase RightPanel { get; protected set; }
        public bool ScrollbarVisible {  get; private set; }
        public Color ScrollbarColor { get; set; }
        public bool AlphaBarVisible { get; private set; }
        /// <summary>
        /// Scroll offset of the content. ScrollY and ScrollX keep each axis between the negative
        /// scroll range and 0 unless ScrollPast is set; a positive value means content pulled past
        /// the top or left.
        /// </summary>
        public Point VirtualLocation { get; protected set; }
        /// <summary>
        /// Setting this also forces Location.Y to 0, so panels sit at the top of their parent and
        /// differ only in X.
        /// </summary>
        public int LocationX { get { return Location.X; } protected set { Location = new Point(value, 0); } }
        /// <summary>
        /// Reports 0 when no alphabet bar exists, so callers can subtract it from widths without a
        /// null check.
        /// </summary>
        public int AlphaBarWidth {  get { if (_alphabar == null) return 0; return _alphabar.Width; } }
        public States State { get { return _state; } }
        public PanelAttributes Attributes {  get; set; }
        public bool SavePanelAfterSlide { get; set; }
        public string PanelName {  get; set; }

        public bool ScrollbarActive
        {
            get { return _scrollbarActive; }
        }

        /// <summary>
        /// Cap, in pixels per second, applied to each axis of scrVelocity by SetupScrVelocity.
        /// </summary>
        private const int _maxVelocity = 5000;
        protected XFPanelAlphabetBar _alphabar;
        /// <summary>
        /// Drives both mouse handlers and OnPaint; for example OnPaint advances kinetic scrolling
        /// only while this is KineticScroll.
        /// </summary>
        protected States _state;
        /// <summary>
        /// At most one effect is held; OnPaint draws it last, over everything else, and it receives
        /// input while _state is Effect.
        /// </summary>
        protected IXFItem _effect;
        /// <summary>
        /// Set by setupModal while a modal is expanding or collapsing; setupAnimation keeps
        /// invalidating until a paint clears it.
        /// </summary>
        protected bool _hasAnimation;
        /// <summary>
        /// Guards setupAnimation so that the paints it triggers do not start a second, nested
        /// invalidate loop.
        /// </summary>
        protected bool _isAnimating;
        private IXFModal _modal;
        /// <summary>
        /// Back buffer of Width by visibleHeight; OnPaint draws into it and blits it. A null value
        /// makes the next paint allocate a new one.
        /// </summary>
        protected Bitmap _offBitmap;
        /// <summary>
        /// When positive, replaces Parent.Height as the viewport height used for the bottom scroll
        /// limit; customInit sets -1 so the parent height is used.
        /// </summary>
        protected int _offsetHeight;
        /// <summary>
        /// When positive, sets the scrollbar's x offset; otherwise displayScroll places the
        /// scrollbar at Width.
        /// </summary>
        protected int _scrollBarX;
        protected XFPanelScrollbar _scrollbar;
        protected bool _scrollbarActive;
        /// <summary>
        /// Twice the panel width wide; while it exists OnPaint shows a Width-wide slice of it at
        /// slideX instead of the normal content.
        /// </summary>
        protected Bitmap _slideBuffer;
        /// <summary>
        /// Ensures the handler for UpdateNotification.Updated is attached once per panel, not on
        /// every paint.
        /// </summary>
        private bool _updateSetup;
        /// <summary>
        /// Set by Damage and consumed by the invalidate timer tick.
        /// </summary>
        private bool _invalidate;
        /// <summary>
        /// Set by Damage(true); the timer tick then calls Reset, dropping the back buffer and
        /// effect.
        /// </summary>
        private bool _invalidateReset;
        private Timer _invalidateTimer;
        /// <summary>
        /// Press position: base for the movement thresholds and the first point passed to DoSwipe.
        /// </summary>
        private Point _mouseDown;
        /// <summary>
        /// Screen position of the finger minus VirtualLocation when scrolling began; subtracting it
        /// from later screen positions gives the new scroll position.
        /// </summary>
        private Point offset;
        /// <summary>
        /// VirtualLocation at the last velocity sample, so each sample measures movement since
        /// then.
        /// </summary>
        private Point scrLast;
        /// <summary>
        /// Fling velocity in pixels per second per axis, built from the drag samples and zeroed on
        /// an axis when that axis hits a limit.
        /// </summary>
        private Point scrVelocity;
        /// <summary>
        /// Left edge, within _slideBuffer, of the slice OnPaint shows during a slide.
        /// </summary>
        private int slideX;
        /// <summary>
        /// Kinetic step counter: grows by 0.3 per step and multiplies the friction in GetDistance,
        /// so each step moves less than the one before.
        /// </summary>
        private double time;
        /// <summary>
        /// Largest clip height seen so far; it sets the back buffer height and anchors modals to
        /// the bottom.
        /// </summary>
        protected int visibleHeight;
        /// <summary>
        /// Measures time between drag samples for velocity; restarted on press, after each sample
        /// and on each kinetic step.
        /// </summary>
        private Stopwatch _lastMove;
        /// <summary>
        /// A stack so SetupScrVelocity reads the newest drag samples first.
        /// </summary>
        private Stack<Point> _velocities;
        /// <summary>
        /// Destination of the header shadow; a width of 0 means SetupShadowData has not run yet.
        /// </summary>
        private Rectangle _shadowRec;
        /// <summary>
        /// Static, so the shadow image is loaded once and shared by every panel.
        /// </summary>
        private static IImage _shadowData;

        /// <summary>
        /// Per-panel image cache; CleanUp swaps it for an empty one when a slide finishes or the
        /// panel is deflated.
        /// </summary>
        public XFImageCache ImageCache;
        /// <summary>
        /// When set, FinishSlide keeps the left neighbour instead of disposing it and puts an
        /// XFButtonBack in the container header.
        /// </summary>
        public bool HasBack;

        /// <summary>
        /// Raised on every drag move with the proposed position, before ScrollY and ScrollX apply
        /// limits.
        /// </summary>
        public event EventHandler<MouseEventArgs> OnScroll;

        /// <summary>
        /// Raised at the end of FinishSlide on the panel that has just become the main panel.
        /// </summary>
        public event EventHandler OnFinishSlide;
        /// <summary>
        /// Height of the notification strip and width of its close zone at the right; halved on
        /// QVGA screens.
        /// </summary>
        protected int notHeight = 50;
        /// <summary>
        /// Distance in pixels a press must move before it counts as a scroll or swipe; halved on
        /// QVGA screens.
        /// </summary>
        private int tolerance = 18;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent runs first, then customInit sets defaults, starts the invalidate
        /// timer and creates the velocity stopwatch and stack.
        /// </summary>
        public XFPanelBase()
        {
            InitializeComponent();
            customInit();
        }

        /// <summary>
        /// Clears the effect bitmap and offline bitmap
        /// </summary>
        public virtual void Reset()
        {
            // Both buffers are released under a lock on the panel; OnPaint rebuilds _offBitmap on
            // the next paint because it allocates whenever the field is null.
            lock (this)
            {
                if (_offBitmap != null)
                    _offBitmap.Dispose();

                _offBitmap = null;

                if (_effect != null)
                    _effect.Dispose();
                _effect = null;

                if (_alphabar == null)
                    return;
                // Moves the bar's child control to x = Width, just outside the client area, and
                // behind other children; the bar itself is still drawn into the back buffer by
                // PaintAlphaBar.
                _alphabar.Location = new Point(Width, 0);
                _alphabar.SendToBack();
            }
        }

        /// <summary>
        /// Sets the panel to the left of this panel
        /// </summary>
        /// <param name="panel">Panel to set as left</param>
        public void SetLeftPanel(XFPanelBase panel)
        {
            // Sets both links, then adds the left panel to this panel's parent; Parent and panel
            // must not be null here.
            LeftPanel = panel;

            LeftPanel.RightPanel = this;

            Parent.Controls.Add(LeftPanel);
        }

        /// <summary>
        /// Sets the right panel of this panel
        /// </summary>
        /// <param name="panel">Panel to set right</param>
        public void SetRightPanel(XFPanelBase panel)
        {
            SetRightPanel(panel, false);
        }

        /// <summary>
        /// Sets the right panel of this panel
        /// </summary>
        /// <param name="panel">Panel to set right</param>
        /// <param name="forceReplace">force the right panel to be this panel</param>
        public void SetRightPanel(XFPanelBase panel, bool forceReplace)
        {
            // The previous right panel is removed from the parent before the link is replaced, so
            // only the new neighbour stays a child.
            if (RightPanel != null && Parent != null && Parent.Controls.Contains(RightPanel))
                Parent.Controls.Remove(RightPanel);

            RightPanel = panel;
            if (panel == null)
                return;
            // When the new panel already has a left chain and no forced replace, this panel is
            // attached at the far end of that chain. Example: B has left A; C.SetRightPanel(B)
            // walks from A and sets A.LeftPanel = C, so B keeps A while C's RightPanel points at
            // B.
            if (forceReplace || RightPanel.LeftPanel == null)
                RightPanel.LeftPanel = this;
            else
            {
                XFPanelBase temp = RightPanel.LeftPanel;

                while (temp.LeftPanel != null)
                    temp = temp.LeftPanel;

                temp.LeftPanel = this;
            }

            if (Parent != null)
                Parent.Controls.Add(RightPanel);
        }

        /// <summary>
        /// Finishes the slide on the panel and handles the left/right panels.
        /// </summary>
        protected void FinishSlide()
        {
            // Runs on the panel that has just slid in. Its image cache is emptied, then each
            // neighbour is either disposed and unlinked or, when kept, deflated to free its buffer
            // and stop its timer.
            CleanUp();
            // The left neighbour survives when HasBack is set or it asked to be saved; otherwise
            // it leaves the parent and is disposed.
            if (LeftPanel != null && !HasBack && !LeftPanel.SavePanelAfterSlide)
            {
                Parent.Controls.Remove(LeftPanel);
                LeftPanel.Dispose();
                LeftPanel = null;
            }
            else if (LeftPanel != null)
            {
                LeftPanel.Deflate();
            }

            if (RightPanel != null && !RightPanel.SavePanelAfterSlide)
            {
                // If this panel is no longer a child, it is added to the right neighbour's parent
                // before that neighbour is removed.
                if (Parent == null)
                    RightPanel.Parent.Controls.Add(this);

                if (!RightPanel.IsDisposed)
                {
                    if (Parent != null)
                        Parent.Controls.Remove(RightPanel);
                    RightPanel.Dispose();
                }
                
                RightPanel = null;
            }
            else if (RightPanel != null)
            {
                RightPanel.Deflate();
            }

            // The header's left button follows HasBack: a back button when set, none otherwise.
            if (HasBack && Parent != null && Parent is XFPanelContainer)
                ((XFPanelContainer) Parent).SetHeaderLeftButton(new XFButtonBack());
            if (!HasBack && Parent != null && Parent is XFPanelContainer)
                ((XFPanelContainer) Parent).SetHeaderLeftButton(null);

            // Restarts the timer, which Deflate stops while the panel is only a neighbour, so
            // Damage requests work again.
            _invalidateTimer.Enabled = true;
            _state = States.Idle;
            // This cast requires the parent to be an XFPanelContainer.
            if (Parent != null)
                ((XFPanelContainer) Parent).SetMainPanel(this);
            Invalidate();

            if (OnFinishSlide != null)
                OnFinishSlide(this, new EventArgs());
        }

        /// <summary>
        /// Tells the panel to enable sliding
        /// </summary>
        public void EnableSlide()
        {
            // Without a right panel, slide right instead of slide left.
            //By default, if it's Slide Left and there's no Right Panel, then the Panel become invisible and quick sliding are prohibited.
            if (RightPanel != null)
                _state = States.SlideLeft;
            else if (LeftPanel != null)
                _state = States.SlideRight;
            // panelSlide runs the whole animation before returning, pumping messages between
            // frames; the Invalidate after it repaints the final state.
            panelSlide();
            Invalidate();
        }

        /// <summary>
        /// Adds an attribute to the panel
        /// </summary>
        /// <param name="effect">attribute to add</param>
        public void AddEffect(IXFItem effect)
        {
            // Parent is set before OnAdd so the effect can use it there; the effect then takes all
            // input while _state is Effect.
            effect.Parent = this;
            _effect = effect;
            effect.OnAdd();
        }

        /// <summary>
        /// Clears the effect on the panel if the right effect
        /// </summary>
        /// <param name="effect">the effect</param>
        public void ClearEffect(IXFItem effect)
        {
            // Only the effect currently held is disposed; another instance leaves the panel
            // unchanged.
            if (_effect != effect)
                return;
            
            _effect.Dispose();
            _effect = null;
        }

        /// <summary>
        /// Clears the effect on the panel
        /// </summary>
        public void ClearEffects()
        {
            if (_effect == null)
                return;
            _effect.Dispose();
            _effect = null;
        }

        /// <summary>
        /// Sets the panel to be invalidated at the next chance
        /// </summary>
        public void Damage()
        {
            // No repaint happens here; the invalidate timer sees the flag within about 100 ms, so
            // several calls in that window give one repaint.
            _invalidate = true;
        }

        /// <summary>
        /// Sets the panel to be invalidated at the next chance
        /// </summary>
        /// <param name="reset">tell the panel to reset the offline buffer as well</param>
        public void Damage(bool reset)
        {
            Damage();
            // The reset runs on the same timer tick, after the invalidate.
            _invalidateReset = reset;
        }

        /// <summary>
        /// Shows the scrollbar on the right
        /// </summary>
        /// <param name="show">whether or not the scrollbar is visible</param>
        public virtual void ShowScrollbar(bool show)
        {
            // Clearing ScrollbarVisible makes displayScroll rebuild or remove the scrollbar on the
            // next paint: with show true the first condition holds because ScrollbarVisible is
            // false.
            _scrollbarActive = show;
            ScrollbarVisible = false;
        }

        /// <summary>
        /// Shows the alphabar on the right
        /// </summary>
        /// <param name="show">whether or not the alphabar is visible</param>
        public virtual void ShowAlphaBar(bool show)
        {
            // AlphaBarVisible is set before the bar exists; AlphaPanel reads it together with
            // _alphabar.
            AlphaBarVisible = show;
            // The bar shown before is taken off the panel and freed.
            if (_alphabar != null)
                _alphabar.Dispose();
            if (show)
            {
                // The bar is as tall as the parent, or the screen work area without a parent, and
                // sits 5 px further left when the 5 px scrollbar is shown.
                _alphabar = new XFPanelAlphabetBar
                                 {
                                     Height =
                                         Parent != null
                                             ? Parent.Height
                                             : Screen.PrimaryScreen.WorkingArea.Height,
                                     XOffset = Width - (ScrollbarVisible ? 5 : 0)
                                 };
                _alphabar.Location = new Point(_alphabar.XOffset, 0);
                // Making it a child control lets it show as part of this panel.
                _alphabar.Parent = this;
            }
            else
                _alphabar = null;
        }

        /// <summary>
        /// Abstract function to paint the panel
        /// </summary>
        /// <param name="g">Panel to paint</param>
        public virtual void PanelPaint(Graphics g)
        {
        }

        /// <summary>
        /// Shows a modal onto the panel
        /// </summary>
        /// <param name="type">Type of modal</param>
        /// <param name="text">Modal text</param>
        /// <returns>Interface to the modal</returns>
        public IXFModal ShowModal(XFModal type, string text)
        {
            // The modal already held is disposed before a new one is made.
            if (_modal != null)
                _modal.Dispose();
            // A type with no modal of its own leaves none, not the disposed one.
            _modal = null;

            // Bottom creates an XFModalBottom holding the text; it is returned without a parent
            // and _state is unchanged until it is passed to ShowModal(IXFModal).
            switch (type)
            {
                case XFModal.Bottom:
                    var bottom = new XFModalBottom {Text = text};
                    _modal = bottom;
                    break;
                case XFModal.Full:
                    break;
            }

            return _modal;
        }

        /// <summary>
        /// Sets the modal for this panel
        /// </summary>
        /// <param name="modal">Modal to set</param>
        public void ShowModal(IXFModal modal)
        {
            // The modal that ShowModal(type, text) just made is set again, not disposed.
            if (_modal != null && _modal != modal)
                _modal.Dispose();
            // Entering the Modal state routes later mouse input to the modal until a press outside
            // it returns the panel to Idle.
            _modal = modal;
            modal.Parent = this;
            _state = States.Modal;
        }

        /// <summary>
        /// Hook called from OnMouseUp with the press and release points of a swipe; if an override
        /// leaves _state other than Idle, OnMouseUp runs again for the new state, such as
        /// SlideLeft.
        /// </summary>
        public virtual void DoSwipe(Point mouseDown, Point mouseUp)
        {
        }

        /// <summary>
        /// Used to receive mouse events manually (from XFGallery)
        /// </summary>
        /// <param name="p">Mouse location</param>
        /// <param name="e">Mouse event to send</param>
        public virtual void ReceiveMouse(Point p, XFPanelMouseEvents e)
        {
            // Builds a one-click left-button event at the given panel coordinates and sends it
            // through the same handlers as real input.
            var args = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            switch (e)
            {
                case XFPanelMouseEvents.Down:
                    OnMouseDown(args);
                    break;
                case XFPanelMouseEvents.Move:
                    OnMouseMove(args);
                    break;
                case XFPanelMouseEvents.Up:
                    OnMouseUp(args);
                    break;
            }
        }
        #region Paint

        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs first so the scrollbar matches the panel's current height; when it rebuilds the
            // scrollbar it calls Reset, and the back buffer is then reallocated below.
            displayScroll();

            // Drops a back buffer whose width or height no longer fits before anything is drawn
            // into it.
            onPaintInit(e);

            if (_slideBuffer != null)
            {
                // Copies a Width-wide slice at slideX from the double-width buffer, draws the
                // shadow on the copy and shows it; the normal content and overlays are not drawn
                // during a slide.
                Rectangle pos = new Rectangle(slideX, 0, _slideBuffer.Width >> 1, _slideBuffer.Height);
                // draw slide bitmap
                using (Bitmap bitmap = XFControlUtils.CopyRegion(_slideBuffer, pos))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        drawShadows(g);
                    }
                    e.Graphics.DrawImage(bitmap, 0, 0);
                }
            }
            else
            {
                // Allocated lazily at Width by visibleHeight. If memory runs out the frame is
                // skipped, and the next paint tries again because the field stays null.
                if (_offBitmap == null)
                {
                    try
                    {
                        _offBitmap = XFBitmapFactory.GetBitmap(Width, visibleHeight);

                    }
                    catch (OutOfMemoryException)
                    {
                        return;
                    }
                }
                using (Graphics g = Graphics.FromImage(_offBitmap))
                {
                    // Drawing order is content, alphabet bar, scrollbar, notification strip,
                    // modal, shadow, then the effect on top.
                    PanelPaint(g);

                    // Header panels get only their content and effect, without bars,
                    // notifications, modal or shadow.
                    if (!(this is XFPanelHeader))
                    {
                        if (_alphabar != null)
                            _alphabar.PaintAlphaBar(g);
                        if (_scrollbar != null)
                        {
                            _scrollbar.UpdatePanel(this);
                            _scrollbar.PaintScroll(g);
                        }

                        drawNotifications(g);

                        if (_modal != null)
                            setupModal(g);
                        drawShadows(g);
                    }

                    drawEffects(g);
                }
                // The finished frame is copied to the screen in one blit.
                e.Graphics.BitBltImage(_offBitmap, 0);

                // Each paint takes one kinetic step, and the step invalidates again, so repaints
                // continue until scrollKinetic returns the panel to Idle.
                if (_state == States.KineticScroll)
                    scrollKinetic();
            }
        }

        /// <summary>
        /// For some reason this code sometimes is needed to fix a broken clip rectangle
        /// </summary>
        /// <param name="e"></param>
        protected void onPaintInit(PaintEventArgs e)
        {
            // A panel given a new width, such as one that slid in, needs a buffer of that width.
            if (_offBitmap != null && _offBitmap.Width != Width)
            {
                _offBitmap.Dispose();
                _offBitmap = null;
            }
            // visibleHeight only grows. A taller clip drops the back buffer so it is rebuilt at
            // the new height on the next paint. The device clips a child's paint to its parent;
            // the desktop does not, so the parent's height bounds the clip here.
            int clipHeight = Parent != null ? Math.Min(e.ClipRectangle.Height, Parent.Height) : e.ClipRectangle.Height;
            // Example: visibleHeight starts at 0; a first full paint with clip height 320 sets it
            // to 320, while a later partial repaint with clip height 40 returns here and keeps the
            // buffer.
            if (visibleHeight >= clipHeight)
                return;
            visibleHeight = clipHeight;
            if (_offBitmap != null)
                _offBitmap.Dispose();
            _offBitmap = null;
        }

        /// <summary>
        /// Draws the shadow in the header
        /// </summary>
        /// <param name="g"></param>
        private void drawShadows(Graphics g)
        {
            try
            {
                // customInit sets the Shadow attribute, so panels draw the shadow unless a
                // subclass clears it.
                if ((Attributes & PanelAttributes.Shadow) != PanelAttributes.Shadow)
                    return;

                // The first draw measures the shadow rectangle and loads the shared image.
                if (_shadowRec.Width == 0)
                {
                    SetupShadowData();
                }

                if (_shadowData == null)
                    return;

                IntPtr hdc = IntPtr.Zero;
                try
                {
                    // The fields carry left, top, right and bottom edges, as in the native RECT
                    // that IImage.Draw takes; a zero source rectangle draws the whole image.
                    Rectangle rect = new Rectangle(_shadowRec.X, _shadowRec.Y,
                                                     _shadowRec.X + _shadowRec.Width,
                                                     _shadowRec.Y + _shadowRec.Height);
                    // The device context is taken under a lock on the Graphics object and released
                    // in the finally block; COM, disposal and argument errors only skip the shadow
                    // for that frame.
                    lock (g)
                    {
                        hdc = g.GetHdc();
                        _shadowData.Draw(hdc, ref rect, IntPtr.Zero);
                    }
                }
                catch (COMException)
                {
                }
                catch (ObjectDisposedException)
                {}
                catch (System.ArgumentException)
                {
                }
                finally
                {
                    try
                    {
                        if (hdc != IntPtr.Zero)
                            g.ReleaseHdc(hdc);
                    }
                    catch (Exception)
                    {
   
                    }
                }
            }
            catch
            {
                
            }
            

        }

        private void SetupShadowData()
        {
            // A temporary item parented to this panel is used only to look up the size of the
            // header_shadow image.
            XFItemSimpleText item = new XFItemSimpleText {Parent = this};

            Rectangle recImage = item.GetImageRec("header_shadow");
            // Scales the image to the panel width while keeping its aspect ratio. Example: a 480
            // by 20 image on a 240 px panel gives ratio 2 and a shadow height of 10.
            double ratio = (double) recImage.Width/Width;
            int height = (int) (recImage.Height/ratio);

            _shadowRec = new Rectangle(0, 0, Width, height);
            // The image is loaded once for all panels: from the file the image cache maps to the
            // name, otherwise from the embedded PNG in the subclass's assembly, then in this
            // assembly.
            if (_shadowData == null)
            {
                const string name = "header_shadow";
                byte[] buffer = null;
                #region Fix
                var imageCache = XFGraphics.ImageCache;
                if (imageCache.ContainsKey(name))
                {
                    string path = imageCache[name];
                    if (File.Exists(path))
                    {
                        using (var fs = File.OpenRead(imageCache[name]))
                        {
                            buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                        }
                    }
                }
                if (buffer == null)
                {
                    var assembly = GetType().Assembly;
                    var projectName = assembly.GetName().Name;
                    var stream = XFGraphics.ResourceStream(assembly, string.Format("{0}.Resources.{1}.png", projectName, name));
                    if (stream == null)
                    {
                        assembly = Assembly.GetExecutingAssembly();
                        projectName = assembly.GetName().Name;
                        stream = XFGraphics.ResourceStream(assembly, string.Format("{0}.Resources.{1}.png", projectName, name));
                        if (stream == null)
                        {
                            // Without a source _shadowData stays null, but _shadowRec already has
                            // a width, so later draws skip the shadow without searching again.
                            return;
                        }
                    }
                    buffer = stream.GetBuffer();
                }
                #endregion
                _shadowData = XFGraphics.GetIImage(buffer);
            }
        }
        private void drawEffects(Graphics g)
        {
            // Drawn at the panel origin after everything else, so the effect covers content and
            // overlays.
            if (_effect != null)
            {
                _effect.ItemPaint(g, 0, 0);
            }
        }

        private void drawNotifications(Graphics g)
        {
            // Only panels inside an XFPanelContainer that provides an update source show the
            // strip.
            if (Parent == null || !(Parent is XFPanelContainer) ||
                ((XFPanelContainer) Parent).UpdateNotification == null)
                return;

            // Attaches the handler once; it marks the panel for repaint on the next timer tick,
            // and a disposed panel ignores it.
            if (!_updateSetup)
            {
                _updateSetup = true;
                ((XFPanelContainer) Parent).UpdateNotification.Updated +=
                    (o, e) =>
                        {
                            if (!IsDisposed)
                                Damage();
                        };
            }

            IUpdateable update = ((XFPanelContainer) Parent).UpdateNotification;
            if (!update.Show)
                return;

            // A red strip notHeight tall across the full width, covering the top of the content.
            Rectangle rectBack = new Rectangle(0, 0, Width, notHeight);

            using (SolidBrush redBack = new SolidBrush(Color.Red))
            {
                g.FillRectangle(redBack, rectBack);
            }

            int number = update.GetNumber();
            // The noun follows the count: 1 gives "1 New Notification", 3 gives "3 New
            // Notifications".
            string notification = string.Format("{0}{1}", number,
                                                number == 1
                                                    ? " New Notification"
                                                    : " New Notifications");
            using (SolidBrush blackBack = new SolidBrush(Color.Black))
            using (Font bold = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold))
            {
                Size size = bold.MeasureString(notification, new Rectangle(0, 0, Width, 0));

                // Centres the text vertically: with notHeight 50 and a text height of 14 the text
                // starts at y = 18.
                float verCenter = (notHeight - size.Height) >> 1;
                g.DrawString(notification, bold, blackBack, 5, verCenter);

                Rectangle close = XFGraphics.GetImageRec("close");
                // The close image is right-aligned and vertically centred; OnMouseUp treats a
                // release with x > Width - notHeight as a press on it.
                close = new Rectangle(Width - close.Width, (notHeight - close.Height) >> 1, close.Width, close.Height);
                g.DrawUIAlphaChannel(this, "close", close);
            }
        }

        private void setupModal(Graphics g)
        {
            // Each paint moves CurHeight by a third of the remaining distance. Expanding to 90
            // gives 30, 50, 63, 72, 78, 82, 84, 86, 87, then snaps to 90 once within 3.
            switch (_modal.State)
            {
                case XFModalState.Expanding:
                    _modal.CurHeight += (_modal.GetHeight() - _modal.CurHeight) / 3;
                    _hasAnimation = true;
                    if (Math.Abs(_modal.CurHeight - _modal.GetHeight()) <= 3)
                    {
                        _modal.CurHeight = _modal.GetHeight();
                        _modal.State = XFModalState.Open;
                        _hasAnimation = false;
                    }
                    // Keeps repainting until a paint clears _hasAnimation; paints made from inside
                    // the loop call this again and return at once because of _isAnimating.
                    setupAnimation();
                    break;
                // Collapsing from 90 gives 60, 40, 27, 18, 12, 8, 6, 4, 3; at 3 or less the modal
                // is closed, disposed and dropped, and nothing is drawn.
                case XFModalState.Collapsing:
                    _modal.CurHeight -= _modal.CurHeight/3;
                    _hasAnimation = true;
                    if (Math.Abs(_modal.CurHeight) <= 3)
                    {
                        _modal.CurHeight = 0;
                        _modal.State = XFModalState.Closed;
                        _modal.Dispose();
                        _modal = null;
                        _hasAnimation = false;
                        return;
                    }
                    setupAnimation();
                    break;
                case XFModalState.Closed:
                case XFModalState.Open:
                    _hasAnimation = false;
                    break;
            }

            if (_modal == null)
                return;
            // The modal is rendered once at full height into its own buffer; later frames only
            // blit it.
            if (_modal.Buffer == null)
            {
                _modal.Buffer = XFBitmapFactory.GetBitmap(Width, _modal.GetHeight());
                using (Graphics gG = Graphics.FromImage(_modal.Buffer))
                {
                    gG.Clear(BackColor);
                    _modal.ItemPaint(gG, 0, 0);
                }
            }
            // Drawn with its top at visibleHeight - CurHeight, so it rises from the bottom edge as
            // CurHeight grows.
            g.DrawImage(_modal.Buffer, 0, visibleHeight - _modal.CurHeight);
        }

        /// <summary>
        /// Updates the screen while calculating animation
        /// </summary>
        private void setupAnimation()
        {
            if (_isAnimating)
                return;
            _isAnimating = true;
            while (_hasAnimation)
            {
                Invalidate();
                Application.DoEvents();
            }
            _isAnimating = false;
        }

        /// <summary>
        /// The background erase is skipped; each paint covers the panel from the back buffer or the
        /// slide buffer.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
#endregion

        #region Mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Restarting the stopwatch makes the first velocity sample measure time from the
            // press.
            _lastMove.Reset();
            _lastMove.Start();
            switch (_state)
            {
                case States.Modal:
                    // A press inside the open modal goes to it in modal coordinates: y minus the
                    // modal's top, visibleHeight - GetHeight().
                    if (isInModal(new Point(e.X, e.Y)))
                    {
                        _mouseDown = new Point(e.X, e.Y);
                        _modal.SendClick(e.X, e.Y - (visibleHeight - _modal.GetHeight()));
                    }
                    else
                    {
                        // A press outside collapses an open modal, leaves the Modal state and
                        // handles the same press again as an Idle press.
                        if (_modal != null && _modal.State == XFModalState.Open)
                            _modal.State = XFModalState.Collapsing;
                        _state = States.Idle;
                        OnMouseDown(e);
                    }
                    break;
                case States.Idle:
                case States.KineticScroll:
                    // The checks run in order: notification strip, alphabet bar, effect, then a
                    // plain press; a press during kinetic scrolling replaces that state and stops
                    // the fling.
                    if (Parent is XFPanelContainer &&
                        ((XFPanelContainer) Parent).UpdateNotification != null &&
                        ((XFPanelContainer) Parent).UpdateNotification.Show &&
                        e.Y <= notHeight)//handle notification
                    {
                        _state = States.UpdateClick;
                    }
                    else if (AlphaPanel(e.X))
                    {
                        _alphabar.PanelMouseDown(e);
                        _state = States.AlphaPanel;
                    }
                    else if (_effect != null)
                    {
                        _state = States.Effect;
                        _effect.OnMouseDown(e.X, e.Y);
                    }
                    else
                    {
                        // A plain press only records its point and clears velocity; whether it
                        // becomes a scroll or a swipe is decided in OnMouseMove.
                        _state = States.Click;
                        _mouseDown = new Point(e.X, e.Y);
                        scrVelocity = Point.Empty;
                        scrLast = VirtualLocation;

                        Invalidate();
                    }
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            switch (_state)
            {
                case States.Click:
                    // Vertical movement is tested first, so a diagonal drag past the tolerance on
                    // both axes becomes a scroll, not a swipe.
                    if (mouseMoveThreshold(e.Y, false))
                    {
                        _state = States.Scroll;
                        // Example: VirtualLocation.Y is -100 and the finger is at screen y 200, so
                        // offset.Y is 300; moving to 150 later gives yy = -150.
                        int y = PointToScreen(new Point(0, e.Y)).Y - VirtualLocation.Y;
                        // #IMPORTANT
                        int x = PointToScreen(new Point(e.X, 0)).X - VirtualLocation.X;
                        offset = new Point(x, y);
                        break;
                    }
                    else if (mouseMoveThreshold(e.X, true))
                    {
                        // swipe
                        _state = States.Swipe;
                    }
                    break;
                case States.Swipe:
                    // In the Swipe state mouseMoveThreshold compares with an eighth of the screen
                    // height, so a swipe turns into a scroll only after larger vertical movement,
                    // 40 px on a 320 px work area.
                    if (mouseMoveThreshold(e.Y, false))
                    {
                        _state = States.Scroll;
                        int y = PointToScreen(new Point(0, e.Y)).Y - VirtualLocation.Y;
                        // #IMPORTANT
                        int x = PointToScreen(new Point(e.X, 0)).X - VirtualLocation.X;
                        offset = new Point(x, y);
                    }
                    break;
                case States.AlphaPanel:
                    if (AlphaPanel(e.X))
                        _alphabar.PanelMouseMove(e);
                    break;
                case States.Scroll:
                    // Dragging collapses an open modal.
                    if (_modal != null && _modal.State == XFModalState.Open)
                        _modal.State = XFModalState.Collapsing;
                    int yy = PointToScreen(new Point(0, e.Y)).Y - offset.Y;
                    // #IMPORTANT
                    int xx = PointToScreen(new Point(e.X, 0)).X - offset.X;

                    if (OnScroll != null)
                        OnScroll(this, new MouseEventArgs(MouseButtons.None, 1, xx, yy, 0));

                    ScrollY(yy);
                    ScrollX(xx);

                    // A sample is taken only when the position changed, so moves that hit a limit
                    // add nothing to the fling.
                    if (VirtualLocation != scrLast)
                    {
                        _lastMove.Stop();
                        // This sample is the distance moved since the last sample divided by the
                        // elapsed seconds. For example, 30 px in 0.02 s gives 1500 px/s. Two moves
                        // within the stopwatch's resolution count as a millisecond apart.
                        double seconds = Math.Max(_lastMove.Elapsed.TotalSeconds, 0.001);
                        Point last = new Point((int) ((VirtualLocation.X - scrLast.X)/seconds),
                                               (int)
                                               ((VirtualLocation.Y - scrLast.Y)/
                                                seconds));
                        _lastMove.Reset();
                        _lastMove.Start();
                        scrLast = VirtualLocation;
                        _velocities.Push(last);
                    }
                    break;
                case States.Modal:
                    if (_modal is IXFModalReceiveMouse)
                        ((IXFModalReceiveMouse) _modal).SendMouseMove(e.X, e.Y);
                    // Movement beyond the tolerance from the press, measured as straight-line
                    // distance, cancels the click pending in an open modal.
                    if (mouseMoveThreshold(e.X, e.Y))
                    {
                        if (_modal != null && _modal.State == XFModalState.Open)
                            _modal.ClearClick();
                    }
                    break;
                case States.Effect:
                    if (_effect == null)
                    {
                        _state = States.Idle;
                        return;
                    }
                    _effect.OnMouseMove(e.X, e.Y);
                    break;
            }
            // Every move repaints, whatever the state.
            Invalidate();
        }

        private void ScrollY(int newY)
        {
            // Without ScrollPast: a panel shorter than its parent stays at 0, a position past the
            // bottom is settled by setMainToBottom and a positive one is set to 0. With ScrollPast
            // every case reaches the last branch.
            if (smallPanel() && (Attributes & PanelAttributes.ScrollPast) != PanelAttributes.ScrollPast)
                VirtualLocation = new Point(VirtualLocation.X, 0);
            else if (scrollTooFar(newY, false) && (Attributes & PanelAttributes.ScrollPast) != PanelAttributes.ScrollPast)
                setMainToBottom();
            else if (scrollTooHigh(newY) && (Attributes & PanelAttributes.ScrollPast) != PanelAttributes.ScrollPast)
                VirtualLocation = new Point(VirtualLocation.X, 0);
            else
                VirtualLocation = new Point(VirtualLocation.X, newY);
        }

        private void ScrollX(int newX)
        {
            // Same limits on the X axis, with width compared to the parent's width; smallPanel
            // compares heights, so X also stays 0 when the panel is shorter than its parent.
            if (smallPanel() && (Attributes & PanelAttributes.ScrollPast) != PanelAttributes.ScrollPast)
                VirtualLocation = new Point(0, VirtualLocation.Y);
            else if (scrollTooFar(newX, true) && (Attributes & PanelAttributes.ScrollPast) != PanelAttributes.ScrollPast)
                setMainToRight();
            else if (scrollTooHigh(newX) && (Attributes & PanelAttributes.ScrollPast) != PanelAttributes.ScrollPast)
                VirtualLocation = new Point(0, VirtualLocation.Y);
            else
                VirtualLocation = new Point(newX, VirtualLocation.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (_state)
            {
                case States.UpdateClick:
                    // Release in the rightmost notHeight pixels hides the strip; anywhere else it
                    // calls the source's OnClick.
                    if (e.X > Width - notHeight)
                        ((XFPanelContainer) Parent).UpdateNotification.Show = false;
                    else
                        ((XFPanelContainer) Parent).UpdateNotification.OnClick();
                    // OnClick may move the panel to another state; that state is kept and only
                    // UpdateClick falls back to Idle.
                    if (_state == States.UpdateClick)
                        _state = States.Idle;
                    break;
                case States.Modal:
                    // A Yes or No result starts collapsing the modal; the release is still passed
                    // to modals that take raw mouse input.
                    switch (_modal.GetClickResult())
                    {
                        case XFModalClickResult.Yes:
                        case XFModalClickResult.No:
                            if (_modal != null && _modal.State == XFModalState.Open)
                                _modal.State = XFModalState.Collapsing;
                            break;
                    }
                    if (_modal is IXFModalReceiveMouse)
                        ((IXFModalReceiveMouse) _modal).SendMouseUp(e.X, e.Y);
                    break;
                case States.Swipe:
                    // Idle is set before DoSwipe so an override can pick a new state, which the
                    // repeated call then handles.
                    _state = States.Idle;
                    DoSwipe(_mouseDown, new Point(e.X, e.Y));
                    if (_state != States.Idle)
                        OnMouseUp(e);
                    break;
                case States.AlphaPanel:
                    _alphabar.PanelMouseUp(e);
                    _state = States.Idle;
                    break;
                case States.Effect:
                    _effect.OnMouseUp();
                    _state = States.Idle;
                    break;
                case States.Scroll:
                    // Ending a drag starts the fling: time restarts, the velocity comes from the
                    // samples and the first step runs now, the rest in OnPaint.
                    time = 0;
                    _state = States.KineticScroll;
                    SetupScrVelocity();
                    scrollKinetic();
                    break;
                case States.SlideLeft:
                    // A release while the slide state is set starts the animated slide to that
                    // neighbour.
                    prepSlideLeft();
                    break;
                case States.SlideRight:
                    prepSlideRight();
                    break;
            }
            base.OnMouseUp(e);
            Invalidate();
        }

        private void SetupScrVelocity()
        {
            int total = 0;
            // Samples are read newest first. The newest is the base; one more is added only if it
            // is non-zero and its main axis keeps the same sign, so at most two samples are
            // averaged. Example: (0,-1200) then (0,-800) gives (0,-1000).
            while (_velocities.Count > 0)
            {
                Point p = _velocities.Pop();

                if (scrVelocity.IsEmpty)
                {
                    scrVelocity = p;
                    total++;
                }
                else
                {
                    if (p.IsEmpty ||
                        Math.Abs(p.X) > Math.Abs(p.Y) && !SameSign(p.X, scrVelocity.X) ||
                        Math.Abs(p.X) < Math.Abs(p.Y) && !SameSign(p.Y, scrVelocity.Y) ||
                        total > 1)
                        break;
                    scrVelocity = new Point(scrVelocity.X + p.X, scrVelocity.Y + p.Y);
                    total++;
                }
            }
            if (total > 0)
                scrVelocity = new Point(scrVelocity.X / total, scrVelocity.Y / total);
            // Each axis is then limited to 5000 px/s in either direction.
            if (Math.Abs(scrVelocity.Y) > _maxVelocity)
                scrVelocity = new Point(scrVelocity.X, scrVelocity.Y > 0 ? _maxVelocity : -5000);
            if (Math.Abs(scrVelocity.X) > _maxVelocity)
                scrVelocity = new Point(scrVelocity.X > 0 ? _maxVelocity : -5000, scrVelocity.Y);
            // Samples not read are dropped so the next drag starts with none.
            _velocities.Clear();
        }

        private bool SameSign(int p, int p_2)
        {
            // Zero has the same sign as nothing, so a zero value counts as a change of direction.
            return (p > 0 && p_2 > 0) || (p < 0 && p_2 < 0);
        }

        protected void ClearOnScroll()
        {
            // Removes every OnScroll handler at once.
            OnScroll = null;
        }

        protected void prepSlideLeft()
        {
            if (RightPanel == null)
                return;

            // The neighbour is marked Busy for the slide, and this panel grows to at least the
            // screen work area height before the animation starts.
            RightPanel._state = States.Busy;
            if (Height < Screen.PrimaryScreen.WorkingArea.Height)
                Height = Screen.PrimaryScreen.WorkingArea.Height;
            panelSlide();
        }

        protected void prepSlideRight()
        {
            // LeftPanel must not be null here; it is marked Busy and this panel grows to the work
            // area height before sliding.
            LeftPanel._state = States.Busy;
            if (Height < Screen.PrimaryScreen.WorkingArea.Height)
                Height = Screen.PrimaryScreen.WorkingArea.Height;
            panelSlide();
        }

        /// <summary>
        /// Show the keyboard
        /// </summary>
        /// <param name="TextBox">The textbox to force the keyboard to show up</param>
        public void ShowTextInput(TextBox TextBox)
        {
            // The text box becomes a child of this panel; the container is told to show it only
            // when the parent is an XFPanelContainer.
            Controls.Add(TextBox);
            if (Parent != null && Parent is XFPanelContainer)
                ((XFPanelContainer) Parent).ShowTextBox();
        }

        /// <summary>
        /// Hide the keyboard
        /// </summary>
        /// <param name="TextBox">The textbox that is forcing the keyboard to appear</param>
        public void HideTextInput(TextBox TextBox)
        {
            // Reverses ShowTextInput: removes the box and, inside an XFPanelContainer, calls its
            // HideTextBox.
            Controls.Remove(TextBox);
            if (Parent != null && Parent is XFPanelContainer)
                ((XFPanelContainer) Parent).HideTextBox();
        }

        /// <summary>
        /// Does the calculations to draw the scrollbar
        /// </summary>
        protected void displayScroll()
        {
            // The pane height is the parent's height, or the screen work area when there is no
            // parent.
            int paneHeight = Parent != null ? Parent.Height : Screen.PrimaryScreen.WorkingArea.Height;

            // Nothing is recomputed when the scrollbar is already shown and still fits, or when it
            // is neither active, shown nor left over from before. Any other combination rebuilds or
            // removes it.
            if ((!_scrollbarActive || !ScrollbarVisible || Height <= paneHeight) &&
                (_scrollbarActive || ScrollbarVisible || _scrollbar != null))
            {
                // Example: a 600 px panel in a 320 px parent with the scrollbar active becomes
                // visible; a 5 px wide, 320 px tall bar is created and the alphabet bar moves 5 px
                // left to make room.
                ScrollbarVisible = _scrollbarActive && Height > paneHeight;

                if (ScrollbarVisible)
                {
                    _scrollbar = new XFPanelScrollbar
                                     {
                                         Width = 5,
                                         Height = paneHeight,
                                         xOffset = _scrollBarX > 0 ? _scrollBarX : Width,
                                         BarColor = ScrollbarColor
                                     };
                    // Reset drops the back buffer so the paint in progress reallocates it.
                    Reset();
                    if (_alphabar != null)
                    {
                        _alphabar.XOffset = Width - 5;
                    }
                }
                else if (_scrollbar != null)
                {
                    // When the scrollbar should no longer show, the existing bar is disposed and
                    // forgotten.
                    _scrollbar.Dispose();
                    _scrollbar = null;
                }
            }
        }

        private bool AlphaPanel(int x)
        {
            // A hit is any x right of the bar's left edge. Example: XOffset 240 and a 20 px bar
            // make x > 220 count.
            return AlphaBarVisible && x > _alphabar.XOffset - _alphabar.Width;
        }

        private bool mouseMoveThreshold(int x, int y)
        {
            // Straight-line distance from the press. Example: press (100,100), now (110,115) gives
            // about 18.03, just over a tolerance of 18.
            double dbl_a = _mouseDown.X - x;
            double dbl_b = _mouseDown.Y - y;
            dbl_a *= dbl_a;
            dbl_b *= dbl_b;
            double dbl_sum = dbl_a + dbl_b;
            dbl_sum = Math.Sqrt(dbl_sum);

            return dbl_sum > tolerance;
        }

        private bool mouseMoveThreshold(int val, bool isX)
        {
            // Distance along one axis only; in the Swipe state the limit is an eighth of the
            // screen work area height, otherwise the tolerance.
            double dbl_a = isX ? Math.Abs(_mouseDown.X - val) : Math.Abs(_mouseDown.Y - val);

            return _state == States.Swipe ? dbl_a > Screen.PrimaryScreen.WorkingArea.Height >> 3 : dbl_a > tolerance;
        }

        private bool isInModal(Point point)
        {
            // Only an open modal takes presses, and only below its top edge. Example:
            // visibleHeight 320 and a modal 90 tall make y > 230 count.
            if (_modal == null || _modal.State != XFModalState.Open)
                return false;
            else if (point.Y > visibleHeight - _modal.GetHeight())
                return true;
            return false;
        }
        #endregion

        private void customInit()
        {
            // Panels draw the header shadow by default and start idle at the top-left scroll
            // position.
            Attributes |= PanelAttributes.Shadow;
            visibleHeight = 0;
            LocationX = 0;
            VirtualLocation = new Point(Location.X, Location.Y);
            _state = States.Idle;
            SavePanelAfterSlide = false;
            _hasAnimation = false;
            _scrollBarX = -1;
            _offsetHeight = -1;
            ImageCache = new XFImageCache();
            // On QVGA screens the notification strip is 25 px tall and the drag tolerance 9 px.
            if (XFGraphics.GetScreenResolutionNotRotated() == ScreenResolution.QVGA)
            {
                notHeight = notHeight/2;
                tolerance = tolerance/2;
            }
            // only this timer could invalidate can only call if invalidate is true
            _invalidateTimer = new Timer {Interval = 100};
            // The tick is where Damage flags are consumed: a pending invalidate runs first, then a
            // requested reset.
            _invalidateTimer.Tick += (o, e) =>
                                         {
                                             if (_invalidate)
                                             {
                                                 _invalidate = false;
                                                 Invalidate();
                                             }
                                             if (!_invalidateReset)
                                                 return;
                                             _invalidateReset = false;
                                             Reset();
                                         };
            _invalidateTimer.Enabled = true;

            // The stopwatch and stack must exist before the first mouse event, since the handlers
            // use them without checks.
            _lastMove = new Stopwatch();
            _velocities = new Stack<Point>();
        }

        private bool smallPanel()
        {
            // A panel without a parent counts as small, so both scroll axes stay at 0.
            if (Parent == null)
                return true;
            return Height < Parent.Height;
        }

        protected static bool scrollTooHigh(int location)
        {
            // A positive offset means the content has been pulled past its top or left edge.
            return location > 0;
        }

        protected bool scrollTooFar(int y, bool x)
        {
            if (Parent == null)
                return true;
            // True when the content's far edge would end before the viewport's. Example: a 600 px
            // panel at y -300 in a 320 px parent gives 300 < 320. Without a parent it is true.
            return x ? Width + y < Parent.Width : Height + y < (_offsetHeight > 0 ? _offsetHeight : Parent.Height);
        }

        private void setMainToBottom()
        {
            int parentHeight = _offsetHeight > 0 ? _offsetHeight : Parent.Height;
            // remain is the full scroll range and overShoot is how far the current position is
            // short of the bottom limit, negative when past it. Example: 600 px in 320 px gives
            // remain 280; y -270 gives overShoot 10, which snaps y to -280.
            int remain = Height - parentHeight;
            int overShoot = VirtualLocation.Y + remain;

            if ((Attributes & PanelAttributes.ScrollPast) == PanelAttributes.ScrollPast)
            {
                // With ScrollPast, half the overshoot is taken back on each call, giving a spring
                // back. Example: -300 becomes -290, -285, -282, -281, then snaps to -280.
                VirtualLocation = new Point(VirtualLocation.X, VirtualLocation.Y - (overShoot >> 1));
            }

            // The vertical fling stops once the bottom limit is reached.
            scrVelocity = new Point(scrVelocity.X, 0);

            if (overShoot > -2)
                VirtualLocation = new Point(VirtualLocation.X, -remain);
        }

        private void setMainToRight()
        {
            // Same limit and spring back as setMainToBottom, for the X axis against the parent's
            // width.
            int parentWidth = Parent.Width;
            int remain = Width - parentWidth;
            int overShoot = VirtualLocation.X + remain;

            if ((Attributes & PanelAttributes.ScrollPast) == PanelAttributes.ScrollPast)
            {
                VirtualLocation = new Point(VirtualLocation.X - (overShoot >> 1), VirtualLocation.Y);
            }

            scrVelocity = new Point(0, scrVelocity.Y);

            if (overShoot > -2)
                VirtualLocation = new Point(-remain, VirtualLocation.Y);
        }

        private void scrollKinetic()
        {
            if (IsDisposed)
                return;
            _lastMove.Stop();
            // Step length in pixels is |velocity| times 0.015, less the friction. Example: -1000
            // px/s gives 15 px at first; with friction 3 it shrinks by 0.9 per step and ends after
            // 17 steps, when time passes 5.
            double velocityY = GetDistance((int)(scrVelocity.Y * .015));
            double velocityX = GetDistance((int)(scrVelocity.X * .015));
            _lastMove.Reset();
            _lastMove.Start();

            // Ends the fling once neither axis moves and neither offset is positive; a pulled-past
            // edge keeps steps running until it springs back.
            if (velocityX + velocityY <= 0 && !scrollTooHigh(VirtualLocation.X) && !scrollTooHigh(VirtualLocation.Y))
            {
                _state = States.Idle;
                Invalidate();
            }
            else
            {
                CalculatePosition(velocityY, scrVelocity.Y, false);
                CalculatePosition(velocityX, scrVelocity.X, true);
                Invalidate();
                time += .3;
            }
        }

        private void CalculatePosition(double dist, int velocity, bool x)
        {
            int point;
            // The distance is added or taken away according to the sign of the velocity; zero
            // velocity gives zero distance, so such a step keeps the position.
            if (velocity > 0)
            {
                point = x ? (int) (VirtualLocation.X + dist) : (int) (VirtualLocation.Y + dist);
            }
            else
            {
                point = x ? (int)(VirtualLocation.X - dist) : (int) (VirtualLocation.Y - dist);
            }

            // Past the top or left edge the velocity on that axis is zeroed; with ScrollPast the
            // overshoot halves each step, for example 40, 20, 10, 5, 2, then 0, otherwise it is
            // set to 0 at once.
            if (scrollTooHigh(point))
            {
                VirtualLocation = x ? new Point(point, VirtualLocation.Y) : new Point(VirtualLocation.X, point);

                if ((Attributes & PanelAttributes.ScrollPast) == PanelAttributes.ScrollPast)
                {
                    VirtualLocation = x ? new Point(VirtualLocation.X >> 1, VirtualLocation.Y) : new Point(VirtualLocation.X, VirtualLocation.Y >> 1);
                }
                else
                    VirtualLocation = x ? new Point(0, VirtualLocation.Y) : new Point(VirtualLocation.X, 0);

                if (x && VirtualLocation.X <= 2 || !x && VirtualLocation.Y <= 2)
                    VirtualLocation = x ? new Point(0, VirtualLocation.Y) : new Point(VirtualLocation.X, 0);

                scrVelocity = x ? new Point(0, scrVelocity.Y) : new Point(scrVelocity.X, 0);
            }
            else if (scrollTooFar(point, x))
            {
                if (x)
                    setMainToRight();
                else
                    setMainToBottom();
                Invalidate();
            }
            else
                VirtualLocation = x ? new Point(point, VirtualLocation.Y) : new Point(VirtualLocation.X, point);
        }

        private double GetDistance(int velocity)
        {
            double friction = 3;
            int temp;
            // Panels at least 1000 px tall get less friction, so long content coasts farther.
            // Example: 5000 px gives temp 5 and friction 3 - 0.15 = 2.85; over 50000 px it is 2.
            if ((temp = Height / 1000) > 0)
            {
                if (temp > 50)
                    friction = 2;
                else
                    friction -= friction * (temp/100.0);
            }
            double result = Math.Abs(velocity) - friction * time;
            // Never negative, so a finished axis contributes 0 to the stop test in scrollKinetic.
            return result > 0 ? result : 0;
        }

        private void panelSlide()
        {
            // If the double-width buffer cannot be allocated, InstaSlide switches panels at once
            // without animation.
            try
            {
                if (_slideBuffer == null)
                    setupSlideBuffer();
            }
            catch (OutOfMemoryException)
            {
                InstaSlide();
                return;
            }

            // Each loop pass is one frame: slideX moves, then Invalidate and DoEvents let OnPaint
            // draw the slice; the caller is blocked until the slide ends.
            while (true)
            {
                int step;
                switch (_state)
                {
                    case States.SlideLeft:
                        // Steps shrink by a third of what is left. Example: Width 240 gives steps
                        // 80, 53, 35, 24 and so on, with slideX approaching -240; a step under 2
                        // ends the slide.
                        step = (Width + slideX)/3;
                        if (RightPanel == null)
                        {
                            _state = States.Idle;
                            if (_slideBuffer != null) _slideBuffer.Dispose();
                            _slideBuffer = null;
                            return;
                        }
                        slideX -= step;
                        if (2 > step)
                        {
                            _state = States.Idle;
                            // At the end the neighbour moves to x = 0, this panel to x = Width,
                            // and the neighbour's FinishSlide makes it the main panel and disposes
                            // or deflates this one.
                            RightPanel.LocationX = 0;
                            LocationX = Width;
                            RightPanel.FinishSlide();
                    
                            if (_slideBuffer != null) _slideBuffer.Dispose();
                            _slideBuffer = null;
                            return;
                        }
                        break;
                    case States.SlideRight:
                        // Starts from slideX = -Width and moves right by a third of the remaining
                        // distance until a step under 2 ends it.
                        step = Math.Abs(slideX)/3;
                        if (LeftPanel == null)
                        {
                            _state = States.Idle;
                            if (_slideBuffer != null) _slideBuffer.Dispose();
                            _slideBuffer = null;
                            return;
                        }
                        slideX += step;
                        if (2 > step)
                        {
                            _state = States.Idle;
                            LeftPanel.LocationX = 0;
                            LocationX = Width;
                            LeftPanel.FinishSlide();
                    
                            if (_slideBuffer != null) _slideBuffer.Dispose();
                            _slideBuffer = null;
                            return;
                        }
                        break;
                    case States.Idle:
                        return;
                }
                Invalidate();
                Application.DoEvents();
            }
        }

        private void InstaSlide()
        {
            // Gives the same end state as a finished animation, without frames; the neighbour for
            // the current slide state must exist.
            CleanUp();
            switch (_state)
            {
                case States.SlideLeft:
                    _state = States.Idle;
                    RightPanel.LocationX = 0;
                    LocationX = Width;
                    RightPanel.FinishSlide();

                    if (_slideBuffer != null) _slideBuffer.Dispose();
                    _slideBuffer = null;
                    break;
                case States.SlideRight:
                    _state = States.Idle;

                    LeftPanel.LocationX = 0;
                    LocationX = Width;
                    LeftPanel.FinishSlide();

                    if (_slideBuffer != null) _slideBuffer.Dispose();
                    _slideBuffer = null;
                    break;
                case States.Idle:
                    break;
            }
        }

        private void setupSlideBuffer()
        {
            // The buffer is twice the panel width and as tall as the screen work area, holding
            // both panels side by side.
            _slideBuffer = XFBitmapFactory.GetBitmap(Width*2, Screen.PrimaryScreen.WorkingArea.Height);

            switch (_state)
            {
                case States.SlideLeft:
                    if (RightPanel == null)
                        return;
                    // The panel sliding in takes this panel's width, which it keeps as the main
                    // panel.
                    RightPanel.Width = Width;
                    // This panel is painted into the left half and the right neighbour, drawn on
                    // its own bitmap, into the right half; slideX starts at 0.
                    using (Bitmap bitmap = XFBitmapFactory.GetBitmap(Width, Screen.PrimaryScreen.WorkingArea.Height))
                    using (Graphics rightG = Graphics.FromImage(bitmap))
                    using (Graphics g = Graphics.FromImage(_slideBuffer))
                    {
                        g.Clear(BackColor);
                        rightG.Clear(BackColor);
                        PanelPaint(g);
                        RightPanel.PanelPaint(rightG);
                        g.DrawImage(bitmap, Width, 0);
                    }
                    slideX = 0;
                    break;
                case States.SlideRight:
                    if (LeftPanel == null)
                        return;
                    // For a slide to the left neighbour the halves swap: the neighbour goes on the
                    // left, this panel on the right, and slideX starts at -Width.
                    LeftPanel.Width = Width;
                    using (Bitmap bitmap = XFBitmapFactory.GetBitmap(Width, Screen.PrimaryScreen.WorkingArea.Height))
                    using (Graphics rightG = Graphics.FromImage(bitmap))
                    using (Graphics g = Graphics.FromImage(_slideBuffer))
                    {
                        g.Clear(BackColor);
                        rightG.Clear(BackColor);
                        PanelPaint(rightG);
                        LeftPanel.PanelPaint(g);
                        g.DrawImage(bitmap, Width, 0);
                    }
                    slideX = -Width;
                    break;
            }
        }

        public virtual void CleanUp()
        {
            // The old cache is disposed and replaced with an empty one, so later paints reload
            // what they need.
            ImageCache.Dispose();
            ImageCache = null;
            ImageCache = new XFImageCache();
        }

        protected virtual void Deflate()
        {
            CleanUp();
            _invalidateTimer.Enabled = false;
            if (_offBitmap != null)
                _offBitmap.Dispose();
            _offBitmap = null;
        }

        protected virtual void Dispose()
        {
            // The flag makes Dispose(bool), which base.Dispose calls, skip its call back into this
            // method.
            _disposing = true;
            // The timer is stopped before the base dispose, so no tick runs on a half-disposed
            // panel.
            _invalidateTimer.Enabled = false;
            base.Dispose();
            ImageCache.Dispose();
            ImageCache = null;
            if (_offBitmap != null)
                _offBitmap.Dispose();
            if (_slideBuffer != null)
                _slideBuffer.Dispose();
            if (_alphabar != null)
                _alphabar.Dispose();
            if (_scrollbar != null)
                _scrollbar.Dispose();
            if (_modal != null)
                _modal.Dispose();
            OnScroll = null;
            OnFinishSlide = null;
            _invalidateTimer.Dispose();
        }

        /// <summary>
        /// True once this Dispose has started; read by Dispose(bool) to tell the two dispose paths
        /// apart.
        /// </summary>
        private bool _disposing;

        protected override void Dispose(bool disposing)
        {
            // Disposed the standard way, by a parent form or container, the panel runs its own
            // Dispose, which stops its timer, frees its buffers and comes back here.
            if (disposing && !_disposing)
            {
                Dispose();
                return;
            }
            // Marks the panel as destroyed for any handler that checks the state afterwards.
            _state = States.Destroy;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only suspends and resumes layout; the panel's setup is in customInit.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // XFPanelBase
            // 
            this.ResumeLayout(false);
        }
    }
}
