using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using FBEntities.FBObjects;
using Newtonsoft.Json.Linq;
using XFControls.Utils;

namespace FBEntities
{
    /// <summary>
    /// Fills the entity classes from Graph JSON, and builds the Graph and REST requests that
    /// change things. The signed-in user's token is authKey, "access_token=TOKEN".
    /// </summary>
    public static class FBParseUtilities
    {
        public static string authKey;

        /// <summary>
        /// The bare token, sent as the form field access_token.
        /// </summary>
        public static string authKeySplit
        {
            get { return authKey == null ? null : authKey.Substring(authKey.IndexOf('=') + 1); }
        }

        private static string Graph(string path)
        {
            return "https://graph." + SyveNix.Settings.Domain + ".com/" + path;
        }

        /// <summary>
        /// Sets each public field of the target from the JSON key of the same name (case
        /// sensitive): text, numbers, booleans, times (as UTC), string arrays, objects that parse
        /// themselves and lists of those. Keys without a field, and values of the wrong type, are
        /// skipped.
        /// </summary>
        public static void Parse(JObject o, object target)
        {
            if (o == null || target == null)
                return;
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                JToken token = o[field.Name];
                if (token == null || token.Type == JTokenType.Null)
                    continue;
                object value = Read(token, field.FieldType, field.GetValue(target));
                if (value != null)
                    field.SetValue(target, value);
            }
        }

        private static object Read(JToken token, Type type, object current)
        {
            JValue value = token as JValue;
            if (typeof(IFBObject).IsAssignableFrom(type))
            {
                if (!(token is JObject) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                    return null;
                IFBObject obj = (IFBObject)Activator.CreateInstance(type);
                obj.Parse((JObject)token);
                return obj;
            }
            if (type == typeof(DateTime))
            {
                if (token.Type == JTokenType.Date)
                    return ((DateTime)token).ToUniversalTime();
                DateTime time;
                if (token.Type == JTokenType.String && DateTime.TryParse((string)token, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
                    return time;
                return null;
            }
            if (type == typeof(string))
                return value == null ? null : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return ReadList(token as JArray, type, current);
            if (type.IsPrimitive && value != null)
            {
                try
                {
                    return Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends the array's items to the list the object already holds (or a new one); an
        /// array field is replaced.
        /// </summary>
        private static object ReadList(JArray array, Type type, object current)
        {
            if (array == null)
                return null;
            Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            IList list = type.IsArray || current == null ? (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)) : (IList)current;
            foreach (JToken item in array)
            {
                object value = Read(item, itemType, null);
                if (value != null)
                    list.Add(value);
            }
            if (!type.IsArray)
                return list;
            Array result = Array.CreateInstance(itemType, list.Count);
            list.CopyTo(result, 0);
            return result;
        }

        private static WebDownloaderWrapper Request(string url, params string[] fields)
        {
            var data = new Dictionary<string, string> { { "access_token", authKeySplit } };
            for (int i = 0; i + 1 < fields.Length; i += 2)
                data[fields[i]] = fields[i + 1];
            return new WebDownloaderWrapper(url) { PostData = data };
        }

        /// <summary>
        /// A notification marked read; the caller posts it.
        /// </summary>
        public static WebDownloaderWrapper MarkAsRead(string id)
        {
            return Request(Graph(id), "unread", "0");
        }

        /// <summary>
        /// A like of the object; the caller posts it.
        /// </summary>
        public static WebDownloaderWrapper Like(string id)
        {
            return Request(Graph(id + "/likes"));
        }

        /// <summary>
        /// A message added to a connection of the object, such as its comments; the caller posts
        /// it.
        /// </summary>
        public static WebDownloaderWrapper PostText(string id, string connection, string text)
        {
            return Request(Graph(id + "/" + connection), "message", text);
        }

        /// <summary>
        /// A call of the REST method with the name and value pairs of args, for the user id; the
        /// caller posts it.
        /// </summary>
        public static WebDownloaderWrapper PostTextREST(string id, string method, string[] args)
        {
            WebDownloaderWrapper request = Request("https://api." + SyveNix.Settings.Domain + ".com/method/" + method, args);
            request.PostData["format"] = "json";
            if (!string.IsNullOrEmpty(id))
                request.PostData["uid"] = id;
            return request;
        }

        /// <summary>
        /// Uploads the picture to the object's photos (an album, or "me") and returns the answer.
        /// </summary>
        public static string PostPictureGraph(string id, string file, string message, EventHandler<PercentCompleteArgs> progress)
        {
            var fields = new Dictionary<string, string> { { "access_token", authKeySplit } };
            if (!string.IsNullOrEmpty(message))
                fields.Add("message", message);
            string extension = Path.GetExtension(file).TrimStart('.').ToLower();
            string contentType = "image/" + (extension == "jpg" ? "jpeg" : extension);
            return WebDownloader.GetFileQueryResponse(fields, new FileInfo(file), contentType, Graph(id + "/photos"), progress);
        }

        /// <summary>
        /// True for no answer, an answer that is not JSON, or the Graph's error object.
        /// </summary>
        public static bool HasError(string response)
        {
            if (string.IsNullOrEmpty(response))
                return true;
            try
            {
                JObject o = JToken.Parse(response) as JObject;
                return o != null && o["error"] != null;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return true;
            }
        }
    }
}
