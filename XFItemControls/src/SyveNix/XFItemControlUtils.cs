using System.Collections.Generic;
using FBEntities;
using XFControls.Utils;

namespace SyveNix
{
    /// <summary>
    /// The signed-in data source, and the FQL requests of the screens.
    /// </summary>
    public static class XFItemControlUtils
    {
        public static FBDataSource Me { get; set; }

        /// <summary>
        /// The REST fql.query call for the query, answering a JSON array of rows; the caller starts
        /// it and binds GetResults.
        /// </summary>
        public static WebDownloaderWrapper GetFQL(string fql)
        {
            return new WebDownloaderWrapper("https://api." + Settings.Domain + ".com/method/fql.query")
            {
                PostData = new Dictionary<string, string>
                {
                    { "query", fql },
                    { "format", "json" },
                    { "access_token", FBParseUtilities.authKeySplit }
                }
            };
        }
    }

    /// <summary>
    /// The signed-in user's access to the Graph: it puts the auth key ("access_token=TOKEN") into
    /// every request the entities make.
    /// </summary>
    public class FBDataSource
    {
        public FBDataSource(string authKey)
        {
            FBParseUtilities.authKey = authKey;
        }
    }
}
