/*
 * Requests session establishment with an iq set and waits up to 2000 ms for an iq containing a
 * session element. On that reply it replaces itself with a Roster handler.
 */
using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{

    internal class Session : Stanza
    {
        public Session() : base()
        {
            NextResponse = string.Format("<iq id=\"{0}\" type=\"set\" to=\"chat.facebook.com\"><session xmlns=\"urn:ietf:params:xml:ns:xmpp-session\" /></iq>", NextId);
        }

        internal override StanzaListenCriteria ListenFor
        {
            get
            {
                return new StanzaListenCriteria("iq", "session", false, 2000);
            }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            Stream.RemoveHandler(this);
            Stream.AddHandler(new Roster());
        }
    }
}
