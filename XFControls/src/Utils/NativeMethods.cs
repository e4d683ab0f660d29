/*
 * Managed declarations of native COM imaging interfaces and the structs they fill. The interfaces
 * derive from IUnknown and are called by vtable slot, so methods must keep their declared order
 * and count, parameterless placeholders included. A caller gets an IImage from the factory. A
 * bitmap's pixels are read by LockBits filling a BitmapData, which is then handed back through
 * UnlockBits.
 */
using System.Drawing;
using System.Security;
using System.Runtime.InteropServices;
using System;

namespace XFControls.Utils
{
    /// <summary>
    /// Sequential layout matches the native struct. Scan0 addresses the first locked row and Stride
    /// gives the byte step between rows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapData
    {
        public UInt32 Width;
        public UInt32 Height;
        public Int32 Stride;
        public PixelFormatID PixelFormat;
        public IntPtr Scan0;
        public IntPtr Reserved;
    };

    [ComImport]
    [ComVisible(true )]
    [Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImage
    {
        UInt32 GetPhysicalDimension(out Size size);
        UInt32 GetImageInfo(out ImageInfo info);
        UInt32 SetImageFlags(UInt32 flags);
        /// <summary>
        /// The source rectangle is a raw pointer rather than a ref Rectangle, so IntPtr.Zero can be
        /// passed.
        /// </summary>
        UInt32 Draw(
            IntPtr hdc,
            ref Rectangle dstRect,
            IntPtr srcRect);

        UInt32 PushIntoSink();

        UInt32 GetThumbnail(UInt32 thumbWidth, UInt32 thumbHeight, out IImage thumbImage);
    }

    /// <summary>
    /// The imaging factory created from CLSID 327ABDA8-072B-11D3-9D7B-0000F81EF32E. Slots follow
    /// the native vtable; only the two the code calls take parameters.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImagingFactory
    {
        UInt32 CreateImageFromStream();
        UInt32 CreateImageFromFile([MarshalAs(UnmanagedType.LPWStr)] string filename, out IImage image);
        /// <summary>
        /// The byte array is marshalled as a pointer to its data, with its length passed separately
        /// in size.
        /// </summary>
        UInt32 CreateImageFromBuffer(
            [MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
            UInt32 size,
            BufferDisposalFlag disposalFlag,
            out IImage image);
    }

    /// <summary>
    /// The native ImageInfo filled by IImage.GetImageInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageInfo
    {
        public Guid RawDataFormat;
        public PixelFormatID PixelFormat;
        public UInt32 Width;
        public UInt32 Height;
        public UInt32 TileWidth;
        public UInt32 TileHeight;
        public double Xdpi;
        public double Ydpi;
        public UInt32 Flags;
    }

    [ComImport]
    [ComVisible(true)]
    [Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBitmapImage
    {
        UInt32 GetSize(out Size size);

        UInt32 GetPixelFormatID(out PixelFormatID pixelFormat);

        /// <summary>
        /// Pairs with UnlockBits, which takes back the same BitmapData this call fills.
        /// </summary>
        UInt32 LockBits(
            ref Rectangle rect,
            UInt32 flags,
            PixelFormatID pixelFormat,
            out BitmapData lockedBitmapData
            );

        UInt32 UnlockBits(ref BitmapData lockedBitmapData);

        UInt32 GetPalette();

        UInt32 SetPalette();
    };


}
