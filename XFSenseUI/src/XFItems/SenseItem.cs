/*
 * A list item with main text, secondary text and an optional icon. The constructor sets its style,
 * and the style is rebuilt at paint time if it has become null. Its height comes from CalcRecs(0)
 * and is cached while it is positive; hidden items report zero. A click runs OnClick and returns
 * the settable ClickResults.
 */
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;

namespace XFSenseUI.XFItems
{
    public class SenseItem : SenseItemBase
    {
        /// <summary>
        /// Returned by every click after OnClick runs; defaults to Idle.
        /// </summary>
        public XFItemClickResult ClickResults = XFItemClickResult.Idle;
        /// <summary>
        /// -1 until the first measure. The cache is reused only while it is above zero, so a zero
        /// result is measured again on every call.
        /// </summary>
        int _height = -1;

        public SenseItem()
        {
            ItemType = XFItemType.Fixed;

            SetupStyle();
        }

        void SetupStyle()
        {
            Style = new XFItemStyle()
            {
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                DashStyleBottom = System.Drawing.Drawing2D.DashStyle.Dash,
                TextColor = Color.Black,
                TextFont = new Font(FontFamily.GenericSansSerif, 8),
                SelectedTextFont = new Font(FontFamily.GenericSansSerif, 8),
                SecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7),
                SelectedSecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7),
                SelectedBackgroundImageString = "item-select-background",
                SecondaryTextColor = Color.FromArgb(57, 52, 57),
                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(43,36,43),
                SelectedSecondaryTextColor = Color.FromArgb(182,178,182),
                Padding = 11,
                PaddingBottom = 12,
                PaddingLeft = 10,
                PaddingRight = 16
            };
        }

        public override XFItemClickResult GetClickResult()
        {
            OnClick();
            return ClickResults;
        }

        public override int GetHeight()
        {
            // Hidden items report zero without touching the cache, so they measure again once
            // shown.
            if (!Visible)
                return 0;

            if (_height > 0)
                return _height;

            _height = CalcRecs(0);
 

            return _height;
        }


        public override void ItemPaint(Graphics g, int x, int y)
        {
            if(Style == null)
                SetupStyle();

            base.ItemPaint(g, x, y);


            // false selects the main text's font and colour, true the secondary text's.
            Font MainFont = getCurrentFont(false),
                 SecondaryFont = getCurrentFont(true);
            Color MainColor = getCurrentFontColor(false),
                SecondaryColor = getCurrentFontColor(true);



            // _mRec and _sRec are relative to the item's top; adding y moves them to the paint
            // position.
            Rectangle mrec = _mRec;
            mrec.Y += y;

            Rectangle srec = _sRec;
            srec.Y += y;



            if(!string.IsNullOrEmpty(MainText))
                g.DrawString(MainText, mrec, Style, MainFont, MainColor);
            if(!string.IsNullOrEmpty(SecondaryText))
                g.DrawString(SecondaryText, srec, Style, SecondaryFont, SecondaryColor);

            // The icon is a square of _iconSize placed at the left and top padding.
            if (!string.IsNullOrEmpty(Icon)&&Style!=null)
                DrawUI(Icon, g, new Rectangle(Style.PaddingLeft, Style.PaddingTop+y, _iconSize, _iconSize));



        }



        public override string ToString()
        {
            // Never returns null, even when MainText is null.
            if (!string.IsNullOrEmpty(MainText))
                return MainText;
            return "";
        }
        
        
    }
}
