/*
 * A 16 by 16 check box painted by hand: every change of state goes through the Checked setter,
 * which repaints and raises CheckedChanged, and a tap toggles it through that same setter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XFItemControls
{
    /// <summary>
    /// A check box drawn as a white square that shows a tick while checked; a tap toggles it.
    /// </summary>
    public class XFCheckBox : UserControl
    {
        private bool _checked;

        public event EventHandler CheckedChanged;

        public XFCheckBox()
        {
            BackColor = Color.White;
            Size = new Size(16, 16);
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Assigning the value it already holds returns here, so there is neither a repaint
                // nor a CheckedChanged.
                if (_checked == value)
                    return;
                _checked = value;
                Invalidate();
                if (CheckedChanged != null)
                    CheckedChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Toggling before base.OnClick means Click handlers already see the new state.
            Checked = !Checked;
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            using (Pen border = new Pen(Color.FromArgb(59, 89, 150)))
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
            if (!_checked)
                return;
            // At 16 by 16 the pen is 2 wide and the tick runs through (3,8), (6,12) and (12,4).
            using (Pen tick = new Pen(Color.Black, Math.Max(2, Width / 8)))
                e.Graphics.DrawLines(tick, new[] { new Point(Width / 5, Height / 2), new Point(Width * 2 / 5, Height * 3 / 4), new Point(Width * 4 / 5, Height / 4) });
        }
    }
}
