using System.Net;

namespace XFControls.Utils
{
    /// <summary>
    /// Keeps the cookies a server sets and sends them back with the next requests.
    /// </summary>
    public class CookieManager
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public void PublishCookies(HttpWebRequest request)
        {
            request.CookieContainer = _cookies;
        }

        public void StoreCookies(HttpWebResponse response)
        {
            _cookies.Add(response.Cookies);
        }
    }
}
