/*
 * Declares interop structures and entry points in coredll.dll for alpha blending and gradient
 * filling of device contexts. TRIVERTEX holds one point and its 16-bit color channels,
 * GRADIENT_RECT names two vertices by their index in a TRIVERTEX array, and GradientFill takes
 * both arrays with their element counts and a mode.
 */
using System;
using System.Runtime.InteropServices;
using XFControls.Utils;

namespace XFControls
{
    public struct TRIVERTEX
    {
        /// <summary>
        /// C# structs default to sequential layout, so this field order is the layout marshalled to
        /// the native call; reordering or retyping these fields breaks GradientFill.
        /// </summary>
        int x;
        int y;
        ushort Red;
        ushort Green;
        ushort Blue;
        ushort Alpha;

        public TRIVERTEX(int x, int y, System.Drawing.Color color) : this(x, y, color.R, color.G, color.B, color.A) { }
        public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
        {
            this.x = x;
            this.y = y;
            // Each 8-bit channel moves into the high byte of the 16-bit channel, e.g. red 255
            // becomes 65280 (0xFF00) and 128 becomes 32768.
            this.Red = (ushort)(red << 8);
            this.Green = (ushort)(green << 8);
            this.Blue = (ushort)(blue << 8);
            this.Alpha = (ushort)(alpha << 8);
        }
    }

    public struct GRADIENT_RECT
    {
        /// <summary>
        /// Index into the TRIVERTEX array passed alongside this rectangle to GradientFill.
        /// </summary>
        uint UpperLeft;
        uint LowerRight;

        public GRADIENT_RECT(uint ul, uint lr)
        {
            this.UpperLeft = ul;
            this.LowerRight = lr;
        }
    }

    /// <summary>
    /// Provides access to platform specific APIs.
    /// </summary>
    public class PlatformAPIs
    {
        [DllImport("coredll.dll")]
        public static extern int AlphaBlend(
                            IntPtr hdcDest,                 // handle to destination DC
                            int xDest,                      // x-coord of upper-left corner
                            int yDest,                      // y-coord of upper-left corner
                            int cxDest,                     // destination width
                            int cyDest,                     // destination height
                            IntPtr hdcSrc,                  // handle to source DC
                            int xSrc,                       // x-coord of upper-left corner
                            int ySrc,                       // y-coord of upper-left corner
                            int cxSrc,                      // source width
                            int cySrc,                      // source height
                            BlendFunction blendFunction     // alpha-blending function
                        );

        /// <summary>
        /// dwNumVertex and dwNumMesh give the lengths of pVertex and pMesh; dwMode selects one of
        /// GDI's GRADIENT_FILL_* modes.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool GradientFill(
           IntPtr hdc,
           TRIVERTEX[] pVertex,
           uint dwNumVertex,
           GRADIENT_RECT[] pMesh,
           uint dwNumMesh,
           uint dwMode
        );
    }
}
