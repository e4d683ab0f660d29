using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace XFControls.Utils
{
    /// <summary>
    /// Asynchronous web calls for WebDownloaderWrapper. Each call reports once through its
    /// callback, on a pool thread: the sender is the body (a string, or a MemoryStream for file
    /// downloads) and the SuccessEventArgs tell whether it arrived. No response, or a server error
    /// (5xx), counts as a failure, which the wrapper retries.
    /// </summary>
    public static class AsyncWebDownloader
    {
        public static IAsyncResult MakeRequest(Uri url, HttpVerb httpVerb, Dictionary<string, string> args,
            EventHandler<SuccessEventArgs> callback)
        {
            if (args != null && args.Count > 0 && httpVerb == HttpVerb.GET)
                url = new Uri(url + RequestUtil.EncodeDictionary(args, true));

            HttpWebRequest request = CreateRequest(url.ToString());
            request.Method = httpVerb.ToString();

            byte[] data = null;
            if (httpVerb != HttpVerb.GET)
            {
                data = Encoding.ASCII.GetBytes(RequestUtil.EncodeDictionary(args ?? new Dictionary<string, string>(), false));
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
            }
            return Begin(request, data, callback, false);
        }

        public static IAsyncResult DownloadData(string url, EventHandler<SuccessEventArgs> callback)
        {
            return Begin(CreateRequest(url), null, callback, false);
        }

        public static IAsyncResult DownloadDataFile(string url, EventHandler<SuccessEventArgs> callback)
        {
            return Begin(CreateRequest(url), null, callback, true);
        }

        /// <summary>
        /// Stops a call that is still running; its callback then reports a failure.
        /// </summary>
        public static void ClearAsync(IAsyncResult result)
        {
            if (result == null)
                return;
            RequestState state = result.AsyncState as RequestState;
            if (state != null)
                state.Request.Abort();
        }

        /// <summary>
        /// The body of a response, unpacked when it is sent gzip or deflate encoded. Null for no
        /// response.
        /// </summary>
        public static Stream DeflateStream(HttpWebResponse response)
        {
            if (response == null)
                return null;
            Stream stream = response.GetResponseStream();
            string encoding = (response.ContentEncoding ?? "").ToLower();
            if (encoding.Contains("gzip"))
                return new GZipInputStream(stream);
            if (encoding.Contains("deflate"))
                return new InflaterInputStream(stream);
            return stream;
        }

        private static HttpWebRequest CreateRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = WebDownloader.LoginTimeOut;
            request.KeepAlive = false;
            request.AllowAutoRedirect = true;
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            if (WebDownloader.useEmptyProxy)
                request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            return request;
        }

        private static IAsyncResult Begin(HttpWebRequest request, byte[] data, EventHandler<SuccessEventArgs> callback, bool asStream)
        {
            RequestState state = new RequestState(request, (body, e) =>
            {
                if (!e.Success)
                    callback(null, e);
                else if (asStream)
                    callback(body, e);
                else
                    using (StreamReader reader = new StreamReader((MemoryStream)body))
                        callback(reader.ReadToEnd(), e);
            }, data);
            // Mono's web stack carries on its asynchronous work on the caller's synchronization
            // context, so a request started on a UI thread would wait for that thread's message
            // loop, and its callback would run there. It starts without one.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                if (data != null)
                    return request.BeginGetRequestStream(WriteBody, state);
                return request.BeginGetResponse(ReadResponse, state);
            }
            catch (WebException)
            {
                state.OnComplete(null, new SuccessEventArgs(false));
                return null;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private static void WriteBody(IAsyncResult result)
        {
            RequestState state = (RequestState)result.AsyncState;
            try
            {
                using (Stream stream = state.Request.EndGetRequestStream(result))
                    stream.Write(state.Data, 0, state.Data.Length);
                state.Request.BeginGetResponse(ReadResponse, state);
            }
            catch (Exception)
            {
                state.OnComplete(null, new SuccessEventArgs(false));
            }
        }

        private static void ReadResponse(IAsyncResult result)
        {
            RequestState state = (RequestState)result.AsyncState;
            MemoryStream body = null;
            try
            {
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)state.Request.EndGetResponse(result);
                }
                catch (WebException e)
                {
                    response = e.Response as HttpWebResponse;
                    if (response == null)
                        throw;
                }
                using (response)
                {
                    if ((int)response.StatusCode < 500)
                    {
                        body = new MemoryStream();
                        using (Stream stream = DeflateStream(response))
                            stream.CopyTo(body);
                        body.Position = 0;
                    }
                }
            }
            catch (Exception)
            {
                body = null;
            }
            state.OnComplete(body, new SuccessEventArgs(body != null));
        }
    }
}
