/*
 * Paints a header bar and routes taps on it to its end buttons. PanelPaint clears the bar, centres
 * the title, then paints each set button inset by the padding from its edge and vertically
 * centred. OnMouseUp acts only while the inherited state is Click, sets it back to Idle, and
 * clicks the left or right button by the tap's x position.
 */
using System.Drawing;
using System.Windows.Forms;
using XFControls.XFPanels.XFPanelItems;

namespace XFControls.XFPanels
{
    /// <summary>
    /// The bar above a panel container: a centred title with a button at each end (such as the
    /// back button). A tap at an end clicks that end's button.
    /// </summary>
    public class XFPanelHeader : XFPanelBase
    {
        /// <summary>
        /// Gap between a button and its edge; a button's tap zone is its width plus twice this, so
        /// a 40-wide left button answers taps with e.X below 50.
        /// </summary>
        private const int _padding = 5;
        private IXFButton _leftButton;
        private IXFButton _rightButton;

        public XFPanelContainer MainPanelContainer { get; set; }
        public string CenterText { get; set; }

        public IXFButton LeftButton
        {
            get { return _leftButton; }
            // Setting a button asks for a repaint, so the new button shows without waiting for
            // another change.
            set { _leftButton = value; Invalidate(); }
        }

        public IXFButton RightButton
        {
            get { return _rightButton; }
            set { _rightButton = value; Invalidate(); }
        }

        public XFPanelHeader()
        {
            BackColor = Color.FromArgb(59, 89, 152);
            ForeColor = Color.White;
        }

        public override void PanelPaint(Graphics g)
        {
            g.Clear(BackColor);
            if (!string.IsNullOrEmpty(CenterText))
                using (Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(ForeColor))
                {
                    SizeF size = g.MeasureString(CenterText, font);
                    // Centred on both axes: on a 240-wide bar a 100-wide title starts at x 70.
                    g.DrawString(CenterText, font, brush, (Width - size.Width) / 2, (Height - size.Height) / 2);
                }
            if (_leftButton != null)
                _leftButton.ButtonPaint(g, _padding, (Height - _leftButton.Height) / 2);
            if (_rightButton != null)
                _rightButton.ButtonPaint(g, Width - _rightButton.Width - _padding, (Height - _rightButton.Height) / 2);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_state == States.Click)
            {
                _state = States.Idle;
                // The left zone is tested first, so where the two zones overlap on a narrow bar
                // the left button wins.
                if (_leftButton != null && e.X < _leftButton.Width + 2 * _padding)
                    _leftButton.Click();
                else if (_rightButton != null && e.X > Width - _rightButton.Width - 2 * _padding)
                    _rightButton.Click();
            }
            // The base handler runs after the hit test, whether or not a button was clicked.
            base.OnMouseUp(e);
        }
    }
}
