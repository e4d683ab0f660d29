/*
 * Draws a row of page-indicator dots centred across the primary screen's working width, with the
 * current page shown larger and black. Draw lays out one slot per page. DrawUI can replace the
 * first or last slot with an embedded image loaded by resource name.
 */
using System.Drawing;
using System.IO;
using XFControls.Utils;
using System.Windows.Forms;

namespace XFControls.XFPanels
{
    /// <summary>
    /// Will draw the bottom of main page homepage:
    /// |  N  |  N  |  N  |  N  |  N  |  N  |
    /// </summary>
    public class XFPanelIconBottom
    {
        #region Click

        /// <summary>
        /// Pixel sizes: each slot advances by diameter + padding, which is 22 with these values.
        /// </summary>
        int padding = 16, diameter = 6;
        private bool _magnifyingGlass;
        /// <summary>
        /// Determines the first item (left) on the bottom will show a magnifying glass instead of a number
        /// </summary>
        public bool MagnifyingGlass
        {
            get { return _magnifyingGlass; }
            set { _magnifyingGlass = value; }
        }

        private bool _album;
        /// <summary>
        /// Determines the last item will be paint as a Album icon.
        /// </summary>
        public bool Album
        {
            get { return _album; }
            set { _album = value; }
        }
        public void Draw(Graphics g, int y, int height, int page, int pages)
        {
            int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
            // Horizontal centre of the working area, and vertical middle of the band from y to y +
            // height.
            Point c = new Point(screenWidth >> 1, y + (height >> 1));  //center
            int middle = pages >> 1;

            int x = c.X; //start
            // Odd count: the middle dot straddles the centre. For example, with 5 pages, middle is
            // 2 and x = c.X - 2*22 - 3 = c.X - 47, so the third dot spans c.X-3 to c.X+3.
            if (pages % 2 != 0)
            {
                x -= middle * (padding + diameter);
                x -= diameter >> 1;
            }
            else
            {
                // Even count: the centre falls in the gap between two dots. For example, with 4
                // pages, x = c.X - 22 - 14 = c.X - 36, so dots end at c.X-8 and start at c.X+8.
                x -= (middle - 1) * (padding + diameter);
                x -= (padding >> 1) + diameter;
            }

            for (int i = 0; i < pages; i++)
            {
                Rectangle rec = new Rectangle(x, c.Y, diameter, diameter);
                x += diameter + padding;
                Color clr = Color.Gray;
                if (i == page)
                {
                    // The selected slot grows 2 pixels on every side and stays centred on the same
                    // point.
                    rec.X -= 2;
                    rec.Y -= 2;
                    rec.Height += 4;
                    rec.Width += 4;

                    clr = Color.Black;
                }

                // Icons replace only the first or last slot and pick a "_selected" variant when
                // that slot is the current page.
                if (i == 0 && MagnifyingGlass)
                    DrawUI(i == page ? "magnifying_glass_selected" : "magnifying_glass", g, rec, true);
                else if (i == pages - 1 && Album)
                    DrawUI(i == page ? "album_selected" : "album", g, rec, true);
                else
                    using (SolidBrush sb = new SolidBrush(clr))
                        g.FillEllipse(sb, rec);
            }
        }

        public void DrawUI(string uri, Graphics g, Rectangle rec, bool maintainImgRatio)
        {
            // The image is drawn at the rectangle's top-left corner, lifted 2 pixels. Nothing is
            // drawn if the resource is missing.
            rec.Y -= 2;
            MemoryStream ms = XFGraphics.GetMemoryAssembly(this, uri);

            if (ms == null)
                return;

            byte[] bytes = ms.GetBuffer();

            if (bytes == null)
                return;

            XFGraphics.DrawMemoryStream(g, rec.X, rec.Y, bytes);
        }

        #endregion

    }
}
