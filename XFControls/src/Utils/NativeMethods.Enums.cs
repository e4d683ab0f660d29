/*
 * Enumerations used across the controls. Several mirror native imaging and blending constants, so
 * their exact numbers, not their names, are what count and must stay as written. ImageLockMode
 * combines with OR, and PixelFormatID packs several fields into one value; the others are single
 * selectors.
 */
using System;
using System.Drawing;

namespace XFControls.Utils
{
    /// <summary>
    /// Flags: a lock for reading and writing passes 0x0001 | 0x0002 = 3.
    /// </summary>
    [FlagsAttribute]
    public enum ImageLockMode
    {
        ImageLockModeRead = 0x0001,
        ImageLockModeWrite = 0x0002,
        ImageLockModeUserInputBuf = 0x0004
    };

    /// <summary>
    /// Not flags: exactly one value is passed as the disposal argument of CreateImageFromBuffer.
    /// </summary>
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone = 0,
        BufferDisposalFlagGlobalFree = 1,
        BufferDisposalFlagCoTaskMemFree = 2,
        BufferDisposalFlagUnmapView = 3
    };

    public enum InterpolationHint
    {
        InterpolationHintDefault = 0,
        InterpolationHintNearestNeighbor = 1,
        InterpolationHintBilinear = 2,
        InterpolationHintAveraging = 3,
        InterpolationHintBicubic = 4
    };

    /// <summary>
    /// Members are numbered 0 to 6 in order, so inserting a member shifts every later value.
    /// </summary>
    public enum ScreenResolution
    {
        QVGA = 0,
        VGA,
        WVGA,
        RotatedQVGA,
        RotatedVGA,
        RotatedWVGA,
        Unknown,
    }

    public enum CachedImageType
    {
        Icon = 0,
        Picture,
        ProfileHeader
    }

    /// <summary>
    /// Each format packs an index in the low byte, the bits per pixel in bits 8 to 15, and the flag
    /// bits above. For example, PixelFormat24bppRGB is 8 | (24 &lt;&lt; 8) | 0x00020000 =
    /// 0x00021808, and its bits per pixel come back as (value &gt;&gt; 8) &amp; 0xFF = 24.
    /// </summary>
    public enum PixelFormatID
    {
        PixelFormatIndexed = 0x00010000,
        PixelFormatGDI = 0x00020000,
        PixelFormatAlpha = 0x00040000,
        PixelFormatPAlpha = 0x00080000,
        PixelFormatExtended = 0x00100000,
        PixelFormatCanonical = 0x00200000,

        PixelFormatUndefined = 0,
        /// <summary>
        /// Shares the value 0 with PixelFormatUndefined, so the two compare equal and ToString
        /// cannot tell them apart.
        /// </summary>
        PixelFormatDontCare = 0,

        PixelFormat1bppIndexed = (1 | (1 << 8) | PixelFormatIndexed | PixelFormatGDI),
        PixelFormat4bppIndexed = (2 | (4 << 8) | PixelFormatIndexed | PixelFormatGDI),
        PixelFormat8bppIndexed = (3 | (8 << 8) | PixelFormatIndexed | PixelFormatGDI),

        PixelFormat16bppRGB555 = (5 | (16 << 8) | PixelFormatGDI),
        PixelFormat16bppRGB565 = (6 | (16 << 8) | PixelFormatGDI),
        PixelFormat16bppARGB1555 = (7 | (16 << 8) | PixelFormatAlpha | PixelFormatGDI),

        PixelFormat24bppRGB = (8 | (24 << 8) | PixelFormatGDI),
        PixelFormat32bppRGB = (9 | (32 << 8) | PixelFormatGDI),

        PixelFormat32bppARGB = (10 | (32 << 8) | PixelFormatAlpha | PixelFormatGDI | PixelFormatCanonical),
        PixelFormat32bppPARGB = (11 | (32 << 8) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatGDI),

        PixelFormat48bppRGB = (12 | (48 << 8) | PixelFormatExtended),
        PixelFormat64bppARGB = (13 | (64 << 8) | PixelFormatAlpha | PixelFormatCanonical | PixelFormatExtended),
        PixelFormat64bppPARGB = (14 | (64 << 8) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatExtended),
        /// <summary>
        /// One above the highest format index, 14; it carries no size or flag bits.
        /// </summary>
        PixelFormatMax = 15
    };

    /// <summary>
    /// The GradientFillDirection enumeration
    /// </summary>
    public enum GradientFillDirection
    {
        Horizontal = 0,
        Vertical = 1,
    }

    /// <summary>
    /// The HttpVerb enumeration
    /// </summary>
    public enum HttpVerb
    {
        /// <summary>
        /// The GET member of HttpVerb
        /// </summary>
        GET = 0,

        /// <summary>
        /// The POST member of HttpVerb
        /// </summary>
        POST = 1,

        /// <summary>
        /// The DELETE member of HttpVerb
        /// </summary>
        DELETE = 2,

    }

    /// <summary>
    /// Byte-backed, so its members cast straight into the byte fields of BlendFunction, like the
    /// three enums below.
    /// </summary>
    public enum SourceConstantAlpha : byte
    {
        Transparent = 0x00,
        Opaque = 0xFF
    }

    public enum BlendOperation : byte
    {
        AC_SRC_OVER = 0
    }

    public enum BlendFlags : byte
    {
        Zero = 0
    }

    public enum AlphaFormat : byte
    {
        AC_SRC_ALPHA = 0x01
    }

    /// <summary>
    /// Referensi API: http://msdn.microsoft.com/en-us/library/ms532968.aspx
    /// </summary>
    public struct BlendFunction
    {
        /// <summary>
        /// Field order is the native layout: operation, flags, constant alpha, alpha format, one
        /// byte each.
        /// </summary>
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
