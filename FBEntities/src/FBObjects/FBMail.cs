/*
 * Holds an inbox message and recasts it as an FBPost of type inbox. Subject becomes name and
 * message becomes description. Since no creation time is kept, updated_time fills both the created
 * and updated times.
 */
namespace FBEntities.FBObjects {
    using System;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class FBMail : IFBObject {
        public FBFrom from;
        public string id;
        public string message;
        public string subject;
        public FBTo to;

        public DateTime updated_time;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }

        public FBPost ToPost() {
            return new FBPost() {
                id = this.id,
                from = this.from,
                to = this.to,
                name = this.subject,
                description = this.message,

                created_time = this.updated_time,
                updated_time = this.updated_time,
                type = "inbox"
            };
        }
    }
}
