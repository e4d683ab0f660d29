/*
 * Sends the STARTTLS request and, on the server's proceed reply, replaces itself with a
 * StreamStream handler and switches the connection to TLS.
 */
using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    class StartTls : Stanza
    {
        public StartTls() 
        { 
            NextResponse = "<starttls xmlns=\"urn:ietf:params:xml:ns:xmpp-tls\" />";
        }

        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("proceed", true); }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // The swap is only queued, so it takes effect at the collection's next query.
            Stream.RemoveHandler(this);
            Stream.AddHandler(new StreamStream());
            Stream.Dashboard.WorkerState("Begin Secure Mode");
            Stream.StartTls();
        }
    }
}
