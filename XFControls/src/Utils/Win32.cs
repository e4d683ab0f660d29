/*
 * Declares coredll entry points for looking up a file's shell icon and for copying pixels between
 * device contexts, along with the flag values and raster operation codes those calls take.
 */
using System;
using System.Runtime.InteropServices;

namespace XFControls.Utils
{
    public class Win32
    {
        [DllImport("coredll.dll")]
        public static extern IntPtr SHGetFileInfo(
            string pszPath, // Path
            uint dwFileAttributes, // Attributes
            ref SHFILEINFO psfi, // Struct
            uint cbSizeFileInfo, // Size of struct
            uint uFlags); // Which fields to fill

        // Flags
        public const uint SHGFI_ICON = 0x000000100;     // get icon 
        /// <summary>
        /// This flag is zero, so OR-ing it in adds nothing: SHGetFileInfo returns the large icon
        /// whenever SHGFI_SMALLICON is left out.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon 
        public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon 

        [DllImport("coredll.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int nxDest, int dyDest, int nWidth, int nHeight, IntPtr hdcSrc, int nxSrc, int nySrc, ERop rop);

        /// <summary>
        /// These are the raster operation codes passed as BitBlt's last argument. SRCCOPY copies
        /// the source pixels unchanged over the destination.
        /// </summary>
        public enum ERop : uint
        {
            SRCCOPY = 0x00CC0020,
            SRCPAINT = 0x00EE0086,
            SRCAND = 0x008800C6,
            SRCINVERT = 0x00660046,
            SRCERASE = 0x00440328,
            NOTSRCCOPY = 0x00330008,
            NOTSRCERASE = 0x001100A6,
            MERGECOPY = 0x00C000CA,
            MERGEPAINT = 0x00BB0226,
            PATCOPY = 0x00F00021,
            PATPAINT = 0x00FB0A09,
            PATINVERT = 0x005A0049,
            DSTINVERT = 0x00550009,
            BLACKNESS = 0x00000042,
            WHITENESS = 0x00FF0062,
        };
    }
}
