/*
 * Turns each incoming message that has a body into an entry in the dashboard's Responses, with the
 * sender taken from the from attribute.
 */
using System.Linq;
using FacebookXmpp.Parse;


namespace FacebookXmpp.Stanzas
{
    internal class MessageRecieve : Stanza
    {
        public string FromId;
        public string Text;
        public MessageRecieve()
        {
            ResponseExpectation = Expectation.Low;
        }

        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("message", "body"); }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            var fromId = recieved.Attributes["from"];
            var body = recieved.Path("body") as MessageData;
            if (body == null)
                return;

            // Locks Responses because Person.MessagesWhere removes entries under the same lock.
            lock(Stream.Dashboard.Responses)
                Stream.Dashboard.AddResponse(fromId,(string)body.Value);
        }
    }
}
