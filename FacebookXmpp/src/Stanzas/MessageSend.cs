/*
 * Builds a chat message whose body is escaped with SecurityElement.Escape, so characters like <
 * and & become entities. Sending it removes the stanza from the stream's handlers, and any
 * response is ignored.
 */
using System.Security;

using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    internal class MessageSend : Stanza
    {
        public MessageSend(Person person, string text) : base()
        {
            NextResponse = string.Format(
                "<message id='{0}' to='{1}' type='chat'><body>{2}</body><thread>{3}</thread></message>",
                NextId, person.Id, SecurityElement.Escape(text), person.Thread
                );
        }

        public override string MessageToService()
        {
            Stream.RemoveHandler(this);
            return NextResponse;

        }

        public override void ProcessResponse(MessageData recieved)
        {
        }
    }
}
