using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace XFControls.Utils
{
    /// <summary>
    /// A utility class to help create http webrequests for web services.
    /// </summary>
    public static class RequestUtil
    {
        /// <summary>
        /// Goes through the dictionary and encodes all the elements so they may be passed in a URL.
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="questionMark"></param>
        /// <returns></returns>
        public static string EncodeDictionary(Dictionary<string, string> dict, bool questionMark)
        {
            StringBuilder builder = new StringBuilder();
            if (questionMark)
            {
                builder.Append("?");
            }
            bool firstPass = true;
            // Keys and values are each URL-encoded and joined as key=value pairs with '&'. An
            // empty dictionary gives "" or "?" alone, and order follows the dictionary's
            // enumeration.
            foreach (KeyValuePair<string, string> pair in dict)
            {
                if (!firstPass)
                {
                    builder.Append("&");
                }
                else
                {
                    firstPass = false;
                }

                builder.Append(HttpUtility.UrlEncode(pair.Key));
                builder.Append("=");
                builder.Append(HttpUtility.UrlEncode(pair.Value));
            }

            return builder.ToString();
        }
    }
}
