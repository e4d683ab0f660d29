using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    /// <summary>
    /// The base of every list item. A list paints an item into its Buffer once and reuses it
    /// until Rendered is cleared (Invalidate), so an item paints at (x, y) in its own buffer. The
    /// On methods raise the matching events.
    /// </summary>
    public class XFItemBase : IXFItem
    {
        public event EventHandler<EventArgs> Click;
        public event EventHandler<EventArgs> Change;
        public event EventHandler<EventArgs> ScreenResize;
        public event EventHandler<EventArgs> MouseUp;
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseMove;
        public event EventHandler<EventArgs> Focus;
        public event EventHandler<EventArgs> Blur;
        public event EventHandler<EventArgs> Refresh;
        public event EventHandler<EventArgs> Disposed;
        public event EventHandler<EventArgs> Draw;
        public event EventHandler<EventArgs> Add;

        public XFPanelBase Parent { get; set; }
        public XFItemState State { get; set; }
        public Bitmap Buffer { get; set; }
        public XFItemStyle Style { get; set; }
        public XFItemType ItemType { get; set; }
        public bool Visible { get; set; }
        public bool Animated { get; set; }
        public bool Rendered { get; set; }
        public Rectangle ItemRectangle { get; set; }
        public object Tag { get; set; }

        public XFItemBase()
        {
            Visible = true;
            Style = new XFItemStyle();
        }

        /// <summary>
        /// Paints the background (the selected look while selected) and the borders.
        /// </summary>
        public virtual void ItemPaint(Graphics g, int x, int y)
        {
            int width = GetWidth(false);
            int height = GetHeight();
            if (State == XFItemState.Selected)
                paintSelected(g, x, y, width, height);
            else
                g.DrawBackground(this, Style, x, y, width, height);
            XFControlUtils.DrawBorders(Style, g, x, y, width, height);

            if (Draw != null)
                Draw(this, EventArgs.Empty);
        }

        private void paintSelected(Graphics g, int x, int y, int width, int height)
        {
            if (Style.SelectedBackgroundColor != Color.Empty)
                using (SolidBrush brush = new SolidBrush(Style.SelectedBackgroundColor))
                    g.FillRectangle(brush, x, y, width, height);

            string image = Style.SelectedBackgroundImageString;
            if (string.IsNullOrEmpty(image))
                return;
            Rectangle rec = new Rectangle(x, y, width, height);
            Rectangle img = this.GetImageRec(image);
            switch (Style.SelectedBackgroundAlign)
            {
                case XFItemBackgroundAlign.Center:
                    rec = new Rectangle(x + (width - img.Width) / 2, y + (height - img.Height) / 2, img.Width, img.Height);
                    break;
                case XFItemBackgroundAlign.Top:
                    rec.Height = img.Height;
                    break;
                case XFItemBackgroundAlign.Bottom:
                    rec = new Rectangle(x, y + height - img.Height, width, img.Height);
                    break;
            }
            DrawUI(image, g, rec, false);
        }

        public virtual int GetHeight()
        {
            return ItemRectangle.Height;
        }

        public virtual int GetWidth()
        {
            return GetWidth(true);
        }

        /// <summary>
        /// The parent panel's width (the screen's without a parent); with lessAlphaBar, less the
        /// alphabet bar drawn over the right edge.
        /// </summary>
        public int GetWidth(bool lessAlphaBar)
        {
            if (Parent == null)
                return Screen.PrimaryScreen.WorkingArea.Width;
            return Parent.Width - (lessAlphaBar ? Parent.AlphaBarWidth : 0);
        }

        public virtual void ResetHeight()
        {
        }

        /// <summary>
        /// Raises Click; nothing follows it.
        /// </summary>
        public virtual XFItemClickResult GetClickResult()
        {
            OnClick();
            return XFItemClickResult.Nothing;
        }

        public virtual void OnMouseDown(int x, int y)
        {
            if (MouseDown != null)
                MouseDown(this, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public virtual void OnMouseMove(int x, int y)
        {
            if (MouseMove != null)
                MouseMove(this, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public virtual void OnMouseUp()
        {
            if (MouseUp != null)
                MouseUp(this, EventArgs.Empty);
        }

        public virtual void OnFocus()
        {
            if (Focus != null)
                Focus(this, EventArgs.Empty);
        }

        public virtual void OnBlur()
        {
            if (Blur != null)
                Blur(this, EventArgs.Empty);
        }

        public virtual void OnScreenResize()
        {
            ResetHeight();
            if (ScreenResize != null)
                ScreenResize(this, EventArgs.Empty);
        }

        public virtual void OnRefresh()
        {
            if (Refresh != null)
                Refresh(this, EventArgs.Empty);
        }

        public virtual void OnAdd()
        {
            if (Add != null)
                Add(this, EventArgs.Empty);
        }

        public virtual void OnClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        public virtual void OnChange()
        {
            if (Change != null)
                Change(this, EventArgs.Empty);
        }

        /// <summary>
        /// The item is painted again at the next paint of its list.
        /// </summary>
        public virtual void Invalidate()
        {
            Rendered = false;
        }

        public virtual void Invalidate(bool invalParent)
        {
            Invalidate();
            if (!invalParent || Parent == null || Parent.IsDisposed)
                return;
            // Off the UI thread the parent is only marked, and its timer repaints it.
            if (Parent.InvokeRequired)
                Parent.Damage();
            else
                Parent.Invalidate();
        }

        /// <summary>
        /// As Invalidate(invalParent). The priority was the device's hint for scheduling the
        /// repaint; here a repaint from another thread waits for the parent's own timer.
        /// </summary>
        public void Invalidate(bool invalParent, ThreadPriority priority)
        {
            Invalidate(invalParent);
        }

        /// <summary>
        /// Frees the paint buffer of an item that is out of sight.
        /// </summary>
        public virtual void Deflate()
        {
            if (Buffer != null)
                Buffer.Dispose();
            Buffer = null;
            Rendered = false;
        }

        public virtual IXFItem GetCopy()
        {
            XFItemBase copy = (XFItemBase)MemberwiseClone();
            copy.Parent = null;
            copy.Buffer = null;
            copy.Rendered = false;
            return copy;
        }

        /// <summary>
        /// Draws a skin image (from the image cache, else the item's assembly resources) into the
        /// rectangle, keeping its proportions.
        /// </summary>
        public void DrawUI(string uri, Graphics g, Rectangle rec)
        {
            DrawUI(uri, g, rec, true);
        }

        public void DrawUI(string uri, Graphics g, Rectangle rec, bool maintainImgRatio)
        {
            if (maintainImgRatio && !XFGraphics.ImageCache.Keys.Any(k => k.StartsWith(uri)))
                using (MemoryStream stream = XFGraphics.GetMemoryAssembly(this, uri))
                    if (stream != null)
                    {
                        XFGraphics.DrawMemoryStream(g, rec, stream.GetBuffer(), true);
                        return;
                    }
            XFGraphics.DrawUIAlphaChannel(this, uri, g, rec);
        }

        /// <summary>
        /// The font for the item's state: the selected one while selected; secondary for the
        /// second line of text.
        /// </summary>
        protected Font getCurrentFont(bool secondary = false)
        {
            if (State == XFItemState.Selected)
                return secondary ? Style.SelectedSecondaryTextFont : Style.SelectedTextFont;
            return secondary ? Style.SecondaryTextFont : Style.TextFont;
        }

        protected Color getCurrentFontColor(bool secondary = false)
        {
            if (State == XFItemState.Selected)
                return secondary ? Style.SelectedSecondaryTextColor : Style.SelectedTextColor;
            return secondary ? Style.SecondaryTextColor : Style.TextColor;
        }

        public virtual void Dispose()
        {
            Deflate();
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);
        }
    }
}
