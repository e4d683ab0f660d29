using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using XFControls.XFPanels.XFPanelItems;

namespace XFControls.Utils
{
    /// <summary>
    /// Text, drawing and storage helpers shared by the panels and items.
    /// </summary>
    public static class XFControlUtils
    {
        private static readonly byte[] _key = Encoding.UTF8.GetBytes("XFControls");
        private static readonly Graphics _measure = Graphics.FromImage(new Bitmap(1, 1));

        /// <summary>
        /// The folder of the running assembly, where the caches and logs are kept.
        /// </summary>
        public static string GetCurrent_Directory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static void LogInfo(string message, string type)
        {
            Debug.log(type + ": " + message, DebugType.ERROR);
        }

        public static string GetMemoryStatus()
        {
            return string.Format("managed {0} bytes, working set {1} bytes", GC.GetTotalMemory(false), Environment.WorkingSet);
        }

        /// <summary>
        /// A reversible, deterministic encoding whose output is safe in XML text and attributes:
        /// the same input always gives the same output, so encoded keys can be compared.
        /// </summary>
        public static string Encrypt(this string s)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(s)));
        }

        public static string Decrypt(this string s)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(s)));
        }

        private static byte[] Xor(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] ^= _key[i % _key.Length];
            return data;
        }

        public static void GradientFill(Graphics g, Rectangle rec, Color start, Color end, GradientFillDirection direction)
        {
            TRIVERTEX[] vertices = { new TRIVERTEX(rec.X, rec.Y, start), new TRIVERTEX(rec.Right, rec.Bottom, end) };
            GRADIENT_RECT[] mesh = { new GRADIENT_RECT(0, 1) };
            IntPtr hdc = g.GetHdc();
            try
            {
                // GRADIENT_FILL_RECT_H is 0 and GRADIENT_FILL_RECT_V is 1, as the enum values.
                PlatformAPIs.GradientFill(hdc, vertices, 2, mesh, 1, (uint)direction);
            }
            finally
            {
                g.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Draws the bitmap with the colour of its first pixel left out.
        /// </summary>
        public static void DrawAlphaFirstPix(Graphics g, Bitmap bmp, Rectangle dest, Rectangle src)
        {
            Color key = bmp.GetPixel(0, 0);
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorKey(key, key);
                g.DrawImage(bmp, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        /// <summary>
        /// Dims the area with a translucent black layer.
        /// </summary>
        public static void DrawBlackout(Graphics g, Rectangle rec)
        {
            if (rec.Width <= 0 || rec.Height <= 0)
                return;
            using (Bitmap black = XFBitmapFactory.GetBitmap(rec.Width, rec.Height))
            using (Graphics b = Graphics.FromImage(black))
            {
                b.Clear(Color.Black);
                IntPtr src = b.GetHdc();
                IntPtr dest = g.GetHdc();
                try
                {
                    PlatformAPIs.AlphaBlend(dest, rec.X, rec.Y, rec.Width, rec.Height, src, 0, 0, rec.Width, rec.Height,
                        new BlendFunction { BlendOp = (byte)BlendOperation.AC_SRC_OVER, SourceConstantAlpha = 160 });
                }
                finally
                {
                    g.ReleaseHdc(dest);
                    b.ReleaseHdc(src);
                }
            }
        }

        /// <summary>
        /// Draws each line stretched to the width by widening the gaps between words; the last
        /// line keeps its natural spacing. With wrap, the text is first broken to fit the width.
        /// </summary>
        public static void DrawJustifiedString(Graphics g, int x, int y, int width, string text, Font f, Color c, bool wrap)
        {
            if (string.IsNullOrEmpty(text))
                return;
            string[] lines = (wrap ? GetSizedString(width, text, f) : text).Split('\n');
            using (SolidBrush brush = new SolidBrush(c))
            {
                for (int l = 0; l < lines.Length; l++)
                {
                    string[] words = lines[l].Split(' ');
                    float gap = 0;
                    if (l < lines.Length - 1 && words.Length > 1)
                    {
                        float used = 0;
                        foreach (string word in words)
                            used += Measure(word, f).Width;
                        gap = (width - used) / (words.Length - 1);
                    }
                    float cx = x;
                    foreach (string word in words)
                    {
                        g.DrawString(word, f, brush, cx, y);
                        cx += Measure(word, f).Width + (gap > 0 ? gap : Measure(" ", f).Width);
                    }
                    y += (int)Measure(lines[l], f).Height;
                }
            }
        }

        public static void DrawBorders(XFItemStyle style, Graphics g, int x, int y, int width, int height)
        {
            if (style.BorderTopColor != Color.Empty)
                using (Pen pen = new Pen(style.BorderTopColor) { DashStyle = style.DashStyleTop })
                    g.DrawLine(pen, x, y, x + width, y);
            if (style.BorderBottomColor != Color.Empty)
                using (Pen pen = new Pen(style.BorderBottomColor) { DashStyle = style.DashStyleBottom })
                    g.DrawLine(pen, x, y + height - 1, x + width, y + height - 1);
        }

        /// <summary>
        /// The largest rectangle with the source's proportions that fits in the target; with
        /// center it is centred in the target, otherwise it sits at the target's corner.
        /// </summary>
        public static Rectangle ScaleToFitInside(Rectangle target, Rectangle source, bool center)
        {
            if (source.Width <= 0 || source.Height <= 0)
                return new Rectangle(target.X, target.Y, 0, 0);
            double scale = Math.Min((double)target.Width / source.Width, (double)target.Height / source.Height);
            int width = (int)(source.Width * scale);
            int height = (int)(source.Height * scale);
            if (!center)
                return new Rectangle(target.X, target.Y, width, height);
            return new Rectangle(target.X + (target.Width - width) / 2, target.Y + (target.Height - height) / 2, width, height);
        }

        public static Bitmap CopyRegion(Bitmap src, Rectangle region)
        {
            Bitmap bitmap = XFBitmapFactory.GetBitmap(region.Width, region.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.DrawImage(src, new Rectangle(0, 0, region.Width, region.Height), region, GraphicsUnit.Pixel);
            return bitmap;
        }

        /// <summary>
        /// The text, cut and ended with "..." when it is wider than the width.
        /// </summary>
        public static string EllipsisWord(int width, string text, Font f)
        {
            if (string.IsNullOrEmpty(text) || Measure(text, f).Width <= width)
                return text;
            for (int length = text.Length - 1; length > 0; length--)
            {
                string cut = text.Substring(0, length).TrimEnd() + "...";
                if (Measure(cut, f).Width <= width)
                    return cut;
            }
            return "...";
        }

        public static Size GetEllipsisStringMeasure(int width, string text, Font f)
        {
            return Size.Ceiling(Measure(EllipsisWord(width, text, f), f));
        }

        /// <summary>
        /// The text broken into lines with '\n' at word boundaries so that each line fits the
        /// width; a word wider than the width keeps a line of its own.
        /// </summary>
        public static string GetSizedString(int width, string text, Font f)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            StringBuilder result = new StringBuilder();
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                if (result.Length > 0)
                    result.Append('\n');
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Measure(longer, f).Width > width)
                    {
                        result.Append(line).Append('\n');
                        line = word;
                    }
                    else
                        line = longer;
                }
                result.Append(line);
            }
            return result.ToString();
        }

        private static SizeF Measure(string text, Font f)
        {
            lock (_measure)
                return _measure.MeasureString(text, f);
        }
    }
}
