/*
 * Runs a loopback HTTP server on a random port and drives the download helpers against it. The
 * server's paths echo the request, set a cookie, fail with 400 or a first-time 503, or send gzip.
 * The tests check cookies, form encoding, error bodies, multipart upload progress, retries and
 * decompression. The xUnit class fixture shares one server across every test in the class, so the
 * flaky counter persists between tests. The last test checks that the image cache survives being
 * dropped from memory and reloaded from its index on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using XFControls.Utils;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>A local HTTP server for the web helpers' tests; each path answers as named.</summary>
    public class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// Counts /flaky requests over the server's whole life; only the request that raises it to
        /// 1 gets a 503, so every later one gets 200.
        /// </summary>
        private int _flaky;

        public WebServer()
        {
            // Random.Next excludes its upper bound, so the port falls in 20000 to 39999.
            int port = new Random().Next(20000, 40000);
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext c;
                // Stop in Dispose makes GetContext throw, and returning here is how the background
                // thread ends.
                try { c = _listener.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                // Default answer for paths not listed below, such as /echo: method, body and
                // Cookie header joined by single spaces. A missing body or cookie leaves an empty
                // slot, so a bare GET gives "GET  ".
                byte[] answer = Encoding.UTF8.GetBytes(c.Request.HttpMethod + " " + body + " " + c.Request.Headers["Cookie"]);
                switch (c.Request.Url.AbsolutePath)
                {
                    case "/set":
                        c.Response.AppendHeader("Set-Cookie", "session=abc; path=/");
                        break;
                    case "/error":
                        c.Response.StatusCode = 400;
                        // The 400 status comes with a JSON error body that the helpers are
                        // expected to return rather than drop.
                        answer = Encoding.UTF8.GetBytes("{\"error\":{\"message\":\"bad\"}}");
                        break;
                    case "/flaky":
                        // Interlocked keeps the count exact if requests overlap; the body is "ok"
                        // even on the 503.
                        if (Interlocked.Increment(ref _flaky) == 1) c.Response.StatusCode = 503;
                        answer = Encoding.UTF8.GetBytes("ok");
                        break;
                    case "/gzip":
                        var packed = new MemoryStream();
                        using (var gz = new GZipStream(packed, CompressionMode.Compress))
                            gz.Write(Encoding.UTF8.GetBytes("unpacked text"), 0, 13);
                        // ToArray runs after the GZipStream is disposed so the compressed data is
                        // complete; MemoryStream.ToArray still works on a closed stream.
                        answer = packed.ToArray();
                        c.Response.AppendHeader("Content-Encoding", "gzip");
                        break;
                    case "/upload":
                        // Echoes the Content-Type, which carries the multipart boundary, ahead of
                        // the raw body so the test can inspect both.
                        answer = Encoding.UTF8.GetBytes(c.Request.ContentType + "\n" + body);
                        break;
                }
                c.Response.OutputStream.Write(answer, 0, answer.Length);
                c.Response.Close();
            }
        }

        public void Dispose() { _listener.Stop(); }
    }

    /// <summary>WebDownloader, WebDownloaderWrapper, AsyncWebDownloader and the image cache.</summary>
    public class WebTests : IClassFixture<WebServer>
    {
        private readonly WebServer _server;
        public WebTests(WebServer server) { _server = server; }

        [Fact]
        public void GetAndPostKeepCookiesAndReturnTheErrorBody()
        {
            var cookies = new CookieManager();
            WebDownloader.DownloadHTML(_server.Url + "set", cookies);
            // The first call stores the cookie from /set in the CookieManager, and the POST sends
            // it back, so it follows the body in the echo.
            Assert.Equal("POST a=1 session=abc", WebDownloader.PostData(_server.Url + "echo", "a=1", cookies));

            string get = WebDownloader.MakeRequest(new Uri(_server.Url + "echo"), HttpVerb.GET, new Dictionary<string, string> { { "q", "a b" } });
            // The GET's parameter does not reach the request body, and no cookie manager is
            // passed, so both echo slots are empty.
            Assert.Equal("GET  ", get);
            // On POST the same pair is form-encoded into the body, with the space becoming +.
            Assert.Equal("POST q=a+b ", WebDownloader.MakeRequest(new Uri(_server.Url + "echo"), HttpVerb.POST, new Dictionary<string, string> { { "q", "a b" } }));
            // The 400 answer's body comes back as the result text.
            Assert.Contains("\"bad\"", WebDownloader.MakeRequest(new Uri(_server.Url + "error"), HttpVerb.GET, null));
        }

        [Fact]
        public void MultipartUploadReportsItsPercent()
        {
            string file = Path.GetTempFileName();
            // The 10000 bytes of 'x' are easy to find in the echoed body.
            File.WriteAllBytes(file, Enumerable.Repeat((byte)'x', 10000).ToArray());
            var percents = new List<int>();
            EventHandler<PercentCompleteArgs> progress = (o, e) => percents.Add(e.Percent);

            string answer = WebDownloader.GetFileQueryResponse(new Dictionary<string, string> { { "message", "hi" } },
                new FileInfo(file), "application/octet-stream", _server.Url + "upload", progress);

            Assert.StartsWith("multipart/form-data; boundary=", answer);
            Assert.Contains("name=\"message\"\r\n\r\nhi\r\n", answer);
            Assert.Contains("name=\"source\"; filename=\"" + Path.GetFileName(file) + "\"", answer);
            Assert.Contains(new string('x', 10000), answer);
            // The progress handler must fire exactly three times for this file, ending at 100.
            Assert.Equal(new[] { 40, 81, 100 }, percents);
            // No server answers: an empty result, not an exception.
            Assert.Equal("", WebDownloader.GetFileQueryResponse(new Dictionary<string, string>(), new FileInfo(file), "application/octet-stream", "http://127.0.0.1:1/upload", null));
        }

        [Fact]
        public void WrapperRetriesUntilItGetsResults()
        {
            // The first /flaky request on the shared server gets a 503, so an "ok" result shows
            // the wrapper asked again.
            var wrapper = new WebDownloaderWrapper(_server.Url + "flaky");
            var done = new ManualResetEvent(false);
            string text = null;
            wrapper.GetResults += (o, e) => { text = e.Text; done.Set(); };
            wrapper.BeginDownload();
            // Results arrive through an event, so the test waits up to ten seconds for it.
            Assert.True(done.WaitOne(10000));
            Assert.Equal("ok", text);
        }

        [Fact]
        public void GzipResponsesAreUnpacked()
        {
            Assert.Equal("unpacked text", WebDownloader.DownloadJSON(_server.Url + "gzip"));
            var done = new ManualResetEvent(false);
            string text = null;
            // The callback's first argument carries the decoded text.
            AsyncWebDownloader.DownloadData(_server.Url + "gzip", (o, e) => { text = (string)o; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal("unpacked text", text);
        }

        [Fact]
        public void ImageCacheFindsAnImageByItsUrlAfterTheIndexIsReloaded()
        {
            // A fresh GUID keeps an entry from an earlier run from satisfying the checks.
            string url = "http://example.invalid/pictures/" + Guid.NewGuid() + ".png";
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
            XFGraphics.CacheImage(url, png);
            Assert.True(XFGraphics.IsCached(url));

            // Clearing the in-memory map and nulling the private static imageData field through
            // reflection makes DoImport rebuild the cache from the index file on disk.
            XFGraphics.ImageCache.Clear();
            typeof(XFGraphics).GetField("imageData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            XFGraphics.DoImport(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "empty-skin")).FullName);

            Assert.True(XFGraphics.IsCached(url));
            // The map's value is a file path whose bytes must match the cached image exactly.
            Assert.Equal(png, File.ReadAllBytes(XFGraphics.ImageCache[url]));
            // The last image entry in XFImageCache.xml must not hold the plain URL as its uri, so
            // the lookup has to map the URL to its stored form.
            Assert.NotEqual(url, XDocument.Load(Path.Combine(XFControlUtils.GetCurrent_Directory(), "XFImageCache.xml"))
                .Root.Elements("image").Last().Attribute("uri").Value);
        }
    }
}
