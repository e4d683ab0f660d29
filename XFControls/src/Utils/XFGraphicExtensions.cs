/*
 * Provides Graphics and Font extensions for measuring word-wrapped text through the native
 * DrawText call, drawing a file's shell icon, painting an item background and drawing aligned
 * text. To measure, the Font overload selects its font into a screen DC and delegates to the
 * Graphics overload, which runs DrawText with DT_CALCRECT on that context. The DrawString
 * overloads fill in colour, font and alignment from an XFItemStyle, and all of them end in the one
 * that draws. That last overload measures only when the target rectangle has zero height.
 */
using System;
using System.Runtime.InteropServices;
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
    private const int DT_CALCRECT = 0x00000400;
    private const int DT_WORDBREAK = 0x00000010;

    [DllImport("coredll.dll")]
    public static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("coredll.dll")]
    public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

    [DllImport("coredll.dll")]
    public static extern bool DeleteObject(IntPtr hObject);

    [DllImport("coredll.dll")]
    public static extern bool DeleteDC(IntPtr hdc);

    [DllImport("coredll.dll")]
    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

    [DllImport("coredll.dll")]
    public static extern bool DestroyIcon(IntPtr hIcon);

    [DllImport("coredll.dll")]
    private static extern int DrawText(IntPtr hdc, string lpStr, int nCount, ref Rect lpRect, int wFormat);

    /// <summary>
    /// The field order Left, Top, Right, Bottom matches the native RECT that DrawText reads and
    /// writes.
    /// </summary>
    public struct Rect
    {
      public Rect(Rectangle r)
      {
        Left = r.Left;
        Top = r.Top;
        Bottom = r.Bottom;
        Right = r.Right;
      }

      #region "Members"

      public int Left;
      public int Top;
      public int Right;
      public int Bottom;

      #endregion "Members"
    }

    public static Size MeasureString(this Font f, string text, Rectangle rect)
    {
      Size rtn;
      IntPtr hFont = f.ToHfont();
      IntPtr hdc = GetDC(IntPtr.Zero);
      using (Graphics g = Graphics.FromHdc(hdc))
      {
        IntPtr oldfont = SelectObject(hdc, hFont);
        rtn = g.MeasureString(text, rect); // Finally, we've set the context!
        // The old font is selected back before DeleteObject runs, so the font being deleted is no
        // longer selected into the DC.
        SelectObject(hdc, oldfont);
      }
      // A DC from GetDC goes back through ReleaseDC.
      ReleaseDC(IntPtr.Zero, hdc);
      DeleteObject(hFont);
      return rtn;
    }

    public static Size MeasureString(this Graphics gr, string text, Rectangle rect)
    {
      // Null or empty text measures as 0x0 without touching the DC.
      if (string.IsNullOrEmpty(text)) return new Size();
      Rect MeasureRect = new Rect(rect);
      IntPtr drawHDC = gr.GetHdc();

      // DT_CALCRECT makes DrawText compute the rectangle without drawing, and DT_WORDBREAK wraps
      // lines at the rectangle's width. DrawText then moves the right and bottom edges so the
      // rectangle fits the wrapped text.
      const int wFlags = (DT_CALCRECT | DT_WORDBREAK);
      DrawText(drawHDC, text, text.Length, ref MeasureRect, wFlags);
      gr.ReleaseHdc(drawHDC);

      return new Size(MeasureRect.Right - MeasureRect.Left, MeasureRect.Bottom - MeasureRect.Top);
    }

    /// <summary>
    /// These are bit flags. All (0x1F) also sets the 0x01 bit, which no corner uses, so it contains
    /// every corner flag.
    /// </summary>
    public enum RoundedCorners
    {
      None = 0x0,
      TopLeft = 0x02,
      TopRight = 0x04,
      BottomLeft = 0x08,
      BottomRight = 0x10,
      All = 0x1F
    }

    public static void DrawFileIcon(this Graphics g, String filePath, Rectangle rectangle)
    {
      SHFILEINFO fileinfo = new SHFILEINFO();
      uint flags = Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON;

      Win32.SHGetFileInfo(
          filePath,
          0,
          ref fileinfo,
          (uint)Marshal.SizeOf(fileinfo),
          flags);

      // A path whose icon cannot be looked up draws nothing.
      if (fileinfo.hIcon == IntPtr.Zero)
        return;
      // Icon.FromHandle takes the returned hIcon; the draw is at the rectangle's corner, at the
      // icon's own size. The caller owns the handle and destroys it after the draw.
      using (Icon icon = Icon.FromHandle(fileinfo.hIcon))
        g.DrawIcon(icon, rectangle.X, rectangle.Y);
      DestroyIcon(fileinfo.hIcon);
    }

    /// <summary>
    /// An item's unselected background: the style's colour, then its background image.
    /// </summary>
    public static void DrawBackground(this Graphics g, IXFItem item, XFItemStyle style, int x, int y, int width, int height)
    {
      if (style.BackgroundColor != Color.Empty)
        using (SolidBrush brush = new SolidBrush(style.BackgroundColor))
          g.FillRectangle(brush, x, y, width, height);
      if (!string.IsNullOrEmpty(style.BackgroundImageString))
        XFGraphics.DrawUIAlphaChannel(item, style.BackgroundImageString, g, new Rectangle(x, y, width, height));
    }

    /// <summary>
    /// Each shorter overload takes its missing value from style: colour first, then font, then
    /// alignment.
    /// </summary>
    public static int DrawString(this Graphics g, String text, Rectangle rectangle, XFItemStyle style)
    {
      return g.DrawString(text, rectangle, style, style.TextColor);
    }

    public static int DrawString(this Graphics g, String text, Rectangle rectangle, XFItemStyle style, Color c)
    {
      return g.DrawString(text, rectangle, style, style.TextFont, c);
    }

    public static int DrawString(this Graphics g, String text, Rectangle rectangle, XFItemStyle style, Font f, Color c)
    {
      return g.DrawString(text, rectangle, style.TextAlign, f, c);
    }

    public static int DrawString(this Graphics g, String text, Rectangle rectangle, XFItemTextAlign align, Font f, Color c)
    {
      if (string.IsNullOrEmpty(text)) return 0;
      using (SolidBrush Brush = new SolidBrush(c))
      {
        Size size = new Size();
        // Only a zero-height rectangle is measured, wrapping at the rectangle's width. The
        // measured height is added so the text is not clipped, and it becomes the return value.
        // With Height 0 and 18 measured, the text gets an 18-pixel box and 18 is returned; with
        // Height 30, nothing is measured and 0 is returned.
        if (rectangle.Height == 0)
          size = f.MeasureString(text, rectangle);

        switch (align)
        {
          case XFItemTextAlign.Center:
            rectangle.Height += size.Height;
            g.DrawString(text, f, Brush, rectangle, new StringFormat { Alignment = StringAlignment.Center });
            break;

          // Justified text is drawn from the top-left corner at the rectangle's width. This branch
          // returns the rectangle's height, which is still 0 when the input height was 0.
          case XFItemTextAlign.Justified:
            XFControlUtils.DrawJustifiedString(g, rectangle.X, rectangle.Y, rectangle.Width, text, f, c, true);
            return rectangle.Height;

          case XFItemTextAlign.Left:
            rectangle.Height += size.Height;
            g.DrawString(text, f, Brush, rectangle);
            break;

          case XFItemTextAlign.Right:
            rectangle.Height += size.Height;
            g.DrawString(text, f, Brush, rectangle, new StringFormat { Alignment = StringAlignment.Far });
            break;
        }
        return size.Height;
      }
    }
  }
}
