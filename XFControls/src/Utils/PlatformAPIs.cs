using System;
using System.Runtime.InteropServices;

namespace XFControls.Utils
{
  // Next, define a struct similar to the Windows struct TRIVERTEX
  [StructLayout(LayoutKind.Sequential)]
  public struct TRIVERTEX
  {
    int x;
    int y;
    ushort Red;
    ushort Green;
    ushort Blue;
    ushort Alpha;

    public TRIVERTEX(int x, int y, System.Drawing.Color color)
      : this(x, y, color.R, color.G, color.B, color.A)
    {
      // This constructor has been added since the Windows
      // APIs and the .NET Framework APIs use colors differently.
      // The conversion is intuitive to those accustomed to using
      // .NET Framework APIs only.
    }

    /// <summary>
    /// Windows expects 16-bit color channels, so each 8-bit value moves to the high byte, e.g. 0xFF
    /// becomes 0xFF00.
    /// </summary>
    public TRIVERTEX(int x, int y,
      ushort red, ushort green, ushort blue,
      ushort alpha)
    {
      this.x = x;
      this.y = y;
      Red = (ushort)(red << 8);
      Green = (ushort)(green << 8);
      Blue = (ushort)(blue << 8);
      Alpha = (ushort)(alpha << 8);
    }
  }

  /// <summary>
  /// Indices into the TRIVERTEX array giving the two corners of one gradient rectangle.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct GRADIENT_RECT
  {
    uint UpperLeft;
    uint LowerRight;

    public GRADIENT_RECT(uint ul, uint lr)
    {
      UpperLeft = ul;
      LowerRight = lr;
    }
  }

  public class PlatformAPIs
  {
    [DllImport("coredll.dll")]
    public static extern int AlphaBlend(IntPtr hdcDest, int xDest, int yDest,
        int cxDest, int cyDest,
        IntPtr hdcSrc, int xSrc, int ySrc, int cxSrc,
        int cySrc, BlendFunction blendFunction);

    /// <summary>
    /// dwMode chooses the horizontal or vertical rectangle gradient; the vertex and mesh counts
    /// must match the array lengths.
    /// </summary>
    [DllImport("coredll.dll")]
    public static extern bool GradientFill(
        IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex,
        GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);
  }
}
