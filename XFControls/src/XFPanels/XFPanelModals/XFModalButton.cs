/*
 * Draws a text button for a modal panel and reports its size and the answer a tap gives. ItemPaint
 * measures the text with the Graphics object and fills a rectangle the size of the text plus
 * padding in the normal or selected background color. It then draws the text inside the padding
 * and caches that width and height. GetHeight and GetWidth return the cached size; when nothing is
 * cached they measure with the style font against the screen's working-area width.
 */
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using System;

namespace XFControls.XFPanels.XFPanelModals
{
    public class XFModalButton : IXFModelButton, IDisposable
    {
		public XFModalButton()
		{
			// White bold sans-serif text on a royal-blue background that turns black while
			// Selected is true.
			Style = new XFItemStyle
			{
				TextFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold),
				TextColor = Color.White,
                BackgroundColor = Color.RoyalBlue,
				SelectedBackgroundColor = Color.Black,
                Padding = 20
			};
		}
        /// <summary>
        /// Cached sizes that include padding, where zero means not yet measured; each paint
        /// overwrites them.
        /// </summary>
        int _height;
        int _width;

        public string Text { get; set; }
        public bool Selected { get; set; }
        public XFItemStyle Style { get; set; }

        public void ItemPaint(Graphics g, int x, int y)
        {
            SizeF size = g.MeasureString(Text, Style.TextFont);

            _width = (int)size.Width + Style.PaddingLeft + Style.PaddingRight;
            _height = (int)size.Height + Style.PaddingTop + Style.PaddingBottom;

            using (var backgroundBrush = new SolidBrush(Selected ? Style.SelectedBackgroundColor : Style.BackgroundColor)) { 
                g.FillRectangle(backgroundBrush, x, y, _width , _height);
            }
            using (var textBrush = new SolidBrush(Style.TextColor))
            {
                g.DrawString(Text, Style.TextFont, textBrush, (float)(x + Style.PaddingLeft),(float)(y + Style.PaddingTop));
            }
        }

        public int GetHeight()
        {
            if (_height > 0) return _height;

            // The measuring rectangle is as wide as the primary screen's working area, which
            // bounds the text width.
            var textSize = Style.TextFont.MeasureString(Text, new Rectangle(0,0, Screen.PrimaryScreen.WorkingArea.Width, 0));

            _width = textSize.Width + Style.PaddingLeft + Style.PaddingRight;
            _height = textSize.Height + Style.PaddingTop + Style.PaddingBottom;
            
            // The cache has just been filled, so this call returns _height at its first check.
            return GetHeight();
        }

        public void ResetHeight()
        {
            // Only the height is cleared; the next GetHeight call measures again and so refreshes
            // the width as well.
            _height = 0;
        }

        public void Dispose()
        {
            // Force clean up
            if (Style != null)
                Style.Dispose();
        }

        /// <summary>
        /// What a tap on the button answers; the Yes, No and Cancel buttons each give their own.
        /// </summary>
        public virtual XFModalClickResult GetClickResult()
        {
            return XFModalClickResult.Cancel;
        }

        public int GetWidth()
        {
            if (_width > 0) return _width; 

            // When no height is cached yet, GetHeight measures and fills both values, and the
            // recursive call then returns _width.
            GetHeight();

            return GetWidth();
        }

    }
}
