/*
 * Stanza is the base for every request and handler on a StanzaStream. A subclass may queue one
 * outgoing message, declares what it listens for, and processes matching replies. Ignore is a
 * handler that discards what it receives.
 */
using System;
using FacebookXmpp.Parse;


namespace FacebookXmpp.Stanzas
{
    internal abstract class Stanza
    {
        internal Expectation ResponseExpectation = Expectation.High;

        protected string NextResponse;
        protected StanzaStream Stream;

        private static long _counter;

        public abstract void ProcessResponse(MessageData recieved);

        internal virtual StanzaListenCriteria ListenFor { get { return new StanzaListenCriteria(); } }

        internal void SetStream(StanzaStream stanzaStream)
        {
            Stream = stanzaStream;
        }

        public virtual string MessageToService()
        {
            if (Stream==null)
                throw new Exception(GetType().Name + " stanza has not beed added to the StanzaCollection.");

            string retVal = NextResponse;
            // Cleared after reading, so the message is sent once and later calls return an empty
            // string.
            NextResponse = string.Empty;
            return retVal;
        }

        protected static string NextId
        {
            // Shared by all stanzas; the pre-increment makes the first id "1" and the next "2".
            get { return (++_counter).ToString(); }
        }
    }

    internal class Ignore : Stanza
    {
        public Ignore()
        {
            ResponseExpectation = Expectation.Low;
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // dont' do nuffin'
        }
    }
}
