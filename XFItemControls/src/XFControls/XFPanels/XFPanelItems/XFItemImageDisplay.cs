/*
 * Shows a picture file scaled into a square as wide as the row, with a close button at its top
 * right. Loading or clearing the file resizes the parent list, because the row's height swings
 * between zero and the picture's height. A press records whether it hit the close button, and the
 * click result, which XFPanelList asks for once per press, clears the picture and raises
 * ImageClosed after such a press.
 */
using System;
using System.Drawing;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    /// <summary>
    /// A preview of a picture file across the row, with a "close" button at its top right. It
    /// takes no room while it holds no picture; the close button clears it and raises
    /// ImageClosed.
    /// </summary>
    public class XFItemImageDisplay : XFItemBase
    {
        private const int _padding = 5;
        private string _file;
        private Size _size;
        private bool _onClose;

        public event EventHandler ImageClosed;

        public XFItemImageDisplay()
        {
            // ClickableNonChange keeps XFPanelList from drawing the row as selected while pressed,
            // yet the list still asks it for a click result.
            ItemType = XFItemType.ClickableNonChange;
            Style = new XFItemStyle { BorderBottomColor = Color.FromArgb(189, 182, 189) };
        }

        public void LoadImage(string file)
        {
            _file = file;
            _size = ImageHeader.GetDimensions(file);
            changed();
        }

        public void ClearImage()
        {
            _file = null;
            changed();
        }

        private void changed()
        {
            // Without this resize the list would keep its old height after this row's height
            // changes.
            if (Parent is XFPanelList)
                ((XFPanelList)Parent).Resize();
            Invalidate(true);
        }

        /// <summary>The picture at the row's width, no taller than the width.</summary>
        private Rectangle pictureRec
        {
            get
            {
                int width = GetWidth() - 2 * _padding;
                return XFControlUtils.ScaleToFitInside(new Rectangle(_padding, _padding, width, width), new Rectangle(Point.Empty, _size), true);
            }
        }

        private Rectangle closeRec
        {
            get
            {
                Rectangle close = this.GetImageRec("close");
                return new Rectangle(GetWidth() - close.Width - _padding, _padding, close.Width, close.Height);
            }
        }

        public override int GetHeight()
        {
            if (string.IsNullOrEmpty(_file) || _size.IsEmpty)
                return 0;
            // pictureRec.Bottom already includes the top padding, so a picture 352 high ends at
            // 357 and the row is 362 high.
            return pictureRec.Bottom + _padding;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);
            Rectangle picture = pictureRec;
            picture.Offset(x, y);
            g.DrawUIFileAlphaChannel(_file, picture);
            Rectangle close = closeRec;
            close.Offset(x, y);
            DrawUI("close", g, close);
        }

        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);
            // The hit is kept here because GetClickResult gets no coordinates; both rectangles are
            // in the row's own coordinates, as XFPanelList passes them.
            _onClose = closeRec.Contains(x, y);
        }

        public override XFItemClickResult GetClickResult()
        {
            OnClick();
            if (_onClose)
            {
                ClearImage();
                if (ImageClosed != null)
                    ImageClosed(this, EventArgs.Empty);
            }
            // Returning Nothing means the list never slides to another panel after a tap on this
            // row.
            return XFItemClickResult.Nothing;
        }
    }
}
