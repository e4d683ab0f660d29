/*
 * Sends HTTP requests and returns response bodies as strings: form posts, GET downloads built on a
 * retrying raw fetch, multipart file uploads with progress callbacks, and general requests by
 * verb. Every request takes LoginTimeOut as its timeout, and GetRawResponse and MakeRequest also
 * read useEmptyProxy. DownloadJSON and both DownloadHTML overloads go through GetRawResponse. They
 * store the cookies of the answer in the given CookieManager and read the body through
 * AsyncWebDownloader.DeflateStream. Uploads read image files through getImageBytes, which
 * re-encodes them as PNG only when ResizeImages is set.
 */
#pragma warning disable RedundantUsingDirective

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Net;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using System.Threading;

namespace XFControls.Utils
{
	public class WebDownloader
	{
		/// <summary>
		/// Sent as the User-Agent header by PostData, GetRawResponse and MakeRequest;
		/// GetFileQueryResponse does not set it.
		/// </summary>
		private static string userAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC1; .NET CLR 2.0.50727; " +
			"InfoPath.2; MS-RTC LM 8; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";

		/// <summary>
		/// Timeout in milliseconds (10 seconds) for every request made here; being public and
		/// static, a change affects all later calls from anywhere.
		/// </summary>
		public static int LoginTimeOut = 10 * 1000;
		internal const string VERSION = "1.0";
		/// <summary>
		/// PREFIX and NEWLINE frame the multipart parts in GetFileQueryResponse: each part opens
		/// with PREFIX, the boundary and NEWLINE, and the body closes with NEWLINE, PREFIX,
		/// boundary, PREFIX, NEWLINE.
		/// </summary>
		internal const string PREFIX = "--";
		internal const string NEWLINE = "\r\n";
		internal const string ANDCLAUSE = " AND";
		/// <summary>
		/// Bounds the loop in GetRawResponse; each pass can make two requests, so a URL that keeps
		/// failing is tried up to 12 times before null is returned.
		/// </summary>
		private const int _webRetries = 6;

		/// <summary>
		/// When true, GetRawResponse and MakeRequest connect without a proxy; PostData and
		/// GetFileQueryResponse never set a proxy.
		/// </summary>
		public static bool useEmptyProxy = true;

		/// <summary>
		/// Posts poststring as a UTF-8 form body with the cookies of cookieManager and returns the
		/// response text. A null or empty poststring returns null without any request, and a
		/// WebException from the response returns an empty string. The request stream is opened and
		/// written before the try, so errors while sending reach the caller.
		/// </summary>
		public static string PostData(string url, string poststring, CookieManager cookieManager)
		{
			if (string.IsNullOrEmpty(poststring))
				return null;

			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
			// Cookies are attached before the request stream is opened, since headers can't change
			// once the body has started.
			cookieManager.PublishCookies(webRequest);
			webRequest.Method = "POST";
			webRequest.ContentType = "application/x-www-form-urlencoded";
			webRequest.UserAgent = userAgent;
			webRequest.AllowAutoRedirect = true;
			webRequest.KeepAlive = false;
			webRequest.Timeout = LoginTimeOut;

			byte[] PostData = Encoding.UTF8.GetBytes(poststring);

			// ContentLength is the byte count of the UTF-8 encoding, not the string length; "é" is
			// one character but two bytes.
			webRequest.ContentLength = PostData.Length;
			Stream newStream = webRequest.GetRequestStream();
			newStream.Write(PostData, 0, PostData.Length);
			newStream.Close();

			try
			{
				using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					// Cookies from the answer go back into the same manager, so later calls with
					// it carry them.
					if (webResponse != null)
						cookieManager.StoreCookies(webResponse);
					else
						return "";
					using (Stream responseStream = webResponse.GetResponseStream())
					using (StreamReader responseReader = new StreamReader(responseStream))
					{
						string text = responseReader.ReadToEnd();
						return text;
					}
				}
			}
			catch (WebException) { }

