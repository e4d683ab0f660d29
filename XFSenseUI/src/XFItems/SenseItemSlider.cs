/*
 * A list row that holds a SenseControlSlider. It shows a title, the slider's value as "N%" and an
 * optional icon, with the slider drawn at the bottom-right. Mouse down and move events pass
 * through MoveDot, which converts them to slider coordinates. A press on the slider's dot, or any
 * move while a drag is under way, is forwarded to the slider; it also stops the parent list from
 * taking swipes and switches the row to its unselected look. _inSwipe keeps a drag alive between
 * events and is cleared on mouse-up, blur, swipe and click.
 */
namespace XFSenseUI.XFItems
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Threading;
    using XFControls.Utils;
    using XFControls.XFPanels.XFPanelItems;

    public class SenseItemSlider : SenseItemBase, IXFItemSwipeable
    {
        private SenseControls.SenseControlSlider _slider;
        /// <summary>
        /// True paints through the base with the selected look when selected. False, set during a
        /// drag, paints the plain background and the unselected text colours.
        /// </summary>
        private bool _displaySelected;
        public int Percent 
        { 
            get 
            { 
                return _slider.Percent;
            } 
            set 
            {
                _slider.Percent = value;
                // The item repaints itself, and a parent that is not disposed is marked damaged as
                // well.
                Invalidate();

                if (Parent != null && !Parent.IsDisposed)
                    Parent.Damage();
            }
        }

        /// <summary>
        /// Falls back to "0%" when there is no slider, so this text is never empty.
        /// </summary>
        private string _percentText
        {
            get
            {
                if (_slider == null) return "0%";
                return _slider.Percent + "%";
            }
        }

        bool _inSwipe;

        public SenseItemSlider()
        {
            _slider = new SenseControls.SenseControlSlider();
            _displaySelected = true;

            ItemType = XFItemType.KeepStatic;
            Style = new XFItemStyle()
            {
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                DashStyleBottom = System.Drawing.Drawing2D.DashStyle.Dash,
                TextColor = Color.Black,
                TextFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular),
                SelectedTextFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular),
                SecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular),
                SelectedSecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular),
                SelectedBackgroundImageString = "item-select-background",
                SecondaryTextColor = Color.FromArgb(57, 52, 57),
                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(43, 36, 43),
                SelectedSecondaryTextColor = Color.FromArgb(182, 178, 182),
                Padding = (11),
                PaddingBottom = (12),
                PaddingLeft = 10,
                PaddingRight = 16,
            };
        }
        public override XFItemClickResult GetClickResult()
        {
            _inSwipe = false;
            return XFItemClickResult.Nothing;
        }
        public override int GetHeight()
        {
            // The height is not cached; it is the larger of the icon size and the slider height
            // plus top and bottom padding. For example, an icon of 32, a slider of 40 and padding
            // of 11 and 12 give 63.
            int toggleHeight = _iconSize;

            if (_slider != null)
                toggleHeight = _iconSize > _slider.GetHeight() ? _iconSize : _slider.GetHeight();

            int height = toggleHeight + Style.PaddingTop + Style.PaddingBottom;

            if (Buffer == null)
                Buffer = XFBitmapFactory.GetBitmap(GetWidth(false), height);

            return height;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            if (_displaySelected)
                base.ItemPaint(g, x, y);
            else
            {
                // The background is drawn at 0,0 while the borders use x,y.
                g.DrawBackground(this, Style, 0, 0, GetWidth(false), GetHeight());
                XFControlUtils.DrawBorders(Style, g, x, y, GetWidth(), GetHeight());
            }

            int width = GetWidth();
            int nextX = Style.PaddingLeft + x;
            int nextY = y;
            
            Rectangle sliderRec = new Rectangle();
            if (_slider != null)
                sliderRec = _slider.ItemRectangle;

            //Icon Width
            if (!String.IsNullOrEmpty(Icon)) nextX += _iconSize + Style.PaddingLeft;

            Size textStringSize = new Size();
            string mainText = MainText;
            if (!String.IsNullOrEmpty(MainText))
            {
                // Only the painted title is shortened; MainText keeps its whole text for a wider
                // item.
                textStringSize = XFControlUtils.GetEllipsisStringMeasure(width - nextX - Style.PaddingRight, MainText, Style.TextFont);
                mainText = XFControlUtils.EllipsisWord(width - nextX - Style.PaddingRight, MainText, Style.TextFont);
            }

            // Centres the title: half the row height minus half the text height, for example 60
            // and 12 give 24 above y.
            int textY = (GetHeight() >> 1) - (textStringSize.Height >> 1) + y;

            if (!String.IsNullOrEmpty(_percentText))
            {
                // The title sits just above the middle and the percent just below it. With height
                // 60, title height 12 and y = 0, the title goes at 15 and the percent at 33.
                textY = (GetHeight() / 2) - 3 - textStringSize.Height + y;
                nextY = (GetHeight() / 2) + 3 + y;
            }


            // Selected colours are used only when the item is selected and no drag is under way.
            if (State == XFItemState.Selected && _displaySelected)
            {
                if (!String.IsNullOrEmpty(MainText))
                    using (SolidBrush brush = new SolidBrush(Style.SelectedTextColor))
                    {
                        g.DrawString(mainText, Style.SelectedTextFont, brush, nextX, textY);
                    }
                if (!String.IsNullOrEmpty(_percentText))
                    using (SolidBrush brush = new SolidBrush(Style.SelectedSecondaryTextColor))
                    {
                        g.DrawString(_percentText, Style.SelectedSecondaryTextFont, brush, nextX, nextY);
                    }
            }
            else
            {
                if (!String.IsNullOrEmpty(MainText))
                    using (SolidBrush brush = new SolidBrush(Style.TextColor))
                    {
                        g.DrawString(mainText, Style.TextFont, brush, nextX, textY);
                    }
                if (!String.IsNullOrEmpty(_percentText))
                    using (SolidBrush brush = new SolidBrush(Style.SecondaryTextColor))
                    {
                        g.DrawString(_percentText, Style.SecondaryTextFont, brush, nextX, nextY);
                    }
            }

            if (sliderRec.Width != 0)
            {
                // The slider is placed against the right edge, leaving the right padding after it.
                // With width 240, slider width 100 and PaddingRight 16, it starts at x = 124, and
                // x is not added.
                width -= sliderRec.Width + Style.PaddingRight;
                // The slider's top leaves the bottom padding below it.
                int sliderY = GetHeight() - (sliderRec.Height + Style.PaddingBottom) + y;

                if (_slider != null) _slider.ItemPaint(g, width, sliderY);
            }

            if (!String.IsNullOrEmpty(Icon))
                DrawUI(Icon, g, new Rectangle(Style.PaddingLeft, Style.PaddingTop + y, _iconSize, _iconSize));
        }


        #region Input Events
        public override void Dispose()
        {
            base.Dispose();
            // The owned slider is disposed after the base.
            if (_slider != null) _slider.Dispose();
        }
        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);

            // Down and move both go through MoveDot, so a press on the dot starts moving it at
            // once.
            MoveDot(x, y);
        }
        public override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);
            MoveDot(x, y);
        }
        public override void OnMouseUp()
        {
            base.OnMouseUp();
            _inSwipe = false;
        }
        public override void OnBlur()
        {
            base.OnBlur();
            _inSwipe = false;
        }

        /// <summary>
        /// A swipe only ends the drag; the slider value is left as it is.
        /// </summary>
        public void Swipe(Point start, Point end)
        {
            _inSwipe = false;
        }

        private void MoveDot(int x, int y)
        {
            Rectangle sliderRec = new Rectangle();
            int width = GetWidth();

            if (_slider != null)
                sliderRec = _slider.ItemRectangle;

            // Repeats ItemPaint's placement without y so item-relative input can be turned into
            // slider-relative input. With width 240, a 100×30 slider, right padding 16, bottom
            // padding 12 and height 63, the slider origin is (124, 21), and a touch at (150, 30)
            // becomes (26, 9).
            width -= sliderRec.Width + Style.PaddingRight;
            int sliderY = GetHeight() - (sliderRec.Height + Style.PaddingBottom);

            int dotX = x - width;
            int dotY = y - sliderY;
            
            if (_slider != null)
            if (_inSwipe || _slider.OnDot(dotX, dotY))
            {

                // List swipes are turned off only on the first drag step, while _displaySelected
                // is still true.
                if (_displaySelected && Parent is XFControls.XFPanels.XFPanelList)
                    ((XFControls.XFPanels.XFPanelList)Parent).PanelReceiveSwipe = false;

                _displaySelected = false;
                _slider.OnMouseMove(dotX, dotY);
                Invalidate(true, ThreadPriority.Normal);
                _inSwipe = true;
            }
            else
                _displaySelected = true;
        }
        #endregion
    }
}
