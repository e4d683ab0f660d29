using System;
using System.Drawing;

namespace XFControls.XFPanels
{
    /// <summary>
    /// The thin bar at a panel's right edge showing which part of its content is in view.
    /// </summary>
    public class XFPanelScrollbar : IDisposable
    {
        private Rectangle _bar;

        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>The bar's right edge.</summary>
        public int xOffset { get; set; }
        public Color BarColor { get; set; }

        /// <summary>
        /// Sizes the bar as the view's share of the content and places it at the scroll offset.
        /// </summary>
        public void UpdatePanel(XFPanelBase panel)
        {
            int content = Math.Max(panel.Height, 1);
            int height = Math.Max(Height * Height / content, Width * 2);
            _bar = new Rectangle(xOffset - Width, -panel.VirtualLocation.Y * Height / content, Width, height);
        }

        public void PaintScroll(Graphics g)
        {
            using (SolidBrush brush = new SolidBrush(BarColor.IsEmpty ? Color.Gray : BarColor))
                g.FillRectangle(brush, _bar);
        }

        public void Dispose()
        {
        }
    }
}