			return "";
		}
		/// <summary>
		/// Returns the open response of a GET to url, or null after _webRetries failed passes; the
		/// caller owns the response and must dispose it. Each pass tries a request with the full
		/// Accept header and, if that throws, a second one without it. There is no delay between
		/// tries.
		/// </summary>
		public static HttpWebResponse GetRawResponse(string url, CookieManager cookieManager)
		{
			HttpWebResponse wr;

			int count = 0;
			HttpWebRequest webRequest;
			string content;
			while (count < _webRetries)
			{
				try
				{
					{
						webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
						webRequest.UserAgent = userAgent;
						// Allows gzip or deflate bodies; DownloadJSON and MakeRequest read their
						// responses through AsyncWebDownloader.DeflateStream.
						webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
						webRequest.Accept = "image/gif, image/jpeg, image/pjpeg, application/x-ms-application, application/vnd.ms-xpsdocument, " +
													"application/xaml+xml, application/x-ms-xbap, application/vnd.ms-excel, application/vnd.ms-powerpoint, " +
													"application/msword, */*";
						webRequest.Timeout = LoginTimeOut;
						webRequest.Method = "GET";
						webRequest.KeepAlive = false;
						if (useEmptyProxy)
						{
							webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
						}
						// Cookies are published on each new request object, because a request that
						// has failed can't be sent again.
						cookieManager.PublishCookies(webRequest);

						wr = (HttpWebResponse)webRequest.GetResponse();
						return wr;
					}
				}
				catch (Exception e)
				{
					try
					{
						{
							webRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
							webRequest.UserAgent = userAgent;
							webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
							webRequest.Timeout = LoginTimeOut;
							webRequest.Method = "GET";
							webRequest.KeepAlive = false;
							if (useEmptyProxy)
							{
								webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
							}
							cookieManager.PublishCookies(webRequest);

							// Logs the first failure of this pass before the second try.
							Debug.log("Type: GetRawResponse 1 - " + e.Message + " - " + e.StackTrace, DebugType.ERROR);
							Debug.log(webRequest.Address + "", DebugType.URL);
							wr = (HttpWebResponse)webRequest.GetResponse();
							return wr;
						}
					}
					catch (Exception ex)
					{
						content = "";
						// When the second try gets an error status, the body of that answer is
						// read and logged and the loop goes on; a second failure with no answer,
						// such as a timeout, is not logged.
						if (ex is WebException && ((WebException)ex).Response != null)
						{
							using (var er = ((WebException)ex).Response)
							using (var sm = er.GetResponseStream())
							using (var sr = new StreamReader(sm))
							{
								content = sr.ReadToEnd();
								Debug.log("Type: GetRawResponse 2- " + ex.Message + " - " + ex.StackTrace + "\n\r\n\r" + content, DebugType.ERROR);
								Debug.log(er.ResponseUri + "", DebugType.URL);
							}
						}
					}
					finally
					{
						// Runs whether the second try returned or threw, but a return leaves the
						// method, so only failed passes are counted.
						count++;
					}
				}
			}
			wr = null;
			return wr;

		}

		public static string DownloadJSON(string url)
		{
			return DownloadJSON(url, new CookieManager());
		}
		/// <summary>
		/// Fetches url through GetRawResponse and returns the body as text. It returns an empty
		/// string when every try failed or an exception occurred while reading. Cookies from the
		/// answer are stored back into cookieManager.
		/// </summary>
		public static string DownloadJSON(string url, CookieManager cookieManager)
		{
			string s = "";
			try
			{
				using (HttpWebResponse wr = GetRawResponse(url, cookieManager))
				{
					if (wr != null)
						cookieManager.StoreCookies(wr);
					else
						return s;
					using (Stream inputStream = AsyncWebDownloader.DeflateStream(wr))
					using (StreamReader streamReader = new StreamReader(inputStream))
					{
						s = streamReader.ReadToEnd();
					}
				}
			}
			catch (Exception ex)
			{
				string content = "";
				if (ex is WebException)
				{
					using (HttpWebResponse wr = (HttpWebResponse)((WebException)ex).Response)
					using (Stream inputStream = AsyncWebDownloader.DeflateStream(wr))
					using (StreamReader streamReader = new StreamReader(inputStream))
					{
						content = streamReader.ReadToEnd();
					}
				}
			}
			return s;
		}

		/// <summary>
		/// Same as DownloadJSON with a fresh CookieManager; the body is returned as read, whatever
		/// its content type.
		/// </summary>
		public static string DownloadHTML(string url)
		{
			return DownloadJSON(url, new CookieManager());
		}
		public static string DownloadHTML(string url, CookieManager cookieManager)
		{
			return DownloadJSON(url, cookieManager);
		}

		/// <summary>
		/// Builds a multipart/form-data body in memory: the text fields, one file part named
		/// "source", then the closing boundary. It returns the response body, the error body
		/// when the server answers with an error status, or an empty string when no answer comes.
		/// </summary>
		public static string GetFileQueryResponse(IEnumerable<KeyValuePair<string, string>> parameterDictionary, FileSystemInfo uploadFile, string contentType, string url,
				Delegate callBack)
		{
			string retval;
			// The boundary is the current tick count in hexadecimal (255 ticks would give "ff")
			// and is repeated in the Content-Type header below.
			string boundaryString = DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);

			string containerUrl = url;

			// For video/avi every occurrence of "api." in the URL becomes "api-video.", not only
			// one in the host name.
			if (contentType == "video/avi")
			{
				containerUrl = containerUrl.Replace("api.", "api-video.");
			}


			StringBuilder sb = new StringBuilder();

