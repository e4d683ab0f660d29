using System;
using System.Drawing;
using System.IO;

namespace XFControls.Utils
{
    /// <summary>
    /// Reads the pixel size of a PNG, GIF, BMP or JPEG image from its header, without decoding the
    /// picture. An unreadable header gives 0x0.
    /// </summary>
    public static class ImageHeader
    {
        public static Size GetDimensions(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    // A JPEG's size can sit past large metadata blocks, so the whole file is read.
                    byte[] data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                    return GetDimensions(data);
                }
            }
            catch (IOException)
            {
                return Size.Empty;
            }
            catch (UnauthorizedAccessException)
            {
                return Size.Empty;
            }
        }

        public static Size GetDimensions(byte[] data)
        {
            if (data == null || data.Length < 26)
                return Size.Empty;

            // PNG: the IHDR chunk follows the 8-byte signature, width and height big-endian.
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return new Size(BigEndian(data, 16, 4), BigEndian(data, 20, 4));

            // GIF: the logical screen size, little-endian, after "GIF87a" or "GIF89a".
            if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
                return new Size(data[6] | data[7] << 8, data[8] | data[9] << 8);

            // BMP: the BITMAPINFOHEADER after the 14-byte file header; a negative height means
            // top-down rows.
            if (data[0] == 'B' && data[1] == 'M')
                return new Size(BitConverter.ToInt32(data, 18), Math.Abs(BitConverter.ToInt32(data, 22)));

            if (data[0] == 0xFF && data[1] == 0xD8)
                return JpegDimensions(data);

            return Size.Empty;
        }

        /// <summary>
        /// Walks the JPEG segments to the first start-of-frame marker (C0 to CF, except the DHT,
        /// JPG and DAC markers C4, C8 and CC), which holds height then width.
        /// </summary>
        private static Size JpegDimensions(byte[] data)
        {
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                    return Size.Empty;
                byte marker = data[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return new Size(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
                i += 2 + BigEndian(data, i + 2, 2);
            }
            return Size.Empty;
        }

        private static int BigEndian(byte[] data, int offset, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
                value = value << 8 | data[offset + i];
            return value;
        }
    }
}
