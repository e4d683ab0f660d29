/*
 * Base for Sense list rows. A row has an optional icon, a main text and a secondary text. CalcRecs
 * lays the two texts out beside the icon and returns the row height.
 */
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;

namespace XFSenseUI.XFItems
{
    public class SenseItemBase : XFItemBase
    {
        #region Fields

        protected const int _textSpace = 3;

        #region IconSize
        /// <summary>
        /// Icon edge length; 25 when the unrotated screen resolution is VGA.
        /// </summary>
        protected readonly int _iconSize = 50;
        #endregion

        /// <summary>
        /// Main and secondary text rectangles filled by CalcRecs for painting.
        /// </summary>
        protected Rectangle _mRec;
        protected Rectangle _sRec;

        #endregion

        #region Properties

        public string Icon { get; set; }

        public string MainText { get; set; }

        public string SecondaryText { get; set; }

        public bool MultiLine { get; set; }
        #endregion

        #region Constructor
        public SenseItemBase()
        {
            if (XFGraphics.GetScreenResolutionNotRotated() == XFControls.Utils.ScreenResolution.VGA)
                _iconSize = 25;
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Text starts at left padding plus rightPadding, and also past the icon plus another left
        /// padding when Icon is set. Its width is the item width minus rightPadding, that start and
        /// the right padding. When MultiLine is off, the texts are cut with an ellipsis and stored
        /// back. Example: paddings 11 top and 12 bottom, main text 12 high, secondary 10 high:
        /// 11+12+3+10+12 = 48, under the minimum 50+11+12 = 73, so 73 is returned.
        /// </summary>
        protected int CalcRecs(int rightPadding)
        {
            int minHeight = _iconSize + Style.PaddingBottom + Style.PaddingTop;
            int height = Style.PaddingTop;
            int cw = GetWidth() - rightPadding;

            int l = Style.PaddingLeft + rightPadding;
            if (!string.IsNullOrEmpty(Icon))
                l += _iconSize + Style.PaddingLeft;

            if (!MultiLine)
            {
                MainText = XFControlUtils.EllipsisWord(cw - (l + Style.PaddingRight), MainText, Style.TextFont);
                if (!string.IsNullOrEmpty(SecondaryText))
                    SecondaryText = XFControlUtils.EllipsisWord(cw - (l + Style.PaddingRight), SecondaryText, Style.SecondaryTextFont);
            }

            Size s;

            if (!string.IsNullOrEmpty(MainText))
            {
                _mRec = new Rectangle(0, 0, cw - (l + Style.PaddingRight), 0);
                s = Style.TextFont.MeasureString(MainText, _mRec);
                _mRec.X = l;
                _mRec.Height = s.Height;
                _mRec.Y = height;
                height += s.Height;
            }

            if (!string.IsNullOrEmpty(SecondaryText))
            {
                _sRec = new Rectangle(rightPadding, 0, cw - (l + Style.PaddingRight), 0);
                s = Style.SecondaryTextFont.MeasureString(SecondaryText, _sRec);
                _sRec.X = l;
                _sRec.Height = s.Height;
                _sRec.Y = height + _textSpace;
                height += s.Height + _textSpace;
            }

            height += Style.PaddingBottom;

            return (height < minHeight ? minHeight : height);
        }
        #endregion
    }
}
