/*
 * Declares the shell's SHGetFileInfo entry point in coredll.dll, the flags for asking it for a
 * file's icon, and the SHFILEINFO structure it fills in. The structure's Unicode layout and
 * fixed-size string buffers have to match the native structure for the call to fill it correctly.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace XFControls
{
    public class Win32
    {
	    public const uint SHGFI_ICON = 0x000000100;     // get icon
	    /// <summary>
	    /// Zero, so a large icon is what the call returns whenever SHGFI_SMALLICON is not combined
	    /// with SHGFI_ICON.
	    /// </summary>
	    public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
	    public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

	    [DllImport("coredll.dll")]
	    public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

    }

    /// <summary>
    /// The shell's file information, filled by SHGetFileInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// Marshalled inline as a fixed buffer of 260 characters, and the type name as 80, so the
        /// struct size passed in cbSizeFileInfo must include them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
