/*
 * Holds the look of an item in private fields that are written only through Set, which stores the
 * value and raises PropertyChanged. The selected and secondary fonts and colours are left unset by
 * default and fall back when read: the selected and secondary ones fall back to the main text
 * ones, and the selected secondary ones fall back to the secondary ones. Because the fallbacks are
 * worked out on each read, a later change to the main font or colour also shows in every variant
 * still unset. Dispose frees the fonts held in the fields and drops the handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace XFControls.XFPanels.XFPanelItems
{
    /// <summary>
    /// How an item looks: fonts, colours, paddings, borders and skin images, for its normal and
    /// its selected state. An empty colour or image name is not drawn. Every change raises
    /// PropertyChanged.
    /// </summary>
    public class XFItemStyle : IDisposable
    {
        /// <summary>
        /// The only font created here; the other three font fields stay null until set, which is
        /// what makes their getters fall back.
        /// </summary>
        private Font _textFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
        private Font _selectedTextFont, _secondaryTextFont, _selectedSecondaryTextFont;
        private Color _textColor = Color.Black;
        private Color _selectedTextColor, _secondaryTextColor, _selectedSecondaryTextColor;
        private Color _backgroundColor, _selectedBackgroundColor, _borderBottomColor, _borderTopColor;
        private DashStyle _dashStyleBottom, _dashStyleTop;
        private string _backgroundImageString, _selectedBackgroundImageString;
        /// <summary>
        /// Defaults to Stretch; the text alignment keeps its enum's zero value.
        /// </summary>
        private XFItemBackgroundAlign _selectedBackgroundAlign = XFItemBackgroundAlign.Stretch;
        private XFItemTextAlign _textAlign;
        private int _paddingLeft, _paddingRight, _paddingTop, _paddingBottom;

        public event EventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on every assignment, even when the value equals the old one, and
        /// handlers get no property name, so they must treat any change as touching the whole
        /// style.
        /// </summary>
        private void Set<T>(ref T field, T value)
        {
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets all four paddings.
        /// </summary>
        public int Padding
        {
            set
            {
                // Three paddings are written directly and only the last goes through Set, so
                // setting Padding raises one event instead of four.
                _paddingLeft = _paddingRight = _paddingTop = value;
                Set(ref _paddingBottom, value);
            }
        }

        public int PaddingLeft { get { return _paddingLeft; } set { Set(ref _paddingLeft, value); } }
        public int PaddingRight { get { return _paddingRight; } set { Set(ref _paddingRight, value); } }
        public int PaddingTop { get { return _paddingTop; } set { Set(ref _paddingTop, value); } }
        public int PaddingBottom { get { return _paddingBottom; } set { Set(ref _paddingBottom, value); } }

        /// <summary>
        /// The other fonts fall back to this one when they are not set.
        /// </summary>
        public Font TextFont { get { return _textFont; } set { Set(ref _textFont, value); } }
        /// <summary>
        /// Setting null restores the fallback; a set font is returned as is.
        /// </summary>
        public Font SelectedTextFont { get { return _selectedTextFont ?? TextFont; } set { Set(ref _selectedTextFont, value); } }
        public Font SecondaryTextFont { get { return _secondaryTextFont ?? TextFont; } set { Set(ref _secondaryTextFont, value); } }
        /// <summary>
        /// Falls back through SecondaryTextFont, so with neither set the result is TextFont.
        /// </summary>
        public Font SelectedSecondaryTextFont { get { return _selectedSecondaryTextFont ?? SecondaryTextFont; } set { Set(ref _selectedSecondaryTextFont, value); } }

        public Color TextColor { get { return _textColor; } set { Set(ref _textColor, value); } }
        /// <summary>
        /// An empty colour counts as unset, so assigning Color.Empty restores the fallback, while
        /// any other colour, Transparent included, is used as given.
        /// </summary>
        public Color SelectedTextColor { get { return _selectedTextColor.IsEmpty ? TextColor : _selectedTextColor; } set { Set(ref _selectedTextColor, value); } }
        public Color SecondaryTextColor { get { return _secondaryTextColor.IsEmpty ? TextColor : _secondaryTextColor; } set { Set(ref _secondaryTextColor, value); } }
        public Color SelectedSecondaryTextColor { get { return _selectedSecondaryTextColor.IsEmpty ? SecondaryTextColor : _selectedSecondaryTextColor; } set { Set(ref _selectedSecondaryTextColor, value); } }

        /// <summary>
        /// Background and border colours have no fallback; they start empty and are then not drawn.
        /// </summary>
        public Color BackgroundColor { get { return _backgroundColor; } set { Set(ref _backgroundColor, value); } }
        public Color SelectedBackgroundColor { get { return _selectedBackgroundColor; } set { Set(ref _selectedBackgroundColor, value); } }
        public Color BorderBottomColor { get { return _borderBottomColor; } set { Set(ref _borderBottomColor, value); } }
        public Color BorderTopColor { get { return _borderTopColor; } set { Set(ref _borderTopColor, value); } }
        public DashStyle DashStyleBottom { get { return _dashStyleBottom; } set { Set(ref _dashStyleBottom, value); } }
        public DashStyle DashStyleTop { get { return _dashStyleTop; } set { Set(ref _dashStyleTop, value); } }

        /// <summary>
        /// Skin image keys drawn behind the item, normally and when selected.
        /// </summary>
        public string BackgroundImageString { get { return _backgroundImageString; } set { Set(ref _backgroundImageString, value); } }
        public string SelectedBackgroundImageString { get { return _selectedBackgroundImageString; } set { Set(ref _selectedBackgroundImageString, value); } }
        public XFItemBackgroundAlign SelectedBackgroundAlign { get { return _selectedBackgroundAlign; } set { Set(ref _selectedBackgroundAlign, value); } }
        public XFItemTextAlign TextAlign { get { return _textAlign; } set { Set(ref _textAlign, value); } }

        public void Dispose()
        {
            // Each non-null font field is disposed, including fonts handed in through the setters,
            // so the style takes them over.
            foreach (Font f in new[] { _textFont, _selectedTextFont, _secondaryTextFont, _selectedSecondaryTextFont })
                if (f != null)
                    f.Dispose();
            // Clearing the event drops every handler, so the style no longer holds its
            // subscribers.
            PropertyChanged = null;
        }
    }
}
