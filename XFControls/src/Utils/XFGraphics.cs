/*
 * Draws and measures images for the XF controls, taking each picture from one of three places: a
 * key-to-file map kept in ImageCache, embedded resources chosen by screen resolution, or a web
 * download. Files and byte buffers are drawn through a COM imaging factory onto a Graphics HDC,
 * and GDI+ is used for scaling, thumbnails and one fallback. DoImport fills the map from the XML
 * index behind ImageData and from skin folders, and CacheImage adds to both as downloads arrive.
 * AddToList queues downloads under the maxConnections limit. DownloadFileComplete starts the next
 * ones and asks the item's parent to repaint, at which point DrawImage finds the file. All state
 * is static and shared, guarded by locks on the download list, the index document and the type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using XFControls.XFPanels.XFPanelItems;
using System.Threading;
using XFControls.XFPanels.XFPanelModals;

namespace XFControls.Utils
{
    public static class XFGraphics
    {
        /// <summary>
        /// One imaging factory, made once from a COM class ID and cast to IImagingFactory, serves
        /// every decode in this class; images drawn here are released after use, while GetIImage
        /// leaves that to its caller.
        /// </summary>
        static readonly IImagingFactory factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));

        /// <summary>
        /// File extensions, lower case and without the dot, that IsImage accepts; CacheImage keeps
        /// a url's own extension only when it is one of these.
        /// </summary>
        internal static string[] IMAGES = new string[] { "png", "jpg", "jpeg", "bmp", "gif" };
        /// <summary>
        /// Checked with &lt;= before a download starts, so with the value 1 a start is allowed at
        /// counts 0 and 1, letting two downloads run together.
        /// </summary>
        private const int maxConnections = 1;

        /// <summary>
        /// Downloads running or waiting, keyed by url; an entry stays until its
        /// DownloadFileComplete fires or ClearDownloadQueue empties the list, and all access locks
        /// this dictionary.
        /// </summary>
        private static readonly Dictionary<string, WebDownloaderWrapper> _list = new Dictionary<string, WebDownloaderWrapper>();
        /// <summary>
        /// Maps a lookup key to a local file path: decrypted urls from the index, skin file names
        /// without extension, and urls cached by CacheImage; created on first use by ImageCache.
        /// </summary>
        private static Dictionary<string, string> _imageCache;

        /// <summary>
        /// Last matched resolution and the bounds seen on the last check; GetScreenResolution
        /// reuses _res only while the bounds are unchanged.
        /// </summary>
        private static ScreenResolution _res = ScreenResolution.Unknown;
        private static Rectangle _resBounds;
        /// <summary>
        /// localPath is the application directory, looked up once; xmlPath is set only inside the
        /// ImageData getter, so code that saves the index must read ImageData first.
        /// </summary>
        private static string localPath, xmlPath;

        public static Dictionary<string, string> ImageCache
        {
            get { return _imageCache ?? (_imageCache = new Dictionary<string, string>()); }
        }

        /// <summary>
        /// Downloads started and not yet completed; changed only under the _list lock.
        /// </summary>
        static int curImageDownloads;
        /// <summary>
        /// Serialises BitBltImage so only one pair of device contexts is held at a time.
        /// </summary>
        private static readonly object _bltLock = new object();

        /// <summary>
        /// Backing field for ImageData, loaded lazily; ClearImageCache sets it to null to force a
        /// reload.
        /// </summary>
        private static XDocument imageData;
        /// <summary>
        /// XML index with an imageCacheData root whose image elements carry an encrypted uri
        /// attribute, an updateTime attribute and the local file path as text.
        /// </summary>
        internal static XDocument ImageData
        {
            get
            {
                // Downloads finishing together reach this at once; one loads the index.
                lock (typeof(XFGraphics))
                if (imageData == null)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(localPath))
                            localPath = XFControlUtils.GetCurrent_Directory();
                        // The index lives beside the application as XFImageCache.xml; with no file
                        // yet, a new empty document is made in memory and nothing is written until
                        // a save.
                        xmlPath = localPath + "\\XFImageCache.xml";
                        if (File.Exists(xmlPath))
                            imageData = XDocument.Load(xmlPath);
                        else imageData = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("imageCacheData"));
                    }
                    catch (Exception)
                    {
                       
                        // A file that fails to load is replaced in memory by an empty index, so
                        // the next save overwrites it and its earlier entries are lost.
                        imageData = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("imageCacheData"));
                    }
                    
                }

                return imageData;
            }
        }

        /// <summary>
        /// Maps the screen bounds to a resolution, keeping rotation: 480 wide by 800 high is WVGA,
        /// 800 by 480 is RotatedWVGA. Sizes outside the six listed give Unknown, which is not
        /// cached, so later calls compare again.
        /// </summary>
        public static ScreenResolution GetScreenResolution()
        {
            Rectangle rec = Screen.PrimaryScreen.Bounds;
            // The cached answer holds until the screen is rotated or resized.
            if (_res != ScreenResolution.Unknown && rec == _resBounds)
                return _res;
            // The bounds are stored before matching so the cache check above compares against the
            // latest screen.
            _resBounds = rec;
            if (rec.Height == 800 && rec.Width == 480)
                return _res = ScreenResolution.WVGA;
            if (rec.Height == 480 && rec.Width == 800)
                return _res = ScreenResolution.RotatedWVGA;
            if (rec.Height == 640 && rec.Width == 480)
                return _res = ScreenResolution.VGA;
            if (rec.Height == 480 && rec.Width == 640)
                return _res = ScreenResolution.RotatedVGA;
            if (rec.Height == 320 && rec.Width == 240)
                return _res = ScreenResolution.QVGA;
            if (rec.Height == 240 && rec.Width == 320)
                return _res = ScreenResolution.RotatedQVGA;
            return ScreenResolution.Unknown;   
            
        }
        /// <summary>
        /// Same matching with each rotated size folded into its upright name, so 800 by 480 is
        /// WVGA; resource lookup and image sizing use this so one resource set serves both
        /// orientations.
        /// </summary>
        public static ScreenResolution GetScreenResolutionNotRotated()
        {
            Rectangle rec = Screen.PrimaryScreen.Bounds;
            if (rec.Height == 800 && rec.Width == 480)
                return ScreenResolution.WVGA;
            if (rec.Height == 480 && rec.Width == 800)
                return ScreenResolution.WVGA;
            if (rec.Height == 640 && rec.Width == 480)
                return ScreenResolution.VGA;
            if (rec.Height == 480 && rec.Width == 640)
                return ScreenResolution.VGA;
            if (rec.Height == 320 && rec.Width == 240)
                return ScreenResolution.QVGA;
            if (rec.Height == 240 && rec.Width == 320)
                return ScreenResolution.QVGA;
            return ScreenResolution.Unknown;
        }

        /// <summary>
        /// Fills ImageCache in three passes: index entries (key is the decrypted uri attribute,
        /// value the stored path), then files one folder down inside skinPath, then files directly
        /// in skinPath. The first source to add a key keeps it, so the index wins over skins and a
        /// subfolder file wins over a top-level one of the same name. A missing skinPath makes
        /// Directory.GetDirectories throw.
        /// </summary>
        public static void DoImport(string skinPath)
        {
            if (ImageData.Root == null)
                return;
            foreach(XElement e in ImageData.Root.Elements("image")) {
                XAttribute x = e.Attribute("uri");
                if (x == null)
                    continue;
                string uriLocal = XFControlUtils.Decrypt(x.Value);
                if (!ImageCache.ContainsKey(uriLocal))
                    ImageCache.Add(uriLocal, e.Value);
            }
            string[] dirs = Directory.GetDirectories(skinPath);
            foreach (string dir in dirs)
            {
                string[] files = Directory.GetFiles(dir);
                foreach (string file in files)
                {
                    // The key is the file name up to its first dot: skin\dark\back.png and
                    // skin\dark\back.hi.png both give back, and only the first one listed is kept.
                    string KEY = file.Split('\\').Last().Split('.').First();
                    if (!ImageCache.ContainsKey(KEY))
                        ImageCache.Add(KEY, file);                  
                }
            }
            
            string[] nextFiles = Directory.GetFiles(skinPath);
            foreach (string nextFile in nextFiles)
            {
                string KEY = nextFile.Split('\\').Last().Split('.').First();
                if (!ImageCache.ContainsKey(KEY))
                    ImageCache.Add(KEY, nextFile); 
            }
            
        }

        /// <summary>
        /// The extension overloads cast to object so one search serves items and modals alike,
        /// starting at the caller's runtime type.
        /// </summary>
        public static Rectangle GetImageRec(this IXFItem item,string Uri)
        {
            return GetImageRec((object)item, Uri);
        }
        public static Rectangle GetImageRec(this XFControls.XFPanels.XFPanelModals.IXFModal item, string Uri)
        {
            return GetImageRec((object)item, Uri);
        }
        /// <summary>
        /// A throwaway XFItemBase gives the search a type to start from, so only resources in that
        /// type's assembly and its base types' assemblies are found.
        /// </summary>
        public static Rectangle GetImageRec(string Uri)
        {
            using (var itemb = new XFItemBase()) {
                return GetImageRec((IXFItem)itemb,Uri);
            }
        }
        /// <summary>
        /// Gives the size an image is drawn at, as a rectangle at 0,0. A cached file is measured
        /// directly and halved on QVGA, so a 64 by 48 file gives 32 by 24. Otherwise the embedded
        /// resource is decoded and halved on any resolution but VGA and WVGA, Unknown included. A
        /// cached path whose file is gone is dropped from ImageCache and the resource is tried
        /// instead.
        /// </summary>
        public static Rectangle GetImageRec(object item,string Uri)
        {
            Image img = null;

            ScreenResolution res = GetScreenResolutionNotRotated();
            int width, height;
            if (ImageCache.ContainsKey(Uri)) {
                try
                {
                    // The image is disposed when the block ends, early return included; only its
                    // width and height are used.
                    using (Image o = XFBitmapFactory.GetBitmap(ImageCache[Uri]))
                    {
                        img = o;
                        width = img.Width;
                        height = img.Height;
                        if (res == ScreenResolution.QVGA)
                        {
                            width /= 2;
                            height /= 2;
                        }
                        return new Rectangle(0, 0, width, height);
                    }
                }
                catch (FileNotFoundException)
                {
                    ImageCache.Remove(Uri);
                }
            }
            MemoryStream memoryStream = GetMemoryAssembly(item, Uri);
            // An image that no resource holds has an empty rectangle.
            if (memoryStream == null)
                return new Rectangle();
            using (memoryStream)
            {
                img = XFBitmapFactory.GetBitmap(memoryStream);
                if (res != ScreenResolution.VGA && res != ScreenResolution.WVGA)
                {
                    // Scale truncates, so a 101 pixel wide resource becomes 50.
                    Bitmap tempBmp = Scale((Bitmap)img, .5);
                    img.Dispose();
                    img = tempBmp;
                }
                if (img != null)
                {
                    using (img)
                    {
                        return new Rectangle(0,0,img.Width,img.Height);
                    }
                }
            }
            return new Rectangle();
        }
        /// <summary>
        /// Returns a new bitmap of the image resized by factor, each side truncated to an integer;
        /// the caller owns both bitmaps.
        /// </summary>
        public static Bitmap Scale(this Bitmap image, double factor)
        {
            Bitmap bitMap =  XFBitmapFactory.GetBitmap((int)(image.Width * factor), (int)(image.Height * factor));
            using (Graphics graph = Graphics.FromImage(bitMap))
            {
                graph.DrawImage(image, new Rectangle(0, 0, bitMap.Width, bitMap.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
            }
            return bitMap;
        }
        /// <summary>
        /// Decodes the file through the imaging factory, fits the requested width and height to the
        /// picture with ScaleToFitInside, and draws the factory's thumbnail of that size into a new
        /// bitmap the caller owns. The Graphics is disposed even if drawing fails; both COM images
        /// are released afterwards.
        /// </summary>
        public static unsafe Bitmap CreateThumbnailFromFile(string path, int width, int height)
        {
            IImage image;
            factory.CreateImageFromFile(path, out image);
            IImage thumb;

            Size size;
            image.GetPhysicalDimension(out size);

            Rectangle recThumb = new Rectangle(0, 0, width, height);
            Rectangle recBitmap = new Rectangle(0, 0, size.Width, size.Height);
            
            recThumb = XFControlUtils.ScaleToFitInside(recThumb,recBitmap,false);

            Bitmap bitmap = XFBitmapFactory.GetBitmap(recThumb.Width, recThumb.Height);
            Graphics g = Graphics.FromImage(bitmap);
            IntPtr hdc;
            try
            {
                hdc = g.GetHdc();
                uint ret = image.GetThumbnail((uint)recThumb.Width, (uint)recThumb.Height, out thumb);
                // Draw reads the rectangle as left, top, right, bottom; with the origin at 0,0 the
                // width and height double as right and bottom.
                thumb.Draw(hdc, ref recThumb, IntPtr.Zero);
                g.ReleaseHdc(hdc);
            }
            finally
            {
                if (g != null)
                    g.Dispose();
            }
            
            Marshal.ReleaseComObject(image);
            Marshal.ReleaseComObject(thumb);
            return bitmap;
        }
        
        public static void DrawUIAlphaChannel(this Graphics g, object sender, string Uri, Rectangle recDest)
        {
            drawUIAlphaChannel(sender,g, recDest, Uri);        
        }
        public static void DrawUIAlphaChannel(this XFControls.XFPanels.XFPanelModals.IXFModal item, string Uri, Graphics g, Rectangle recDest)
        {
            DrawUIAlphaChannel((object)item, Uri, g, recDest);
        }
        public static void DrawUIAlphaChannel(this IXFButton item, string Uri, Graphics g, Rectangle recDest)
        {
            DrawUIAlphaChannel((object)item, Uri, g, recDest); 
        }

        public static void DrawUIAlphaChannel(object item, string Uri, Graphics g, Rectangle recDest)
        {
            drawUIAlphaChannel(item, g, recDest, Uri);
        }
        /// <summary>
        /// Draws an image file into recDest through the imaging factory; a missing file draws
        /// nothing.
        /// </summary>
        public static void DrawUIFileAlphaChannel(this Graphics g, string file, Rectangle recDest)
        {
            if (!File.Exists(file))
                return;
            IImage image;            
            factory.CreateImageFromFile(file, out image);                     
            IntPtr hdc = g.GetHdc();
            // Converted to left, top, right, bottom form, since Draw takes a RECT: destination
            // (10,20,30,40) becomes 10,20,40,60.
            Rectangle recB = new Rectangle(recDest.X, recDest.Y, recDest.X + recDest.Width, recDest.Y + recDest.Height);
            // The HDC and the image are released even when Draw fails.
            try
            {
                image.Draw(hdc, ref recB, IntPtr.Zero);
            }
            finally
            {
                g.ReleaseHdc(hdc);
                Marshal.ReleaseComObject(image);
            }
        }
        /// <summary>
        /// Renders the whole picture in a file into a new bitmap of recReturn's size, drawing into
        /// recReturn; returns null when the file is missing.
        /// </summary>
        public static Bitmap GetBitmap(string file, Rectangle recReturn)
        {
            if (!File.Exists(file))
                return null;
            IImage image;            
            Bitmap img = XFBitmapFactory.GetBitmap(recReturn.Width, recReturn.Height);
            factory.CreateImageFromFile(file,  out image);
            Size size;
            image.GetPhysicalDimension(out size);
            Rectangle srcR = new Rectangle(0,0,size.Width, size.Height);
            Graphics g = Graphics.FromImage(img);
            try
            {
                bool icon = true;
                while (icon)
                {
                    
                    IntPtr hdc = g.GetHdc();
                    // The source rectangle is passed to Draw by pointer, so it is copied to
                    // unmanaged memory and freed in the finally below.
                    IntPtr srcPtr = Marshal.AllocHGlobal(Marshal.SizeOf(srcR));
                    Marshal.StructureToPtr(srcR, srcPtr, false);
                    try
                    {
                        image.Draw(hdc, ref recReturn, srcPtr);
                        icon = false;
                    }
                    catch (COMException com)
                    {
                        // This error code ends the loop, and the bitmap is returned as it stands.
                        if (com.ErrorCode == unchecked((int)0x80004005))
                            icon = false;
                    }
                    catch (Exception)
                    {
                        // Any other failure falls back to GDI+: the HDC is released first, since
                        // Graphics cannot draw while its HDC is held, and zeroed so the finally
                        // does not release it twice.
                        if (hdc != IntPtr.Zero)
                            g.ReleaseHdc(hdc);
                        hdc = IntPtr.Zero;
                        using (Bitmap fallback = new Bitmap(file))
                            g.DrawImage(fallback, recReturn, srcR, GraphicsUnit.Pixel);
                        break;                        
                    }
                    finally
                    {
                        // Cleanup errors are swallowed so they do not replace the draw result.
                        try
                        {
                            if (hdc != IntPtr.Zero)
                                g.ReleaseHdc(hdc);
                            Marshal.FreeHGlobal(srcPtr);
                            Marshal.ReleaseComObject(image);
                        }
                        catch (Exception)
                        {
                            
                        }
                        
                    }                 
                }
            }
            finally
            {
                if (g != null)
                    g.Dispose();
            }
            return img;
        }
         /// <summary>
         /// Copies originalBitmap into rotatedBitmap turned 90, 180 or 270 degrees clockwise; any
         /// other angle locks and unlocks both without writing pixels. The caller supplies
         /// rotatedBitmap with width and height swapped for 90 and 270 and equal for 180. Both are
         /// locked as 32-bit pixels, so each row is exactly Width ints and indexes use Width alone.
         /// </summary>
         public static unsafe void RotateImage(int rotationAngle, Bitmap originalBitmap, Bitmap rotatedBitmap)
        {
            int imageWidth = rotatedBitmap.Width;
            int imageHeight = rotatedBitmap.Height;
            int originalWidth = originalBitmap.Width;
            int originalHeight = originalBitmap.Height;

            int imageWidthMinusOne = imageWidth - 1;
            int imageHeightMinusOne = imageHeight - 1;

            System.Drawing.Imaging.BitmapData source = originalBitmap.LockBits(new Rectangle(0, 0, originalWidth, originalHeight), System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            System.Drawing.Imaging.BitmapData target = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            int* sourcePtr = (int*)source.Scan0.ToPointer();
            int* targetPtr = (int*)target.Scan0.ToPointer();

            switch (rotationAngle)
            {
                // Source row r becomes target column W-1-r and source column c becomes target row
                // c; with a 3 by 2 source, pixel (0,0) lands at column 1, row 0 of the 2 by 3
                // target.
                case 90:
                    {
                        for (int originalRow = 0, column = imageWidthMinusOne; originalRow < originalHeight; originalRow++, column--)
                        {
                            for (int originalColumn = 0, row = 0; originalColumn < originalWidth; originalColumn++, row += imageWidth)
                            {
                                int originalIndex = originalColumn + originalRow * originalWidth;
                                int targetIndex = column + row;
                                *(targetPtr + targetIndex) = *(sourcePtr + originalIndex);
                            }
                        }
                        break;
                    }
                // Pixel (c, r) moves to (W-1-c, H-1-r), so in a 3 by 2 image (0,0) goes to (2,1).
                case 180:
                    for (int originalRow = 0; originalRow < originalHeight; originalRow++)
                    {
                        int row = (imageHeightMinusOne - originalRow) * imageWidth;

                        for (int originalColumn = 0; originalColumn < originalWidth; originalColumn++)
                        {
                            int originalIndex = originalColumn + originalRow * originalWidth;
                            int targetIndex = (imageWidthMinusOne - originalColumn) + row;
                            *(targetPtr + targetIndex) = *(sourcePtr + originalIndex);
                        }
                    }
                    break;
                // Pixel (c, r) moves to column r, row H-1-c, so in a 3 by 2 source (0,0) lands at
                // column 0, row 2 of the 2 by 3 target.
                case 270:
                    for (int originalRow = 0, column = 0; originalRow < originalHeight; originalRow++, column++)
                    {
                        for (int originalColumn = 0; originalColumn < originalWidth; originalColumn++)
                        {
                            int originalIndex = originalColumn + originalRow * originalWidth;
                            int targetIndex = column + (imageHeightMinusOne - originalColumn) * imageWidth;
                            *(targetPtr + targetIndex) = *(sourcePtr + originalIndex);
                        }
                    }
                    break;
            }

            originalBitmap.UnlockBits(source);
            rotatedBitmap.UnlockBits(target);
        }
        
        /// <summary>
        /// Decodes a byte buffer into an IImage without drawing it, or returns null for a null or
        /// empty buffer; the caller must release the returned COM object.
        /// </summary>
        public static IImage GetIImage(byte[] pbBuf)
        {
            IImage pia;
            if ((pbBuf == null) || (pbBuf.Length == 0))
            {
                return null;
            }
            IntPtr pData = IntPtr.Zero;
            uint cBuf = (uint)pbBuf.Length;            
                bool flag = false;        
                factory.CreateImageFromBuffer(
                    pbBuf,
                    cBuf,
                    BufferDisposalFlag.BufferDisposalFlagNone,
                    out pia);
           
            
            pia.SetImageFlags(0x00020000); // Don't pre-decode. 
            return pia;
        }

        /// <summary>
        /// Copies the whole bitmap onto g with its top-left at (0, curY) through BitBlt between the
        /// two HDCs, released in reverse order of taking them.
        /// </summary>
        public static void BitBltImage(this Graphics g, Bitmap bitmap,int curY)
        {
            lock (_bltLock)
            {
                using (Graphics gr = Graphics.FromImage(bitmap))
                {
                    IntPtr newHDC = g.GetHdc();
                    IntPtr bitHDC = gr.GetHdc();
                    BitBltImage(newHDC, bitHDC, new Rectangle(0, curY, bitmap.Width, bitmap.Height));
                    gr.ReleaseHdc(bitHDC);
                    g.ReleaseHdc(newHDC);
                }
            }
        }
        public static void BitBltImage(IntPtr gHDC, IntPtr bHDC,Rectangle rec)
        {
            // SRCCOPY replaces the destination pixels outright, with no blending.
            Win32.BitBlt(gHDC, rec.X,rec.Y, rec.Width, rec.Height, bHDC, 0 , 0, Win32.ERop.SRCCOPY);
         
        }
        
        /// <summary>
        /// Disposes every queued or running download and empties the list; callbacks held by those
        /// wrappers go with them.
        /// </summary>
        public static void ClearDownloadQueue()
        {
            lock (_list)
            {
                foreach (KeyValuePair<string, WebDownloaderWrapper> k in _list)
                {
                    k.Value.Dispose();
                }
                _list.Clear();
            }
        }

        /// <summary>
        /// Shows the wait cursor, empties the in-memory map and deletes the ImageCache and icons
        /// folders under the application directory; DoEvents after each cursor change lets it
        /// repaint around the blocking deletes.
        /// </summary>
        public static void ClearImageCache()
        {
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            imageData = null;
            // Reading ImageData reloads the index and sets xmlPath, which the save on the next
            // line needs.
            XDocument temp = ImageData;
            imageData.Save(xmlPath);
            ImageCache.Clear();
            string localOffline= localPath + "\\ImageCache";
            string icons = localPath + "\\icons";
            if (Directory.Exists(localOffline))
                Directory.Delete(localOffline, true);
            if (Directory.Exists(icons))
                Directory.Delete(icons, true);
            Cursor.Current = Cursors.Default;
            Application.DoEvents();
        }
                
        /// <summary>
        /// The first ImageCache key that starts with Uri gives a file to draw; back also matches a
        /// key background, and which is picked follows the dictionary's enumeration order. With no
        /// match, a missing file or a COM failure, the item's embedded resource is drawn stretched
        /// to recDest.
        /// </summary>
        private static void drawUIAlphaChannel(object item, Graphics g, Rectangle recDest, string Uri)
        {
            if (ImageCache.Keys.Any(k => k.StartsWith(Uri)))
            {
                string key = ImageCache.Keys.First(k => k.StartsWith(Uri));
                try
                {
                    DrawUIFileAlphaChannel(g, ImageCache[key], recDest);
                    return;
                }
                catch (FileNotFoundException)
                {
                    // The entry that was tried, which may be longer than Uri, is dropped.
                    ImageCache.Remove(key);
                }
                catch (COMException)
                {
                }
            }
            using (MemoryStream memoryStream = GetMemoryAssembly(item,Uri)) {
                if (memoryStream == null)
                    return;
                // GetBuffer gives the stream's backing array without a copy.
                DrawMemoryStream(g,recDest, memoryStream.GetBuffer(), false);           
            }
        }
        public static void DrawMemoryStream(Graphics g,Rectangle recDest,byte[] pbBuf)
        {
            DrawMemoryStream(g, recDest, pbBuf, true);
        }
        public static void DrawMemoryStream(Graphics g,Rectangle recDest, byte[] pbBuf,bool maintainImgRatio)
        {
            DrawMemoryStream(g, recDest, pbBuf, maintainImgRatio, false);
        }
        /// <summary>
        /// Draws a buffer through the imaging factory. With maintainImgRatio the picture keeps its
        /// proportions and is centred: 200 by 100 into (0,0,100,100) becomes 100 by 50 at Y 25, and
        /// 50 by 40 into (10,10,100,100) keeps its size at (35,40). A draw failing with the COM
        /// code checked below is retried once with exception set; other listed failures draw
        /// nothing.
        /// </summary>
        private static void DrawMemoryStream(Graphics g, Rectangle recDest, byte[] pbBuf,bool maintainImgRatio,bool exception)
        {

            if ((pbBuf == null) || (pbBuf.Length == 0))
                return;
            if (maintainImgRatio) { 
                Size size = ImageHeader.GetDimensions(pbBuf);
                double aHeight = (double)size.Height / (double)size.Width;
                double aWidth =  (double)size.Width / (double)size.Height;

                int imgX = 0, imgY = 0;
                
                
                // Too wide: the width is cut to fit and the height follows the ratio, centred
                // vertically when it still fits.
                if (recDest.Width < size.Width)
                {
                    //expand height based off of width.
                    size.Width = recDest.Width;
                    size.Height = (int)(aHeight * recDest.Width);
                    recDest.Y = recDest.Height < size.Height ? recDest.Y :(((recDest.Height - size.Height) >> 1) + recDest.Y) ;
                }
                else if( recDest.Height > size.Height)
                {
                     // Smaller than the space on both sides: the picture keeps its own size and is
                     // centred; the shift applies after the subtraction.
                     int nx = recDest.X + (recDest.Width - size.Width >> 1);
                      int ny = recDest.Y + (recDest.Height - size.Height >> 1);
                    recDest.Height = size.Height;
                    recDest.Width = size.Width;
                    recDest.X = nx;
                    recDest.Y = ny;
                }
        
                // Still too tall after either branch: the height is cut to fit and the width
                // follows the ratio, centred horizontally.
                if (recDest.Height < size.Height)
                {
                    size.Height = recDest.Height;
                    size.Width = (int)(aWidth * recDest.Height);
                    recDest.X = recDest.Width - size.Width > 0 ? (((recDest.Width - size.Width) >> 1) + recDest.X) : recDest.X;

                }
                

                recDest.Width = size.Width;
                recDest.Height = size.Height;
                
            }

            bool throwAgain = false;
            IImage pia;
            
            IntPtr hdc = IntPtr.Zero;
            uint cBuf = (uint)pbBuf.Length;
            
                factory.CreateImageFromBuffer(
                    pbBuf,
                    cBuf,
                    BufferDisposalFlag.BufferDisposalFlagNone,
                    out pia);

                try
                {
                    
                    Rectangle recB = new Rectangle(recDest.X, recDest.Y, recDest.X + recDest.Width, recDest.Y + recDest.Height);
                    // Other callers locking this Graphics wait while GetHdc and Draw run.
                    Monitor.Enter(g);
                    try
                    {
                        hdc = g.GetHdc();
                        pia.Draw(hdc, ref recB, IntPtr.Zero);            
                    }
                    finally
                    {
                        Monitor.Exit(g);
                    }
                }
                catch (COMException com)
                {
                    // exception is false only on the first pass, so the retry below runs at most
                    // once.
                    if (com.ErrorCode == unchecked((int)0x80004005) && !exception)
                        throwAgain = true;
                }
                catch (ObjectDisposedException)
                {
 
                }
                catch (ArgumentException)
                {
                    
                }
                finally
                {
                    try
                    {
                        if (hdc != IntPtr.Zero)
                            g.ReleaseHdc(hdc);
                        Marshal.ReleaseComObject(pia);
                    }
                    catch (Exception)
                    {

                    } 
                }
                if (throwAgain)
                    DrawMemoryStream(g, recDest, pbBuf, maintainImgRatio, true);
        }
        /// <summary>
        /// Draws a buffer at its own size, read by ImageHeader, with its top-left at (x, y), the
        /// Draw rectangle in left, top, right, bottom form; the three listed failures draw nothing.
        /// </summary>
        public static void DrawMemoryStream(Graphics g,int x,int y, byte[] pbBuf)
        {
            IImage pia;
            IntPtr hdc = IntPtr.Zero;
            uint cBuf = (uint)pbBuf.Length;

            factory.CreateImageFromBuffer(
                pbBuf,
                cBuf,
                BufferDisposalFlag.BufferDisposalFlagNone,
                out pia);

            try
            {                
                Size recB = ImageHeader.GetDimensions(pbBuf);
                hdc = g.GetHdc();
                Rectangle recD = new Rectangle(x, y, x+recB.Width, y+recB.Height);
                pia.Draw(hdc, ref recD, IntPtr.Zero);
            }
            catch (COMException) { }
            catch (ObjectDisposedException) { }
            catch (ArgumentException) { }
            finally
            {
                if (hdc != IntPtr.Zero)
                    g.ReleaseHdc(hdc);
                Marshal.ReleaseComObject(pia);
            } 
        }

        /// <summary>
        /// Draws the picture at the url stretched into the rectangle; see DrawImage.
        /// </summary>
        public static void DrawIcon(IXFItem item, string url, Graphics g, Rectangle rec)
        {
            DrawImage(item, url, g, rec, false);
        }

        /// <summary>
        /// Draws the picture at the url into the rectangle, centred at its own proportions when
        /// maintainImgRatio is set. A picture not cached yet is queued for download and drawn
        /// when the item paints again, which its arrival causes.
        /// </summary>
        public static void DrawImage(IXFItem item, string url, Graphics g, Rectangle rec, bool maintainImgRatio)
        {
            if (string.IsNullOrEmpty(url))
                return;
            string file;
            // A url cached earlier whose file has since been deleted counts as uncached and is
            // downloaded again.
            if (!ImageCache.TryGetValue(url, out file) || !File.Exists(file))
            {
                AddToList(item, url, stream =>
                {
                    CacheImage(url, stream.ToArray());
                    item.Invalidate();
                });
                return;
            }
            if (maintainImgRatio)
            {
                Size size = ImageHeader.GetDimensions(file);
                rec = XFControlUtils.ScaleToFitInside(rec, new Rectangle(0, 0, size.Width, size.Height), true);
            }
            // A rectangle with no area, given or produced by fitting, is skipped.
            if (rec.Width > 0 && rec.Height > 0)
                g.DrawUIFileAlphaChannel(file, rec);
        }

        public static void AddToList(IXFItem item, string Uri, GetImageDelegate callback)
        {
            lock (_list)
            {
                // A second request for a queued url only adds its callback, so one download serves
                // every item asking; Tag stays the first item.
                if (_list.ContainsKey(Uri))
                {
                    //already exists in current download queue
                    _list[Uri].GetImageCallbacks.Add(callback);
                    return;
                }
                
                WebDownloaderWrapper wd = new WebDownloaderWrapper(Uri) { Tag = item };
                wd.GetImageCallbacks.Add(callback);
                // Attached before the start, so a download that finishes at once is not missed.
                wd.DownloadFileComplete += DownloadFileComplete;
                //if Greater than max, then it will get started later;
                if (curImageDownloads <= maxConnections)
                {
                    curImageDownloads++;
                    wd.BeginDownloadFile();
                }
                _list.Add(Uri, wd);      
            }
        }

        /// <summary>
        /// Runs when a wrapper finishes: it frees a slot, clamped at zero, drops the wrapper from
        /// the list, starts queued wrappers not yet downloading while the limit allows, and damages
        /// the first requester's parent so it repaints.
        /// </summary>
        private static void DownloadFileComplete(object sender, EventArgs e)
        {
            WebDownloaderWrapper wd = (WebDownloaderWrapper) sender;         
            lock (_list)
            {
                // The count changes under the same lock as in AddToList.
                curImageDownloads--;
                if (curImageDownloads < 0)
                    curImageDownloads = 0;
                _list.Remove(wd.Url);
                foreach (WebDownloaderWrapper wdq in _list.Values)
                {
                    if (curImageDownloads <= maxConnections && !wdq.IsDownloading)
                    {
                        curImageDownloads++;
                        wdq.BeginDownloadFile();
                    }
                }
                if (wd.Tag is IXFItem)
                {
                    IXFItem item = ((IXFItem) wd.Tag);
                    if (item.Parent == null)
                        return;
                    item.Parent.Damage();
                }             
            }

        }
        /// <summary>
        /// Finds the resource name with getResourceName, then opens it from the assembly of the
        /// item's type or, failing that, of each base type in turn up to the one just below object.
        /// An exception inside the search gives null.
        /// </summary>
        public static MemoryStream GetMemoryAssembly(object item, string Uri)
        {
            Type type = item.GetType();             
            try
            {
                string resource = getResourceName(item, Uri);
                if (string.IsNullOrEmpty(resource))
                    return null;
                MemoryStream memoryStream;
                do 
                {
                    Assembly assembly = type.Assembly;
                    memoryStream = ResourceStream(assembly, resource);
                    if (memoryStream != null || type.BaseType == typeof(object))
                        break;
                    type = type.BaseType;

                } while (true);
                return memoryStream;
               
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Walks the item's type and its base types, looking in each assembly for a name built from
        /// the assembly name, Resources and Uri. Uri back on VGA in assembly XFControls first tries
        /// XFControls.Resources.back_VGA., then XFControls.Resources.back.; the full manifest name
        /// is returned, empty when no assembly in the chain has it.
        /// </summary>
        private static string getResourceName(object item,string Uri)
        {
            ScreenResolution res = GetScreenResolutionNotRotated();
            string ret = "";
            Type type = item.GetType();
            while (string.IsNullOrEmpty(ret))
            {
                // Specifies which namespace the item looks at for resources
                Assembly assembly = type.Assembly;
                string namespaceItem = assembly.GetName().Name;
                // Screen resolution at the end of the file name
                string uriScreen = string.Join(string.Empty,new string[] { Uri, "_",res.ToString() });
                // Get all of the resources that are available
                string[] resources = assembly.GetManifestResourceNames();
                // Check first on whether we can get the uri as passed.
                ret = findResource(resources, namespaceItem, uriScreen, Uri);
                if (!string.IsNullOrEmpty(ret) || type.BaseType == typeof(object))
                {
                    break;
                }
                else
                {
                    type = type.BaseType;
                }
            }
            return ret;
        }
        /// <summary>
        /// Accepts a dot or underscore right after the key, so back_VGA.png and
        /// back_VGA_pressed.png both match the first pass. In the second pass back_ also matches
        /// back_QVGA.png or any suffixed variant; the first match in manifest order is returned.
        /// </summary>
        private static string findResource(string[] resources,string ns,string uriScreen,string Uri)
        {
            string preScreen = ns + ".Resources." + uriScreen + ".";
            string preScreenu = ns + ".Resources." + uriScreen + "_";
            string pre = ns + ".Resources." + Uri + ".";
            string preD = ns + ".Resources." + Uri + "_";
            // A variant for this screen's resolution wins over the plain image.
            foreach (string currentResource in resources)
            {
                if (currentResource.StartsWith(preScreen) ||
                    currentResource.StartsWith(preScreenu))
                    return currentResource;
            }
            foreach (string currentResource in resources)
            {
                if (currentResource.StartsWith(pre) ||
                    currentResource.StartsWith(preD))
                    return currentResource;
            }                      
            return string.Empty;
        }
        /// <summary>
        /// An embedded resource as a MemoryStream, or null. The desktop runtime hands resources
        /// out as an UnmanagedMemoryStream, where the device gave a MemoryStream.
        /// </summary>
        internal static MemoryStream ResourceStream(Assembly assembly, string name)
        {
            // The resource stream is disposed once copied.
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                MemoryStream memoryStream = new MemoryStream();
                CopyStream(stream, memoryStream);
                // Rewound so readers start at the first byte rather than where the copy ended.
                memoryStream.Position = 0;
                return memoryStream;
            }
        }

        /// <summary>
        /// Copies input to output in 8 KB chunks until Read returns 0; neither stream is rewound or
        /// closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8192];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
        /// <summary>
        /// True when the index holds an image element whose uri attribute equals the encrypted url;
        /// only the index is checked, not ImageCache or the file.
        /// </summary>
        public static bool IsCached(string uri)
        {
            return ImageData.Root.Elements().Any(e => e.Name == "image"
                                                      && e.Attribute("uri").Value ==
                                                      XFControlUtils.Encrypt(uri));
        }
        /// <summary>
        /// Writes downloaded bytes to a file under ImageCache in the application directory and
        /// records it in the index and ImageCache. An indexed url is rewritten only when its
        /// updateTime is 5 hours old or more, its file is gone or the time will not parse; a new
        /// url gets a file named by a fresh Guid. The update runs under a lock on the index
        /// document.
        /// </summary>
        public static void CacheImage(string uri, byte[] array)
        {
            XElement child = null;
            string uriEnc = XFControlUtils.Encrypt(uri);

            string current_dir = XFControlUtils.GetCurrent_Directory() + "\\ImageCache";
            if (!Directory.Exists(current_dir))
                Directory.CreateDirectory(current_dir);
            lock (ImageData)
            {
                if ((child = ImageData.Root.Elements("image").FirstOrDefault(e => e.Attribute("uri").Value == uriEnc)) != null)
                {
                    // An entry from an earlier run is known to the cache from now on.
                    ImageCache[uri] = child.Value;
                    DateTime temp = DateTime.Now;
                    try
                    {
                        temp = DateTime.Parse(child.Attribute("updateTime").Value);
                        // An entry updated at 10:00 is skipped at 14:00, since 15:00 is later, and
                        // rewritten from 15:00 on.
                        if (temp.AddHours(5) > DateTime.Now && File.Exists(child.Value))
                            return;
                    }
                    catch
                    {

                    }
                }
                if (child !=null)
                {
                    child.Attribute("updateTime").SetValue(DateTime.Now.ToString());
                    try
                    {
                        ImageData.Save(xmlPath);
                    }
                    catch (ArgumentException)
                    {

                    }
                    string file = child.Value;
                    // FileMode.Create truncates the old file, so a shorter download leaves no
                    // stale bytes at the end.
                    using (FileStream s = File.Open(file, FileMode.Create))
                    {
                        using (BinaryWriter w = new BinaryWriter(s))
                            w.Write(array);
                    }
                }
                else
                {
                    Guid guid = Guid.NewGuid();
                    // The extension is the text after the url's last dot: a.JPG keeps JPG since
                    // IsImage lowercases before checking, while a url without an image extension
                    // gets .png.
                    string ext = uri.Split('.').Last();
                    string file = current_dir + "\\" + guid;
                    if (IsImage(uri))
                        file += "." + ext;
                    else
                        file += ".png";
                    lock (typeof(XFGraphics))
                    {
                        // A fresh Guid name does not exist yet, so OpenOrCreate creates the file.
                        using (FileStream s = File.Open(file, FileMode.OpenOrCreate))
                        {
                            using (BinaryWriter w = new BinaryWriter(s))
                                w.Write(array);
                        }
                    }

                    child = new XElement("image", new XAttribute("uri", uriEnc), new XAttribute("updateTime", DateTime.Now.ToString()), file);
                    ImageData.Root.Add(child);
                    try
                    {
                        ImageData.Save(xmlPath);
                    }
                    catch (ArgumentException)
                    {

                    }
                    ImageCache.Add(uri, child.Value);
                }
            }
        }
        /// <summary>
        /// Tests the text after the last dot, lowercased, against IMAGES: photo.JPEG is an image,
        /// and a name with no dot is tested as a whole.
        /// </summary>
        public static bool IsImage(string fileName)
        {
            return IMAGES.Contains(fileName.ToLower().Split('.').Last());
        }
        /// <summary>
        /// Callback type queued with each download; DrawImage's callback turns the stream into
        /// bytes with ToArray for CacheImage.
        /// </summary>
        public delegate void GetImageDelegate(MemoryStream stream);
    }
}
