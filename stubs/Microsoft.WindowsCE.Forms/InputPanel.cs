// Stand-in for the Windows Mobile soft input panel (SIP) of Microsoft.WindowsCE.Forms: there is
// no on-screen keyboard here, so it only keeps the state and geometry the device would report.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool _enabled;

        public event EventHandler EnabledChanged;

        public InputPanel()
        {
        }

        public InputPanel(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Whether the keyboard is shown; the change is raised only when it differs.</summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Windows Mobile's layout scaled from QVGA (k = screen width / 240): a taskbar and a menu
        /// bar of 26k each and a keyboard of 80k above the menu bar.
        /// </summary>
        private static int Scale(int qvga)
        {
            return qvga * Screen.PrimaryScreen.Bounds.Width / 240;
        }

        public Rectangle Bounds
        {
            get
            {
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                return new Rectangle(0, screen.Height - Scale(26) - Scale(80), screen.Width, Scale(80));
            }
        }

        public Rectangle VisibleDesktop
        {
            get
            {
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                int bottom = Enabled ? Bounds.Top : screen.Height;
                return new Rectangle(0, Scale(26), screen.Width, bottom - Scale(26));
            }
        }
    }
}
