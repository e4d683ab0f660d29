/*
 * Opens the XMPP stream and waits for the server's stream:stream, allowed while open since that
 * element stays open. On reply, any children already parsed inside it go back through
 * InjectStream, then StreamFeatures replaces this handler.
 */
using System;

using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    internal class StreamStream : Stanza
    {
        public StreamStream() : base()
        {
            NextResponse = String.Format("<stream:stream id='{0}' to='chat.facebook.com' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0' >", NextId);
        }

        internal override StanzaListenCriteria ListenFor
        {
            get
            {
                return new StanzaListenCriteria("stream:stream", true);
            }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            if (recieved.HasChildren)
                foreach (MessageData c in recieved.GetChildren())
                    Stream.InjectStream(c);

            Stream.AddHandler(new StreamFeatures());
            Stream.RemoveHandler(this);
        }
    }
}
