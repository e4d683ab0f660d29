/*
 * Answers the server's SASL challenge. The base64 challenge text is decoded and split into
 * version, method and nonce. A query string is then built with the dashboard's app key, access
 * token and current Unix time, base64-encoded, and wrapped in a SASL response element.
 * ProcessResponse builds that reply; the stream's next MessageToService call sends it and swaps
 * this handler for a SuccessFailure handler.
 */
using System;
using System.Text;
using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    class Challenge : Stanza
    {
        private string _response = String.Empty;
        public override string MessageToService()
        {
            // Before a challenge arrives, the empty string is returned and the handler stays
            // registered.
            if (_response != String.Empty)
            {
                /* Once we have response to send to the service 
                   there is no need to expect another challenge request
              */
                Stream.RemoveHandler(this);
                Stream.AddHandler(new SuccessFailure());
            }

            return _response;
        }

        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("challenge", 1000); }
        }

        private class VersionMethodNonce
        {
            public string Version, Method, Nonce;

            public VersionMethodNonce(string decode)
            {
                // Expects exactly three key=value pairs joined by &, such as
                // version=1&method=m&nonce=n; any other count, or a pair without exactly one =,
                // throws ArgumentException. Keys match case-insensitively and unknown keys are
                // ignored, so a missing key leaves its field null.
                string[] split = decode.Split('&');
                if (split.Length != 3)
                    throw new ArgumentException(string.Format("decode '{0}' is not in expected format", decode), "decode");

                foreach (string pair in split)
                {
                    string[] split2 = pair.Split('=');
                    if (split2.Length != 2)
                        throw new ArgumentException(string.Format("decode '{0}' is not in expected format", decode), "decode");

                    switch (split2[0].ToLower())
                    {
                        case "version":
                            Version = split2[1];
                            break;
                        case "method":
                            Method = split2[1];
                            break;
                        case "nonce":
                            Nonce = split2[1];
                            break;
                    }
                }
            }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            Stream.Dashboard.WorkerState("Authenticating");

            VersionMethodNonce vmn = new VersionMethodNonce(DecodeFrom64(recieved.Value.ToString()));
            string response = CreateXFacebookPlatformResponse(vmn, Stream.Dashboard);

            // Encode the base64 response
            _response = "<response xmlns='urn:ietf:params:xml:ns:xmpp-sasl'>" + 
                Convert.ToBase64String(Encoding.UTF8.GetBytes(response)) + 
                "</response>";
        }

        private string CreateXFacebookPlatformResponse(VersionMethodNonce values, Dashboard dashboard)
        {
            TimeSpan unixTimestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            // Whole seconds since the Unix epoch in UTC, sent as call_id.
            long timestamp = (long)unixTimestamp.TotalSeconds;

            // Values are joined unescaped, in this fixed order.
            return ("method=" + values.Method +
                       "&api_key=" + dashboard.FbAppKey +
                       "&access_token="+ dashboard.FbAccessToken +
                       "&call_id=" + timestamp +
                       "&v=" + values.Version + 
                       "&nonce=" + values.Nonce
                       );
        }

        private string DecodeFrom64(string encodedData)
        {
            // Throws FormatException if the challenge text is not valid base64.
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            return Encoding.UTF8.GetString(encodedDataAsBytes, 0, encodedDataAsBytes.Length);
        }
    }
}
