/*
 * Draws filled rounded rectangles, bordered ones, and ones filled with a vertical gradient or an
 * image. The solid shape is built from two overlapping bands plus a circle or a square at each
 * corner. A border comes from drawing the border colour at full size, then the fill colour inset
 * by the border width with a smaller radius. The gradient and image variants compose in bitmaps
 * from XFBitmapFactory and use Color.Green as a colour key, so a green shape stamped over the fill
 * lets the fill show only inside it.
 */
using System;
using System.Xml.Linq;
using System.Drawing.Imaging;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;
using XFControls;

namespace XFControls.Utils
{
  public static partial class XFGraphicExtensions
  {
    /// <summary>
    /// The bitmap starts green, gets the full shape in color, then an inset shape in green, and
    /// every green pixel is keyed out when the bitmap is drawn to g. With rec 100x40 and
    /// borderWidth 2, the inset is (2,2,96,36) with the radius reduced by 2. That leaves a 2-pixel
    /// ring, and the green outside the rounded corners also stays transparent.
    /// </summary>
    public static void DrawRoundedBorder(this Graphics g, Color color, Rectangle rec, int radius, int borderWidth, RoundedCorners corners)
    {
      using (Bitmap bitmap = XFBitmapFactory.GetBitmap(rec.Width, rec.Height))
      {
        using (Graphics b = Graphics.FromImage(bitmap))
        {
          Rectangle r = new Rectangle(0, 0, rec.Width, rec.Height);
          b.Clear(Color.Green);

          DrawRoundedRectangle(b, color, r, radius, corners);

          r.Height -= borderWidth << 1;
          r.Width -= borderWidth << 1;
          r.X += borderWidth;
          r.Y += borderWidth;

          DrawRoundedRectangle(b, Color.Green, r, radius - borderWidth, corners);

          ImageAttributes imgAttribs = new ImageAttributes();
          imgAttribs.SetColorKey(Color.Green, Color.Green);

          g.DrawImage(bitmap,
            rec, // Destination Paramters
            0, 0, bitmap.Width, bitmap.Height, // Source Parameters
            GraphicsUnit.Pixel, imgAttribs);
        }
      }
    }

    /// <summary>
    /// Fills a horizontal band inset top and bottom by radius and a vertical band inset left and
    /// right by radius. Each corner is then covered by a circle of the diameter when its flag is
    /// set, or by a square otherwise. With rec (0,0,100,40) and radius 5, the bands are
    /// (0,5,100,30) and (5,0,90,40), and the right and bottom corner squares start at 100-11=89 and
    /// 40-11=29.
    /// </summary>
    public static void DrawRoundedRectangle(this Graphics g, Color color, Rectangle rec, int radius, RoundedCorners corners)
    {
      using (SolidBrush brush = new SolidBrush(color))
      {
        int x = rec.X;
        int y = rec.Y;

        int diameter = radius * 2;
        Rectangle horizontal = new Rectangle(x, y + radius, rec.Width, rec.Height - diameter);
        Rectangle vertical = new Rectangle(x + radius, y, rec.Width - diameter, rec.Height);

        g.FillRectangle(brush, horizontal);
        g.FillRectangle(brush, vertical);

        // Each test needs the whole flag bit, so RoundedCorners.All, whose value contains every
        // corner bit, rounds all four corners.
        if ((corners & RoundedCorners.TopLeft) == RoundedCorners.TopLeft)
          g.FillEllipse(brush, x, y, diameter, diameter);
        else
          g.FillRectangle(brush, x, y, diameter, diameter);

        if ((corners & RoundedCorners.TopRight) == RoundedCorners.TopRight)
          g.FillEllipse(brush, x + rec.Width - (diameter + 1), y, diameter, diameter);
        else
          g.FillRectangle(brush, x + rec.Width - (diameter + 1), y, diameter, diameter);

        if ((corners & RoundedCorners.BottomLeft) == RoundedCorners.BottomLeft)
          g.FillEllipse(brush, x, y + rec.Height - (diameter + 1), diameter, diameter);
        else
          g.FillRectangle(brush, x, y + rec.Height - (diameter + 1), diameter, diameter);

        if ((corners & RoundedCorners.BottomRight) == RoundedCorners.BottomRight)
          g.FillEllipse(brush, x + rec.Width - (diameter + 1),
                                   y + rec.Height - (diameter + 1),
                    diameter, diameter);
        else
          g.FillRectangle(brush, x + rec.Width - (diameter + 1), y + rec.Height - (diameter + 1), diameter, diameter);
      }
    }

    public static void DrawRoundedRectangle(this Graphics g, Color color, Rectangle rec, int radius)
    {
      g.DrawRoundedRectangle(color, rec, radius, RoundedCorners.All);
    }

