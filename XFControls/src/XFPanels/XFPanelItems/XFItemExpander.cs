/*
 * A panel item that stretches as the user drags and snaps back to its resting height on release.
 * SetHeight clamps the requested height, swaps between pre- and post-threshold text when Threshold
 * is crossed, and discards the cached Buffer so ItemPaint redraws at the new size. OnAdd hooks the
 * parent control's MouseUp. On release the handler raises ReleasePostThreshold if the threshold
 * was crossed, then shrinks the item step by step, pumping messages so each step paints. Dispose
 * unhooks the handler and drops subscribers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    /// <summary>
    /// Expander that snaps closed when release
    /// </summary>
    public class XFItemExpander : XFItemBase, IXFItemExpandable
    {
        #region Members
        /// <summary>
        /// Resting height the item snaps back to; the constructor halves it to 15 on QVGA screens,
        /// which a readonly field allows.
        /// </summary>
        private readonly int _min = 30;
        private int _height;
        private int _textHeight;
        private bool _metThreshold;

        public string Description;
        public string PreThresholdText;
        public string PostThresholdText;
        public int Threshold;
        public int Max;

        public bool Enabled = true;

        /// <summary>
        /// Raised from the parent's MouseUp only while _metThreshold is set, before the collapse
        /// animation starts.
        /// </summary>
        public event EventHandler ReleasePostThreshold;
        #endregion

        #region Constructor
        public XFItemExpander()
        {
            Style = new XFItemStyle() { SelectedBackgroundAlign = XFItemBackgroundAlign.Center, BackgroundColor = Color.White, Padding = 25, PaddingBottom = 45, TextFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular) };
            ItemType = XFItemType.Display;
            if (XFGraphics.GetScreenResolutionNotRotated() == ScreenResolution.QVGA)
                _min /= 2;
            _height = _min;            
        }
        #endregion

        #region Paint Items
        public override void OnAdd()
        {
            base.OnAdd();
            // Added again, the item keeps one handler.
            ((Control)Parent).MouseUp -= new MouseEventHandler(Parent_MouseUp);
            ((Control)Parent).MouseUp += new MouseEventHandler(Parent_MouseUp);
        }

        void Parent_MouseUp(object sender, MouseEventArgs e)
        {
            if (!Enabled) return;
            //Event
            if (_metThreshold && ReleasePostThreshold != null)
                ReleasePostThreshold(this, new EventArgs());
            // The release ends the stretch: the next one has to cross the threshold again, and the
            // pre-threshold text is measured again at the next paint.
            _metThreshold = false;
            _textHeight = 0;

            // Each step removes half the excess over _min. With _height 130 and _min 30 the steps
            // go 80, 55, 43, 37, 34, 32, then the loop stops and the height snaps to 30. The +2
            // margin matters: an excess of 1 gives s = 0 and would loop forever.
            while (_height > _min + 2)
            {
                // DoEvents below can process a close of the parent, so the loop stops once the
                // parent is disposed.
                if (((Control)Parent).IsDisposed) return;
                int s = _height - _min;
                s = s / 2;
                _height = _height - s;
                
                // The cached rendering has the old height, so it is thrown away under its lock to
                // force a re-render.
                if (Buffer != null)
                {
                    lock (Buffer)
                    {
                        Buffer.Dispose();
                        Buffer = null;
                    }
                }

                Rendered = false;
                if (Parent is XFPanelList)((XFPanelList)Parent).Resize();
                ((Control)Parent).Invalidate();                
                // Runs synchronously on the UI thread; pumping messages lets the invalidate paint
                // before the next step, which produces the animation.
                Application.DoEvents();

            }
            _height = _min;
        }

        //Stretch
        public void SetHeight(int ammount)
        {
            if (!Enabled) return;
            // Values outside the range from _min to Max are clamped and return before the
            // threshold checks run.
            if (ammount > Max)
            {
                _height = Max;
                return;
            }

            if (ammount < _min)
            {
                _height = _min;
                return;
            }

            if (Style == null) return;
            Rectangle r = new Rectangle(0, 0, GetWidth() - (Style.PaddingLeft + Style.PaddingRight), 0);

            // Text is measured again only on a crossing. An amount exactly equal to Threshold
            // changes neither state.
            if (ammount > Threshold && !_metThreshold)
            {
                _textHeight = Style.TextFont.MeasureString(PostThresholdText, r).Height;
                _metThreshold = true;
            }

            if (ammount < Threshold && _metThreshold)
            {
                _textHeight = Style.TextFont.MeasureString(PreThresholdText, r).Height;
                _metThreshold = false;
            }

            _height = ammount;

            if (Buffer != null)
            {
                lock (Buffer)
                {
                    Buffer.Dispose();
                    Buffer = null;
                }
            }

            Rendered = false;
        }

        public override int GetHeight()
        {
            return _height;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);
            int refreshImageHeight = 12;
            int refreshImagePadding = 5;
            int refreshMinimumHeight = 25;

            Rectangle textRectangle = new Rectangle(0, 0, GetWidth() - (Style.PaddingLeft + Style.PaddingRight), 0);
            // Zero means not yet measured; the mouse-up handler resets it so the pre-threshold
            // text is measured again.
            if (_textHeight == 0) _textHeight = Style.TextFont.MeasureString(PreThresholdText, textRectangle).Height;

            // On QVGA the graphic's height becomes 12 and its padding 2.
            if (XFGraphics.GetScreenResolutionNotRotated() == ScreenResolution.QVGA)
            {
                refreshMinimumHeight /= 2;
                refreshImagePadding /= 2;
            }

            // The band sits at the bottom of the item: with _height 100 it starts at y 70 and is
            // 25 high.
            Rectangle refreshGraphic = new Rectangle(0, _height - refreshImagePadding - refreshMinimumHeight, GetWidth(), refreshMinimumHeight);
            // Anchored above the bottom padding so it moves with the stretch: _height 100, text 15
            // and PaddingBottom 45 give y 40.
            textRectangle = new Rectangle(Style.PaddingLeft, _height - (_textHeight + Style.PaddingBottom), GetWidth() - (Style.PaddingLeft + Style.PaddingRight), 0);

            if (string.IsNullOrEmpty(Description))
                DrawUI("refresh", g, refreshGraphic);
            else
            {
                g.DrawString(Description, refreshGraphic, Style);
            }
            // The label is chosen from _height against Threshold, while _textHeight follows
            // _metThreshold.
            g.DrawString(_height < Threshold ? PreThresholdText : PostThresholdText, textRectangle, Style);
        }
        #endregion


        #region Dispose
        public override void Dispose()
        {
            // Drops all subscribers so the released item holds no outside references.
            ReleasePostThreshold = null;
            if (Parent != null)
                ((Control)Parent).MouseUp -= new MouseEventHandler(Parent_MouseUp);
            base.Dispose();
        }
        #endregion
    }
    
}
