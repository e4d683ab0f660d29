/*
 * Creates Bitmap objects and recovers once from an OutOfMemoryException when loading from a file
 * or stream or making a blank bitmap of a given size. It logs the memory status, runs a full
 * garbage collection and the pending finalizers, then tries again with the flag set, so a second
 * failure is thrown to the caller. The overloads taking an Image or a PixelFormat construct
 * directly with no retry. IBitmapImageToBitmap copies the pixels of an IBitmapImage into a new
 * 16-bit RGB565 Bitmap through CopyMemory.
 */
#pragma warning disable RedundantUsingDirective

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace XFControls.Utils
{
	public static class XFBitmapFactory
	{
		public static Bitmap GetBitmap(string file)
		{
			return GetBitmap(file, false);
		}
		/// <summary>
		/// ex marks the second attempt: false catches an OutOfMemoryException and retries, true
		/// rethrows it, so the recursion stops after one retry.
		/// </summary>
		public static Bitmap GetBitmap(string file, bool ex)
		{
			try
			{
				return new Bitmap(file);
			}
			catch (OutOfMemoryException)
			{
				if (ex)
					throw;
				XFControlUtils.LogInfo(XFControlUtils.GetMemoryStatus(), "OOME");
				GC.Collect();
				GC.WaitForPendingFinalizers();
				return GetBitmap(file, true);
			}
		}

		public static Bitmap GetBitmap(Image image)
		{
			return new Bitmap(image);
		}

		public static Bitmap GetBitmap(Stream stream)
		{
			return GetBitmap(stream, false);
		}
		/// <summary>
		/// The retry reads the same stream again from where the first attempt started.
		/// </summary>
		public static Bitmap GetBitmap(Stream stream, bool ex)
		{
			// A stream that can't seek gives no position to return to, so its retry starts
			// wherever the failed attempt stopped reading.
			long start = stream.CanSeek ? stream.Position : 0;
			try
			{
				return new Bitmap(stream);
			}
			catch (OutOfMemoryException)
			{
				if (ex)
					throw;
				XFControlUtils.LogInfo(XFControlUtils.GetMemoryStatus(), "OOME");
				GC.Collect();
				GC.WaitForPendingFinalizers();
				if (stream.CanSeek)
					stream.Position = start;
				return GetBitmap(stream, true);
			}
		}

		public static Bitmap GetBitmap(int width, int height, PixelFormat format)
		{
			return new Bitmap(width, height, format);
		}
		public static Bitmap GetBitmap(int width, int height)
		{
			return CreateBitmap(width, height, false);
		}
		/// <summary>
		/// Same single retry as the file and stream loaders, for a blank bitmap of width by height.
		/// </summary>
		private static Bitmap CreateBitmap(int width, int height, bool ex)
		{
			try
			{
				return new Bitmap(width, height);
			}
			catch (OutOfMemoryException)
			{
				if (ex)
					throw;
				XFControlUtils.LogInfo(XFControlUtils.GetMemoryStatus(), "OOME");
				GC.Collect();
				GC.WaitForPendingFinalizers();
				return CreateBitmap(width, height, true);
			}
		}

		/// <summary>
		/// Locks the whole source image as 16-bit RGB565 and creates a Bitmap of the same size and
		/// format. It copies Height times the source Stride bytes into it and then unlocks both. A
		/// null source throws ArgumentNullException.
		/// </summary>
		public static Bitmap IBitmapImageToBitmap(IBitmapImage imageBitmap)
		{
			if (imageBitmap == null)
			{
				throw new ArgumentNullException();
			}

			Size dimensions;
			imageBitmap.GetSize(out dimensions);
			Rectangle rect = new Rectangle(0, 0, dimensions.Width, dimensions.Height);
			BitmapData bitmapData;
			imageBitmap.LockBits(ref rect, 0, PixelFormatID.PixelFormat16bppRGB565, out bitmapData);
			Bitmap bitmap = new Bitmap((int)bitmapData.Width, (int)bitmapData.Height, PixelFormat.Format16bppRgb565);
			System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly,
					PixelFormat.Format16bppRgb565);
			CopyMemory(bmpData.Scan0, bitmapData.Scan0, ((int)bitmapData.Height * bitmapData.Stride));
			imageBitmap.UnlockBits(ref bitmapData);
			bitmap.UnlockBits(bmpData);
			return bitmap;
		}

		/// <summary>
		/// Copies cbSize bytes from pSrc to pDst through a 64 KB managed buffer; null or -1
		/// pointers and a size of zero or less throw ArgumentException. For 150000 bytes the loop
		/// copies two 65536-byte blocks and the last step copies 18928, while exactly 65536 bytes
		/// skips the loop and goes in one residual copy.
		/// </summary>
		private static void CopyMemory(IntPtr pDst, IntPtr pSrc, int cbSize)
		{
			if (pDst == IntPtr.Zero || pSrc == IntPtr.Zero || cbSize <= 0 ||
					pDst.ToInt32() == -1 || pSrc.ToInt32() == -1)
			{
				throw new ArgumentException();
			}
			// Copy data bytes by buffer
			Byte[] buffer = new byte[65536];
			while (cbSize > 65536)
			{
				Marshal.Copy(pSrc, buffer, 0, 65536);
				Marshal.Copy(buffer, 0, pDst, 65536);
				cbSize -= 65536;
				// Both pointers advance by the block size through 32-bit int arithmetic.
				pDst = (IntPtr)((int)pDst + 65536);
				pSrc = (IntPtr)((int)pSrc + 65536);
			}
			// Copy residual bytes
			Marshal.Copy(pSrc, buffer, 0, cbSize);
			Marshal.Copy(buffer, 0, pDst, cbSize);
		}
	}
}
