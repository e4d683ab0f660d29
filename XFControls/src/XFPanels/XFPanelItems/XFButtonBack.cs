/*
 * A fixed-size back button. When clicked inside a header, it re-enables sliding on the container's
 * main panel. It also drops the header's left button unless the left panel still has a back.
 */
using XFControls.Utils;
using System.Drawing;
using System.Windows.Forms;
using System;

namespace XFControls.XFPanels.XFPanelItems
{
    public class XFButtonBack : IXFButton
    {

        private int _height = 40;
        private int _width = 40;

        /// <summary>
        /// Size is fixed: assigning Width or Height throws NotSupportedException.
        /// </summary>
        public int Width { get { return _width; } set { throw new NotSupportedException(); } }
        public int Height { get { return _height; } set { throw new NotSupportedException(); } }

        public XFPanelBase Parent { get; set; }

        public void Click()
        {
            if (Clicked != null)
                Clicked(this, new System.EventArgs());
            if (Parent == null)
                return;
            if (Parent is XFPanelHeader)
            {
                XFPanelContainer con = ((XFPanelHeader)Parent).MainPanelContainer;
                con.MainPanel.EnableSlide();
                if (con.MainPanel.LeftPanel == null || !con.MainPanel.LeftPanel.HasBack)
                    con.SetHeaderLeftButton(null);
                con.MainPanel.Invalidate();
            }
        }

        public void ButtonPaint(System.Drawing.Graphics g, int x, int y)
        {
            // Parent must be set before painting. The halving is stored, so it lasts: with a
            // 30-pixel parent, 40 becomes 20, and later paints compare against 20.
            if (Parent.Height < _height)
            {
                _width = _width / 2;
                _height = _height / 2;
            }
            XFGraphics.DrawUIAlphaChannel(this, "back", g, new Rectangle(x , y , _width, _height));
        }

        public event EventHandler Clicked;
    }
}
