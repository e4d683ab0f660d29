/*
 * Emits the XML declaration, removing itself from the handlers as it does, and ignores responses.
 */
using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    internal class XmppHeader : Stanza
    {
        public override string MessageToService()
        {
            Stream.RemoveHandler(this);
            return @"<?xml version='1.0'?>";
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // Nothing
        }

    }
}
