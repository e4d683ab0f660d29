/*
 * Runs the request/response loop of the XMPP exchange. Handlers registered through AddHandler
 * produce outgoing text, which is sent on the connection; the loop then waits for one parsed
 * message and routes it to the matching handlers. The loop repeats until no handlers remain, none
 * expects a reply, or the wait times out. Through the stream given by SetStream, handlers can add
 * or remove handlers and start TLS in the middle of the loop.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using FacebookXmpp.Parse;
using FacebookXmpp.Stanzas;

namespace FacebookXmpp
{
    internal class StanzaStream : IDisposable
    {
        private readonly Dashboard _dashboard;

        private readonly Connection _connection;
        
        private readonly XmlStream _xmlStream;

        private readonly StanzaCollection _collection;

        public StringBuilder Debug
        {
            get { return _xmlStream.Debug; }
        }

        public StanzaStream(Dashboard dashboard)
        {
            _dashboard = dashboard;
            _dashboard.WorkerState("Connecting");
            _connection = new Connection();
            _collection = new StanzaCollection();
            _xmlStream = new XmlStream(_connection);
        }

        public void Dispose()
        {
            this._xmlStream.Dispose();
        }

        public Dashboard Dashboard
        {
            get { return this._dashboard; }
        }

        internal void Process()
        {
            while (_collection.Any())
            {
                // Execute each stanza e.g. provide a response
                foreach (string output in _collection.CallEach(hdl => hdl.MessageToService()))
                {
                    _connection.Send(output);
                }
                
                // Handlers may have removed themselves inside MessageToService, and this Any
                // applies those removals.
                if (!_collection.Any()) break; // there are no handlers, break out!

                // Does one of our handlers demand a response with Highest Expectation?
                Expectation highestResponse = _collection.HighestExpectation();

                // If no handler expects a response, dont wait
                if (highestResponse == Expectation.None) break;

                // Work out the timeout
                int timeout = highestResponse == Expectation.High ? Dashboard.TimeoutMilliseconds / 100 : 5;

                MessageData messageData = null;
                bool allowOpen = _collection.AnyAllowOpen;
                // The timeout counts polls: with 5, reads run at timeout 4 down to 0, giving five
                // reads and four 100 ms sleeps, with no sleep after the last read. High uses
                // TimeoutMilliseconds/100, so a value of 30000 gives 300 polls over about 30 s.
                while (messageData == null)
                {
                    if (--timeout < 0) break; // no data to read

                    // data should be waiting for us, by now
                    // read parsed messageData object
                    messageData = _xmlStream.ConsumeNext(allowOpen);
                    if (messageData == null && timeout > 0) Thread.Sleep(100);
                }

                // did we time out waiting for something
                if (messageData == null) break;

                // Only one message is handled per pass; the loop then lets the handlers send
                // again.
                _collection.ProcessResponse(messageData);
            }
        }

        internal void InjectStream(MessageData data)
        {
            _xmlStream.Sequence.PushBack(data);
        }

        internal void StartTls()
        {
            _connection.StartTls();
        }

        internal void AddHandler(Stanza stanza)
        {
            // SetStream comes first so the stanza can reach the stream, and the handler becomes
            // active only at the collection's next query.
            stanza.SetStream(this);
            _collection.Add(stanza);
        }

        internal void AddHandler(Stanza stanza, StanzaListenCriteria listenFor)
        {
            stanza.SetStream(this);
            _collection.Add(stanza, listenFor);
        }

        internal void RemoveHandler(Stanza stanza)
        {
            _collection.Remove(stanza);
        }

        internal void ClearHandlers()
        {
            _collection.Clear();
        }
    }
}
