/*
 * Requests the contact roster and turns each returned item into a Person in the dashboard's
 * Friends. A friend is marked available when its jid is already in Online, and its group names are
 * gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    internal class Roster : Stanza
    {
        public Roster()
        {
            NextResponse = string.Format("<iq id=\"{0}\" type=\"get\"><query xmlns=\"jabber:iq:roster\" /></iq>",NextId);
        }

        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("iq", "query", false, 2000); }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // Removed before parsing, so a reply is processed once even if it has no query.
            Stream.RemoveHandler(this);
            var query = recieved.Path("query") as MessageData;

            if (query==null)
                return;

            // GetChildren gives the items whether the roster holds one friend or several.
            foreach (var response in query.GetChildren().Where(c => c.Name == "item"))
            {
                var person = new Person(Stream.Dashboard) { Name = response.Attributes["name"], Id = response.Attributes["jid"] };
                if (Stream.Dashboard.Online.Contains(person.Id))
                    person.State = Status.Available;

                if (response.HasChildren)
                {
                    foreach (MessageData child in response.GetChildren())
                    {
                        if (child.Name == "group")
                        {
                            person.Groups.Add((string)child.Value);
                            // Only names not yet present are added, so the dashboard's group list
                            // gains no repeats here.
                            if (!Stream.Dashboard.Groups.Contains((string)child.Value))
                            {
                                Stream.Dashboard.Groups.Add((string)child.Value);
                            }
                        }
                    }
                }
                Stream.Dashboard.Friends.Add(person);
            }
        }
    }
}
