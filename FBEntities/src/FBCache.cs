using System.Collections.Generic;
using XFControls.Utils;

namespace FBEntities
{
    /// <summary>
    /// The signed-in user's connections (such as "friends") as the Graph's JSON, downloaded on the
    /// first request and kept for the rest of the session.
    /// </summary>
    public static class FBCache
    {
        private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();
        private static string _authKey;

        /// <summary>
        /// The JSON of the connection, or null when it cannot be had (no sign-in, or no answer).
        /// </summary>
        public static string GetCache(string key)
        {
            lock (_cache)
            {
                if (_authKey != FBParseUtilities.authKey)
                {
                    _cache.Clear();
                    _authKey = FBParseUtilities.authKey;
                }
                string json;
                if (_cache.TryGetValue(key, out json))
                    return json;
                if (string.IsNullOrEmpty(_authKey))
                    return null;
                json = new WebDownloaderWrapper("https://graph." + SyveNix.Settings.Domain + ".com/me/" + key + "?" + _authKey).Download();
                if (FBParseUtilities.HasError(json))
                    return null;
                _cache[key] = json;
                return json;
            }
        }
    }
}
