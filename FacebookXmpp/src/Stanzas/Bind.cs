/*
 * Binds a resource after login, stores the server-assigned jid as Me and then announces presence.
 */
using FacebookXmpp.Parse;


namespace FacebookXmpp.Stanzas
{
    internal class Bind : Stanza
    {
        public Bind()
        {
            ResponseExpectation = Expectation.Low;
            // The request is built at construction, so its id comes from the shared counter at
            // that moment.
            NextResponse = string.Format("<iq id=\"{0}\" type=\"set\" to=\"chat.facebook.com\"><bind xmlns=\"urn:ietf:params:xml:ns:xmpp-bind\"><resource>Test</resource></bind></iq>", NextId);

        }

        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("iq", "bind", false, 2000); }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // Me's Id is the text of the element at bind/jid in the reply.
            Stream.Dashboard.Me = new Person(Stream.Dashboard){
                                    Name = "me",
                                    Id = ((MessageData)recieved.Path("bind/jid")).Value.ToString()
                                };
            Stream.RemoveHandler(this);
            Stream.AddHandler(new Presence("online"));
        }
    }
}