    public static void DrawRoundedRectangleBorder(this Graphics g, Color color, Color bColor, Rectangle rec, int radius, int borderWidth, RoundedCorners corners)
    {
      // The border colour covers the full shape first. The fill drawn on top is shrunk by
      // borderWidth on every side and its radius is reduced to match, which leaves a bColor ring
      // borderWidth wide.
      g.DrawRoundedRectangle(bColor, rec, radius, corners);
      // With a zero border, the fill color covers the whole shape.
      if (borderWidth == 0) { g.DrawRoundedRectangle(color, rec, radius, corners); return; }
      rec.Height -= borderWidth * 2;
      rec.Width -= borderWidth * 2;
      rec.X += borderWidth;
      rec.Y += borderWidth;

      g.DrawRoundedRectangle(color, rec, radius - borderWidth, corners);
    }

    public static void DrawRoundedRectangleBorder(this Graphics g, Color color, Color bColor, Rectangle rec, int radius, int borderWidth)
    {
      g.DrawRoundedRectangleBorder(color, bColor, rec, radius, borderWidth, RoundedCorners.All);
    }

    /// <summary>
    /// Uses a zero border, so the white border color is covered by the gradient's shape.
    /// </summary>
    public static void DrawRoundedRectangleGradiantFill(this Graphics g, Color start, Color end, Rectangle rec, int radius, RoundedCorners corners)
    {
      g.DrawRoundedRectangleBorderGradiantFill(start, end, Color.White, rec, radius, 0, corners);
    }

    public static void DrawRoundedRectangleGradiantFill(this Graphics g, Color start, Color end, Rectangle rec, int radius)
    {
      g.DrawRoundedRectangleBorderGradiantFill(start, end, Color.White, rec, radius, 0);
    }

    /// <summary>
    /// Fills bitmap with a vertical gradient from start to end, then builds a mask in bitmap2: a
    /// white background with the rounded shape on it, green inside and bColor on the border.
    /// Drawing the mask onto bitmap with green keyed out keeps the gradient inside the shape,
    /// paints white outside the corners and paints bColor on the border. The result goes to
    /// XFControlUtils.DrawAlphaFirstPix with rec as the destination and r as the source.
    /// </summary>
    public static void DrawRoundedRectangleBorderGradiantFill(this Graphics g, Color start, Color end, Color bColor, Rectangle rec, int radius, int borderWidth, RoundedCorners corners)
    {
      using (Bitmap bitmap = XFBitmapFactory.GetBitmap(rec.Width, rec.Height))
        using (Graphics b = Graphics.FromImage(bitmap))
        {
          using (Bitmap bitmap2 = XFBitmapFactory.GetBitmap(rec.Width, rec.Height))
          using (Graphics g2 = Graphics.FromImage(bitmap2))
          {
            Rectangle r = new Rectangle(0, 0, rec.Width, rec.Height);
            XFControlUtils.GradientFill(b, r, start, end, GradientFillDirection.Vertical);
            g2.Clear(Color.White);
            g2.DrawRoundedRectangleBorder(Color.Green, bColor, r, radius, borderWidth, corners);
            ImageAttributes imgAttribs = new ImageAttributes();
            imgAttribs.SetColorKey(Color.Green, Color.Green);
            b.DrawImage(bitmap2,
              r, // Destination Paramters
              0, 0, r.Width, r.Height, // Source Parameters
              GraphicsUnit.Pixel, imgAttribs);
            XFControlUtils.DrawAlphaFirstPix(g, bitmap, rec, r);
          }
        }
    }

    public static void DrawRoundedRectangleBorderGradiantFill(this Graphics g, Color start, Color end, Color bColor, Rectangle rec, int radius, int borderWidth)
    {
      g.DrawRoundedRectangleBorderGradiantFill(start, end, bColor, rec, radius, borderWidth, RoundedCorners.All);
    }

    /// <summary>
    /// Uses the same composition as the gradient variant, except that the fill is the image named
    /// by Uri. XFGraphics.DrawUIAlphaChannel draws that image at the bitmap's full size over a
    /// white background.
    /// </summary>
    public static void DrawRoundedRectangleBorderImageFill(this Graphics g, object sender, string Uri, Color bColor,
      Rectangle rec, int radius, int borderWidth, RoundedCorners corners)
    {
      using (Bitmap bitmap = XFBitmapFactory.GetBitmap(rec.Width, rec.Height))
        using (Graphics b = Graphics.FromImage(bitmap))
        {
          using (Bitmap bitmap2 = XFBitmapFactory.GetBitmap(rec.Width, rec.Height))
          using (Graphics g2 = Graphics.FromImage(bitmap2))
          {
            b.Clear(Color.White);
            Rectangle r = new Rectangle(0, 0, rec.Width, rec.Height);
            XFGraphics.DrawUIAlphaChannel(b, sender, Uri, r);
            g2.Clear(Color.White);
            g2.DrawRoundedRectangleBorder(Color.Green, bColor, r, radius, borderWidth, corners);
            ImageAttributes imgAttribs = new ImageAttributes();
            imgAttribs.SetColorKey(Color.Green, Color.Green);
            b.DrawImage(bitmap2,
              r, // Destination Paramters
              0, 0, r.Width, r.Height, // Source Parameters
              GraphicsUnit.Pixel, imgAttribs);
            XFControlUtils.DrawAlphaFirstPix(g, bitmap, rec, r);
          }
        }
    }

  }
}
