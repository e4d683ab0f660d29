/*
 * A rounded push button drawn with a gradient and text, sized from its text plus padding. Pressing
 * an enabled button sets Control state and shifts the text. Release, blur or click clears that. A
 * click raises Clicked unless Disabled. Setting ButtonText, changing any Style property or asking
 * for the height remeasures the text, so size and text stay in step.
 */
using System;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using System.Drawing.Drawing2D;
using XFControls.Utils;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlButton : SenseControl
    {
        #region Events
        public event EventHandler Clicked;
        #endregion

        #region Fields
        /// <summary>
        /// Corner radius used by both rounded-rectangle draws; SetupStyle sets it to 7.
        /// </summary>
        public int CurveRadius;
        private string _buttonText;
        private bool _down;
        #endregion

        #region Properties
        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                _buttonText = value;
                // Style is null only before SetupStyle runs; the text constructor calls SetupStyle
                // first, so this setter already sizes from the text.
                if (Style != null)
                    ItemRectangle = GenerateSize(ButtonText, Style);
            }
        }

        public bool Disabled { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the given rectangle; with no text, GetHeight returns its height unchanged.
        /// </summary>
        public SenseControlButton(Rectangle size)
        {
            ItemRectangle = size;
            SetupStyle();
            ItemType = XFItemType.Control;
        }

        public SenseControlButton(string text)
        {
            SetupStyle();
            ButtonText = text;
            ItemRectangle = GenerateSize(text, Style);
            ItemType = XFItemType.Control;
        }

        #endregion

        #region Action Overrides
        /// <summary>
        /// Remeasures on every call when there is text, because GenerateSize wraps to the current
        /// item width; without text the existing rectangle stands.
        /// </summary>
        public override int GetHeight()
        {
            if (!string.IsNullOrEmpty(ButtonText))
                ItemRectangle = GenerateSize(ButtonText, Style);

            return ItemRectangle.Height;
        }

        /// <summary>
        /// Only clears the pressed flag; the size is remeasured in GetHeight anyway.
        /// </summary>
        public override void ResetHeight()
        {
            _down = false;
        }

        /// <summary>
        /// State is set to Normal first, so a disabled button never ends in Control state.
        /// </summary>
        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);
            State = XFItemState.Normal;
            if (!Disabled)
            {
                State = XFItemState.Control;
                _down = true;
            }
        }

        public override void OnMouseUp()
        {
            base.OnMouseUp();
            State = XFItemState.Normal;
            _down = false;
        }

        public override void OnBlur()
        {
            base.OnBlur();
            State = XFItemState.Normal;
            _down = false;
        }

        /// <summary>
        /// Pressed: the gradient colours swap and the text moves 2 right and 3 down. Disabled: only
        /// the border is drawn, with the text in the selected background colour.
        /// </summary>
        public override void ItemPaint(Graphics g, int x, int y)
        {
            Rectangle r = new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height);
            Color selected = Style.SelectedBackgroundColor;
            Color normal = Style.BackgroundColor;
            Color border = Style.BorderBottomColor;

            int xloc = x + Style.PaddingLeft + (_down ? 2 : 0);
            int yloc = y + Style.PaddingTop + (_down ? 3 : 0);

            if (!Disabled)
            {
                if (_down)
                    g.DrawRoundedRectangleBorderGradiantFill(selected, normal, border, r, CurveRadius, 1);
                else
                    g.DrawRoundedRectangleBorderGradiantFill(normal, selected, border, r, CurveRadius, 1);

                if (!string.IsNullOrEmpty(ButtonText))
                {
                    using (SolidBrush br = new SolidBrush(Style.TextColor))
                        g.DrawString(ButtonText, Style.TextFont, br, xloc, yloc);
                }
            }
            else
            {
                g.DrawRoundedRectangleBorder(normal, border, r, CurveRadius, 1);
                if (!string.IsNullOrEmpty(ButtonText))
                {
                    using (SolidBrush br = new SolidBrush(selected))
                        g.DrawString(ButtonText, Style.TextFont, br, xloc, yloc);
                }
            }
        }

        /// <summary>
        /// Always returns NoChange, so a click never opens a panel; the pressed look is cleared
        /// before Clicked runs.
        /// </summary>
        public override XFItemClickResult GetClickResult()
        {
            State = XFItemState.Normal;
            _down = false;

            if (Disabled)
                return XFItemClickResult.NoChange;

            if (Clicked != null)
                Clicked(this, new EventArgs());

            return XFItemClickResult.NoChange;
        }

        #endregion

        #region Controls
        private void SetupStyle()
        {
            Style = new XFItemStyle()
            {
                TextFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular),
                TextColor = Color.Black,
                DashStyleBottom = DashStyle.Solid,
                BorderBottomColor = Color.FromArgb(120, 120, 120),
                BackgroundColor = Color.FromArgb(240, 240, 240),
                SelectedBackgroundColor = Color.FromArgb(216,216,216),
                Padding = 5
            };

            // Any later Style change, such as a new font or padding, resizes the button to its
            // text.
            Style.PropertyChanged += (o, e) =>
                {
                    if (!string.IsNullOrEmpty(ButtonText))
                    ItemRectangle = GenerateSize(ButtonText, Style);
                };

            CurveRadius = 7;
        }

        /// <summary>
        /// Measures the text wrapped to the item width, then adds left and right padding to the
        /// width and top and bottom padding to the height. Example: text measured at 40 by 12 with
        /// every padding 5 gives a 50 by 22 rectangle at 0,0.
        /// </summary>
        private Rectangle GenerateSize(string text, XFItemStyle style)
        {
            Size s = Style.TextFont.MeasureString(text,new Rectangle(0,0,GetWidth(),0));
            return new Rectangle(0, 0, s.Width + style.PaddingLeft + style.PaddingRight, s.Height + style.PaddingTop + style.PaddingBottom);
        }
        #endregion

    }
}
