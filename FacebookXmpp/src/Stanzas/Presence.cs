/*
 * Announces the user's status and tracks friends' presence. The constructor prepares one presence
 * element with the XML-escaped status. Each incoming presence updates the dashboard's Online id
 * list and the matching friend's State.
 */
using FacebookXmpp.Parse;
using System.Linq;

namespace FacebookXmpp.Stanzas
{
    class Presence : Stanza
    {
        public Presence(string status)
        {
            ResponseExpectation = Expectation.Low;
            // With a null or empty status, no presence element is prepared.
            if (!string.IsNullOrEmpty(status))
                NextResponse = 
                    string.Format("<presence><status>{0}</status><show></show><priority>1</priority></presence>", System.Security.SecurityElement.Escape(status));
            // Not formatting, I need to be XMPP exact
        }

        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("presence"); }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            string fromId = recieved.Attributes["from"];
            // A friend who signs off sends type="unavailable" and leaves Online.
            string type;
            bool unavailable = recieved.Attributes.TryGetValue("type", out type) && type == "unavailable";
            if (unavailable)
                Stream.Dashboard.Online.Remove(fromId);
            else if (!Stream.Dashboard.Online.Contains(fromId))
                Stream.Dashboard.Online.Add(fromId);

            // Senders who are not in Friends are tracked only in Online.
            Person person = Stream.Dashboard.Friends.FirstOrDefault(p => p.Id == fromId);
            if (person != null)
            {
                // Received someone was online, well they are!
                person.State = unavailable ? Status.Offline : Status.Available;

                MessageData show = recieved.Path("show") as MessageData;
                // A show of away overrides Available; any other show value, or an unavailable
                // presence, leaves the state set above.
                if (show != null && !unavailable)
                {
                    if (show.Value.ToString() == "away")
                        person.State = Status.Away;
                }
            }
        }
    }
}
