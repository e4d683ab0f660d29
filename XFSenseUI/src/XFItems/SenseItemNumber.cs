/*
 * A list row with main and secondary text, an optional icon and a number control, which it paints
 * right of the text and drives by forwarding Value, limits, events and mouse input. A mouse press
 * records the value and whether it fell on the control's area, and a release raises OnChange when
 * the value differs from the recorded one. A press outside the control opens a large number modal
 * through GetClickResult, and releasing on that modal copies its value back. Height is cached in
 * _height, where -1 means it must be recomputed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using XFControls.Utils;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFSenseUI.XFItems.SenseControls;

namespace XFSenseUI.XFItems
{
    public class SenseItemNumber : SenseItemBase
    {
        public SenseControlNumber Control;
        
        /// <summary>
        /// Cached row height; -1, set by the constructor and ResetHeight, forces GetHeight to
        /// recompute.
        /// </summary>
        private int _height;
        /// <summary>
        /// Value captured at mouse down or click, compared later to decide whether OnChange is
        /// raised.
        /// </summary>
        private int _oldValue;
        /// <summary>
        /// True when the last press fell on the control's area; it stops the modal opening and the
        /// row showing as pressed.
        /// </summary>
        private bool _inControl;

        public int Value
        {
            get { return Control.Value; }
            set { Control.Value = value;}
        }

        public int MaxValue
        {
            get { return Control.MaxValue; }
            set { Control.MaxValue = value; }
        }

        public int MinValue
        {
            get { return Control.MinValue; }
            set { Control.MinValue = value; }
        }

        public SenseItemNumber()
        {
            Control = new SenseControlNumber();
            _height = -1;

            ItemType = XFItemType.Clickable;
            Style = new XFItemStyle()
            {
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                DashStyleBottom = DashStyle.Dash,

                TextColor = Color.Black,
                TextFont = new Font(FontFamily.GenericSansSerif, 8),
                SelectedTextFont = new Font(FontFamily.GenericSansSerif, 8),
                SecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7),
                SelectedSecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7),
                SelectedBackgroundImageString = "item-select-background",
                SecondaryTextColor = Color.FromArgb(57, 52, 57),

                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(43, 36, 43),
                SelectedSecondaryTextColor = Color.FromArgb(182, 178, 182),

                Padding = 11,
                PaddingBottom = 12,
                PaddingLeft = 10,
                PaddingRight = 16,
            };

            // The control gets this row as its owner before the events below start reaching it.
            Control.Owner = this;

            // Item events are passed straight on to the control, and disposing the row disposes
            // the control with it.
            Click += (o, e) => Control.OnClick();
            Focus += (o, e) => Control.OnFocus();
            Blur += (o, e) => Control.OnBlur();
            Refresh += (o, e) => Control.OnRefresh();
            Disposed += (o, e) => Control.Dispose();
        }

        public override XFItemClickResult GetClickResult()
        {
            // A modal is built on every click, but it is added to the parent only when the press
            // was outside the control.
            var modal = new SenseControlNumberBig { Value = Control.Value };
            _oldValue = Control.Value;
            // Releasing on the modal copies its value into the control, and OnChange fires only if
            // that value differs from the one saved here.
            modal.MouseUp += (o, e) =>
            {
                Invalidate();
                Control.Value = modal.Value;
                if (_oldValue != Value) OnChange();
            };

            if (!_inControl) Parent.AddEffect(modal);

            // Cleared here so the next click opens the modal unless a new press lands on the
            // control.
            _inControl = false;
            return Control != null ? Control.GetClickResult() : base.GetClickResult();
        }

        public override void OnBlur()
        {
            base.OnBlur();
            Control.OnBlur();
        }

        public override void ResetHeight()
        {
            _height = -1;
            // Parent is cast to XFPanelList, so a parent of any other type fails here.
            if (Parent != null)
                ((XFPanelList)Parent).Resize();
        }

        public override int GetHeight()
        {
            if (!Visible) return 0;
            if (_height > 0) return _height;

            // The row is at least as tall as the control plus top and bottom padding, e.g. control
            // 40, PaddingTop 11 and PaddingBottom 12 give 63, which wins over a text layout height
            // of 50.
            int defaultHeight = Control.GetHeight() + Style.PaddingTop + Style.PaddingBottom;
            _height = CalcRecs(Control.ItemRectangle.Width + Style.PaddingLeft);
            _height = _height > defaultHeight ? _height : defaultHeight;

            // The drawing buffer is created once, sized by the first computed height.
            if (Buffer == null) Buffer = XFBitmapFactory.GetBitmap(base.GetWidth(false), _height);

            return _height;
        }

        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);
            if (Control == null) return;

            _oldValue = Value;

            int width = GetWidth();
            Rectangle rect = Control.ItemRectangle;
            // The control is right-aligned and centred vertically, e.g. row width 480, control 100
            // wide, PaddingRight 16 gives X 364; row 80 high, control 40 high gives Y 20.
            if (rect.Width != 0) width -= rect.Width + Style.PaddingRight;

            int height = GetHeight()/2 - rect.Height/2;

            rect.X = width;
            rect.Y = height;

            _inControl = rect.Contains(x, y);

            // The control gets coordinates relative to its own corner, e.g. a press at (400, 30)
            // becomes (36, 10).
            if (_inControl)
                Control.OnMouseDown(x - width, y - height);
        }

        public override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);
            if (Control != null)
            {
                int width = GetWidth();
                Rectangle rect;
                int height = (rect = Control.ItemRectangle).Height;
                if (rect.Width != 0) width -= rect.Width + Style.PaddingRight;

                // The same right-aligned, centred area as in OnMouseDown, so moves outside it do
                // not reach the control.
                int buttonHeight = GetHeight()/2 - height/2;

                rect.X = width;
                rect.Y = buttonHeight;

                if (rect.Contains(x, y)) 
                    Control.OnMouseMove(x - width, y - buttonHeight);
            }
        }

        public override void OnMouseUp()
        {
            base.OnMouseUp();
            if (Control != null)
                Control.OnMouseUp();

            // Compares with the value saved at mouse down, so a press that leaves the value
            // unchanged raises no change.
            if (_oldValue != Value) OnChange();
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            XFItemState state = State;
            // While pressing the control the row is painted unpressed unless it is selected; the
            // real state is restored right after the base paint.
            if (_inControl && State != XFItemState.Selected) State = XFItemState.None;

            base.ItemPaint(g, x, y);
            State = state;

            Font mainFont = getCurrentFont();
            Font secondFont = getCurrentFont(true);

            Color mainCol = getCurrentFontColor();
            Color secondCol = getCurrentFontColor(true);

            Rectangle controlRec = new Rectangle();

            // The control is painted just right of the main text rectangle plus left padding, not
            // at the right-aligned area used for hit testing.
            int txtWidth = _mRec.X + _mRec.Width + Style.PaddingLeft;

            if (Control != null)
                controlRec = Control.ItemRectangle;
            if (!String.IsNullOrEmpty(MainText)) g.DrawString(MainText, _mRec, Style, mainFont, mainCol);
            if (!String.IsNullOrEmpty(SecondaryText)) g.DrawString(SecondaryText, _sRec, Style, secondFont, secondCol);
            if (controlRec.Width != 0 && Control != null)
            {
                // Centres the control vertically in the row.
                int controlHeight = (GetHeight()/2) - (controlRec.Height/2);
                Control.ItemPaint(g, txtWidth, controlHeight);
            }

            if (!String.IsNullOrEmpty(Icon))
                DrawUI(Icon, g, new Rectangle(Style.PaddingLeft, Style.PaddingTop, _iconSize, _iconSize));
        }
    }
}