			// Each text field becomes its own part, and the values are written as they are,
			// without escaping.
			foreach (KeyValuePair<string, string> keyValuePair in parameterDictionary)
			{
				sb.Append(PREFIX).Append(boundaryString).Append(NEWLINE);
				sb.Append("Content-Disposition: form-data; name=\"").Append(keyValuePair.Key).Append("\"");
				sb.Append(NEWLINE);
				sb.Append(NEWLINE);
				sb.Append(keyValuePair.Value);
				sb.Append(NEWLINE);
			}

			sb.Append(PREFIX).
				Append(boundaryString).Append(NEWLINE);
			sb.Append("Content-Disposition: form-data; name=\"source\"; filename=\"").Append(uploadFile.Name).
				Append("\"").Append(NEWLINE);
			sb.Append("Content-Type: ").Append(contentType).Append(NEWLINE).Append(NEWLINE);

			byte[] binaryDataBuffer;
			// Image files go through getImageBytes, which can re-encode them as PNG while the part
			// header still names contentType.
			if (XFGraphics.IsImage(uploadFile.FullName))
				binaryDataBuffer = getImageBytes(uploadFile.FullName, ResizeImages);
			else
			{
				using (FileStream fs = File.Open(uploadFile.FullName, FileMode.Open))
				{
					binaryDataBuffer = new byte[fs.Length];
					fs.Read(binaryDataBuffer, 0, binaryDataBuffer.Length);
				}
			}

			byte[] sbytes = Encoding.UTF8.GetBytes(sb.ToString());

			byte[] ebytes = Encoding.UTF8.GetBytes(NEWLINE + PREFIX + boundaryString + PREFIX + NEWLINE);


			HttpWebRequest hwRequest = (HttpWebRequest)WebRequest.Create(containerUrl);
			hwRequest.Accept = "*/*";
			// ContentLength must equal the bytes written below exactly: header text, file bytes
			// and closing boundary.
			hwRequest.ContentLength = sbytes.Length + binaryDataBuffer.Length + ebytes.Length;
			hwRequest.ContentType = "multipart/form-data; boundary=" + boundaryString;
			hwRequest.Method = "POST";
			hwRequest.KeepAlive = false;
			hwRequest.Timeout = LoginTimeOut;
			hwRequest.AllowWriteStreamBuffering = true;

