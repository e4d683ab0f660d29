/*
 * A status update holding its author, text and last update time, filled through FBParseUtilities.
 */
namespace FBEntities.FBObjects {
    using System;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class FBStatus : IFBObject {
        public FBFrom from;
        public string id;
        public string message;

        public DateTime updated_time;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }
    }
}
