using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.WindowsCE.Forms;
using Newtonsoft.Json.Linq;
using XFControls.Utils;

namespace SyveNix
{
    public enum AuthenticationReturn
    {
        Success,
        BadLogin,
        TimeOut,
        Unknown
    }

    /// <summary>
    /// Signs the user in and holds the auth key, "access_token=TOKEN", that every Graph call
    /// carries. With e-mail and password it uses the sign-in server's password grant; the web
    /// login (LoginWeb) uses the OAuth dialog at authURL, which returns to successUrl.
    /// </summary>
    public class Authentication
    {
        /// <summary>The id the sign-in server knows this program by.</summary>
        private const string clientId = "syvenix";

        public static string successUrl
        {
            get { return "https://www." + Settings.Domain + ".com/connect/login_success.html"; }
        }

        public static string authURL
        {
            get
            {
                return "https://graph." + Settings.Domain + ".com/oauth/authorize?client_id=" + clientId +
                       "&redirect_uri=" + Uri.EscapeDataString(successUrl) + "&display=touch";
            }
        }

        public static string authKeyURL
        {
            get { return "https://graph." + Settings.Domain + ".com/oauth/access_token"; }
        }

        /// <summary>The on-screen keyboard, put away while signing in.</summary>
        public InputPanel ipKeyBoard;

        private readonly string _email;
        private readonly string _password;

        public string AuthKey { get; private set; }

        public Authentication()
        {
        }

        public Authentication(string authKey)
        {
            AuthKey = authKey;
        }

        public Authentication(string email, string password)
        {
            _email = email;
            _password = password;
        }

        public AuthenticationReturn Authenticate()
        {
            if (ipKeyBoard != null)
                ipKeyBoard.Enabled = false;
            string answer;
            try
            {
                answer = WebDownloader.MakeRequest(new Uri(authKeyURL), HttpVerb.POST, new Dictionary<string, string>
                {
                    { "grant_type", "password" },
                    { "client_id", clientId },
                    { "username", _email ?? "" },
                    { "password", _password ?? "" }
                });
            }
            catch (WebException e)
            {
                return e.Status == WebExceptionStatus.Timeout ? AuthenticationReturn.TimeOut : AuthenticationReturn.Unknown;
            }
            return Answer(answer);
        }

        /// <summary>
        /// Reads the sign-in server's answer: "access_token=TOKEN&amp;expires=…" on success, the
        /// Graph's error object for a refused login, nothing when no answer came in time.
        /// </summary>
        private AuthenticationReturn Answer(string answer)
        {
            if (string.IsNullOrEmpty(answer))
                return AuthenticationReturn.TimeOut;
            if (answer.StartsWith("access_token="))
            {
                AuthKey = answer.Split('&')[0];
                return AuthenticationReturn.Success;
            }
            try
            {
                JObject o = JObject.Parse(answer);
                if (o["error"] != null)
                    return AuthenticationReturn.BadLogin;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
            }
            return AuthenticationReturn.Unknown;
        }
    }
}