			// A request that gets no answer at all, such as a refused connection or a timeout,
			// returns an empty result.
			retval = "";
			try
			{
				using (Stream requestStream = hwRequest.GetRequestStream())
				{
					requestStream.Write(sbytes, 0, sbytes.Length);
					int x = 0;
					int len = binaryDataBuffer.Length;
					// Writes the file in 4096-byte chunks at offset x*4096; 10000 bytes go out as
					// 4096, 4096 and 1808.
					while (len > 0)
					{
						if (len - 4096 > 0)
							requestStream.Write(binaryDataBuffer, (x++) * (4096), 4096);
						else
							requestStream.Write(binaryDataBuffer, (x++) * (4096), len);
						len -= 4096;
						if (callBack != null && callBack is EventHandler<PercentCompleteArgs>)
						{
							// After the last chunk len is zero or negative, which counts as all sent;
							// 10000 bytes report 40, 81 and then 100. An empty file never enters the
							// loop and reports nothing.
							double percentFinished = ((double)(binaryDataBuffer.Length - Math.Max(len, 0)) / (double)binaryDataBuffer.Length);
							percentFinished *= 100;
							((EventHandler<PercentCompleteArgs>)callBack)(null,
									new PercentCompleteArgs((int)percentFinished));
						}
					}

					requestStream.Write(ebytes, 0, ebytes.Length);
				}

				using (HttpWebResponse hwResponse = (HttpWebResponse)hwRequest.GetResponse())
				using (Stream responseStream = hwResponse.GetResponseStream())
				using (StreamReader responseReader = new StreamReader(responseStream))
				{
					retval = responseReader.ReadToEnd();
				}
			}
			catch (WebException ex)
			{
				// An error status still carries a body, and that body is returned as the result.
				if (ex.Response != null)
				using (WebResponse wr = ex.Response)
				using (Stream responseStream = wr.GetResponseStream())
				using (StreamReader responseReader = new StreamReader(responseStream))
				{
					retval = responseReader.ReadToEnd();
				}
			}
			return retval;
		}

		/// <summary>
		/// Sends a request with the given verb and returns the body, the error body on a
		/// WebException, or an empty string when no error body comes. For GET the args are encoded
		/// onto the URL, and for POST and DELETE they become an ASCII form body; other verbs send
		/// no args.
		/// </summary>
		public static String MakeRequest(Uri url,
				HttpVerb httpVerb, Dictionary<string, String> args)
		{
			if (args != null && args.Keys.Count > 0 && httpVerb == HttpVerb.GET)
			{
				url = new Uri(url + RequestUtil.EncodeDictionary(args, true));
			}

			// Replacing null with an empty dictionary lets POST and DELETE encode a body even when
			// no args were given.
			if (args == null)
				args = new Dictionary<string, String>();

			var req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = httpVerb.ToString();
			req.UserAgent = userAgent;
			req.Timeout = LoginTimeOut;
			req.KeepAlive = false;
			req.AllowAutoRedirect = true;
			if (useEmptyProxy)
			{
				req.Proxy = GlobalProxySelection.GetEmptyWebProxy();
			}
			req.Headers.Add("Accept-Encoding", "gzip, deflate");

			// encoded post/delete data
			if (httpVerb == HttpVerb.POST || httpVerb == HttpVerb.DELETE)
			{
				var requestData = RequestUtil.EncodeDictionary(args, false);
				// ASCIIEncoding turns any character above 127 into a question mark, so the encoded
				// string has to be pure ASCII for the body to match args.
				var encoding = new ASCIIEncoding();
				var byteData = encoding.GetBytes(requestData);

				req.ContentType = "application/x-www-form-urlencoded";
				req.ContentLength = byteData.Length;
				req.Accept = "image/gif, image/jpeg, image/pjpeg, application/x-ms-application, application/vnd.ms-xpsdocument, " +
					"application/xaml+xml, application/x-ms-xbap, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, " +
					"application/vnd.xfdl; version=\"6.5.0\", application/x-shockwave-flash, */*";

				req.Method = httpVerb.ToString();
				req.ProtocolVersion = new Version(1, 1);

				req.Headers.Add("Accept-Language: en-us");
				req.Headers.Add("Cache-Control: no-cache");
				// The body is written before the try, so errors while connecting or sending reach
				// the caller rather than the logging below.
				using (var postDataStream = req.GetRequestStream())
				{
					postDataStream.Write(byteData, 0, byteData.Length);
				}
			}
			try
			{
				using (var resp = (HttpWebResponse)req.GetResponse())
				using (Stream stream = AsyncWebDownloader.DeflateStream(resp))
				using (StreamReader streamReader = new StreamReader(stream))
				{
					return streamReader.ReadToEnd();
				}
			}
			catch (WebException e)
			{
				Debug.log("Type: MakeRequest- " + e.Message + " - " + e.StackTrace, DebugType.ERROR);
				Debug.log(req.Address + "", DebugType.URL);

				// e.Response is null when no answer came, as after a timeout; using accepts null,
				// and the check below then falls through to the empty string.
				using (WebResponse wr = e.Response)
				{
					if (wr != null)
					{
						// An error body is packed like any other answer.
						using (Stream responseStream = AsyncWebDownloader.DeflateStream((HttpWebResponse)wr))
						using (StreamReader responseReader = new StreamReader(responseStream))
						{
							string message = responseReader.ReadToEnd();
							return message;
						}
					}
				}
				return "";
			}
		}

		/// <summary>
		/// Read by GetFileQueryResponse for every image upload; while false, image files are sent
		/// byte for byte.
		/// </summary>
		public static bool ResizeImages = false;

		/// <summary>
		/// Returns the file bytes unchanged when resize is false. Otherwise an image under 720
		/// pixels on both sides is re-encoded as PNG at its own size, and a larger one is replaced
		/// by the PNG of XFGraphics.CreateThumbnailFromFile called with 720 and 720. A 700x700
		/// image is re-encoded at 700x700, while an 800x600 image takes the thumbnail path.
		/// </summary>
		private static byte[] getImageBytes(string fileName, bool resize)
		{
			byte[] ret = new byte[0];
			if (!resize)
			{
				using (FileStream fs = File.Open(fileName, FileMode.Open))
				{
					ret = new byte[fs.Length];
					fs.Read(ret, 0, ret.Length);
					return ret;
				}
			}

			using (MemoryStream ms = new MemoryStream())
			{
				try
				{
					// GetBitmap retries once after an OutOfMemoryException and then rethrows; the
					// catch below sends that case to the thumbnail path as well.
					using (var bm = XFBitmapFactory.GetBitmap(fileName))
						// don't touch the image if it is already smaller than 720x720
						if (bm.Width < 720 && bm.Height < 720)
						{
							// for good measure, we will save it back as a PNG
							bm.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
							ret = ms.ToArray();
							return ret;
						}
				}
				catch (OutOfMemoryException) { }

				// Reached for images of 720 pixels or more on either side, or when loading or
				// saving the small image ran out of memory.
				using (var tn = XFGraphics.CreateThumbnailFromFile(fileName, 720, 720))
				{
					tn.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					ret = ms.ToArray();
				}
			}
			return ret;
		}

	}
}
