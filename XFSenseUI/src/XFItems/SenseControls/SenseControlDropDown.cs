/*
 * Draws the "dropdown" UI image at the given position and lays its Text over it, inset by the
 * style's left and top padding. Width and height are both read once from that image and cached in
 * ItemRectangle, so the first GetWidth or GetHeight call fills both.
 */
namespace XFSenseUI.XFItems.SenseControls
{
    using System;
    using System.Drawing;
    using XFControls.Utils;
    using XFControls.XFPanels.XFPanelItems;

    public class SenseControlDropDown : SenseControl
    {
        public string Text {get; set;}

        public SenseControlDropDown()
            :base()
        {
            Style = new XFItemStyle()
            {
                TextFont = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Regular),
                TextColor = Color.Black,
                Padding = 10,
            };
        }
        public override void OnBlur()
        {
        }

        public override int GetWidth()
        {
            // A zero width means the image size has not been read yet; after the first read, this
            // returns the cached width with no further lookup.
            if (ItemRectangle.Width != 0) return ItemRectangle.Width;

            ItemRectangle = XFGraphics.GetImageRec(this, "dropdown");
            return ItemRectangle.Width;
        }
        public override int GetHeight()
        {
            if (ItemRectangle.Height != 0) return ItemRectangle.Height;

            ItemRectangle = XFGraphics.GetImageRec(this, "dropdown");
            return ItemRectangle.Height;
        }

        public override void ItemPaint(System.Drawing.Graphics g, int x, int y)
        {
            // The image is drawn at whatever size ItemRectangle holds at paint time, so GetWidth
            // or GetHeight should have run first.
            Rectangle drawRec = new Rectangle(x, y, ItemRectangle.Width, ItemRectangle.Height);
            DrawUI("dropdown", g, drawRec, false);

            if (String.IsNullOrEmpty(Text))
                return;

            using (SolidBrush brush = new SolidBrush(Style.TextColor))
            {
                g.DrawString(
                    Text,
                    Style.TextFont,
                    brush,
                    new RectangleF(
                        Style.PaddingLeft + x,
                        Style.PaddingTop + y,
                        ItemRectangle.Width,
                        ItemRectangle.Height));
            }
        }
    }
}
