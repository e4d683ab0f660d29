/*
 * Dashboard is the public entry point for a chat session. It holds the credentials, the signed-in
 * user, friends, online ids, groups and a log of sent and received messages, and it owns one
 * StanzaStream. Each public operation first makes sure the session is authenticated, then clears
 * the stream's handlers, installs the stanzas that operation needs and calls Process, so handlers
 * from one operation never carry into the next. Stanza handlers write back into the dashboard's
 * public lists and internal setters. Person and Response are the data those lists hold, and Person
 * forwards its calls to its dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FacebookXmpp.Stanzas;

namespace FacebookXmpp
{
    public class Dashboard : IDisposable
    {
        internal string FbAppKey;
        internal string FbAccessToken;

        private bool _isAuthenticated;
        public bool IsAuthenticated { get {return _isAuthenticated;} internal set {_isAuthenticated=value;} }

        private Person _me;
        public Person Me { get {return _me;} internal set {_me=value;} }

        public List<String> Errors = new List<String>();
        public List<Person> Friends = new List<Person>();
        public List<string> Online = new List<string>();

        public List<Response> Responses = new List<Response>();
        public List<string> Groups = new List<string>();

        /// <summary>
        /// Receives progress text such as "Authenticated"; the constructor sets a no-op so handlers
        /// can call it without a null check.
        /// </summary>
        public Action<string> WorkerState = null;

        public int TimeoutMilliseconds = 5000;

        private StanzaStream _stanzaStream = null;
        
        public Dashboard(string fbAppKey, string fbUserAccessToken)
        {
            FbAppKey = fbAppKey;
            FbAccessToken = fbUserAccessToken;
            // Strips a leading "access_token=" so both token forms work: "access_token=abc"
            // becomes "abc".
            if (FbAccessToken.StartsWith("access_token="))
            FbAccessToken = fbUserAccessToken.Substring("access_token=".Length);
            WorkerState = _=> { };
        }

        /// <summary>
        /// Returns a fresh empty builder until Authenticate has created the stream.
        /// </summary>
        public System.Text.StringBuilder Debug {get { return _stanzaStream == null ? new StringBuilder() : _stanzaStream.Debug;} }

        public void Authenticate() 
        { 
            if (IsAuthenticated) return;
            
            // A new stream replaces any earlier one, which is disposed first.
            if (_stanzaStream != null) _stanzaStream.Dispose();

            // Login starts with only the header and stream stanzas, and the handlers they add
            // drive the rest. IsAuthenticated turns true only if SuccessFailure sees a success
            // reply during Process.
            _stanzaStream = new StanzaStream(this);
            _stanzaStream.ClearHandlers();
            _stanzaStream.AddHandler(new XmppHeader());
            _stanzaStream.AddHandler(new StreamStream());
            _stanzaStream.Process();
        }

        public bool EnsureAuthenticated()
        {
            if (IsAuthenticated)
                return true;

            Authenticate();

            // Reports the outcome of the attempt, so callers return early when login failed.
            return IsAuthenticated;
        }

        public void UpdateFriends() 
        { 
            if (!EnsureAuthenticated()) return;
            _stanzaStream.ClearHandlers();
            _stanzaStream.AddHandler(new Presence("Online"));
            _stanzaStream.Process();
        }

        public void SendMessage(Person person, string text)
        {
            // The message is logged only once signed in, when it is sent.
            if (!EnsureAuthenticated()) return;
            AddSent(person, text);

            _stanzaStream.ClearHandlers();
            _stanzaStream.AddHandler(new MessageSend(person, text));
            _stanzaStream.Process();

        }

        public void PollResponses() 
        { 
            if (!EnsureAuthenticated()) return;
            _stanzaStream.ClearHandlers();
            // Presence stanzas go to Presence, iq stanzas matching own-message are swallowed by
            // Ignore, and chat messages reach Responses through MessageRecieve and AddResponse.
            _stanzaStream.AddHandler(new Presence("Online"), new StanzaListenCriteria("presence", string.Empty, true));
            _stanzaStream.AddHandler(new Ignore(), new StanzaListenCriteria("iq", "own-message"));
            _stanzaStream.AddHandler(new MessageRecieve());
            _stanzaStream.Process();
        }

        public void SendStatus(Status mine) 
        { 

            if (!EnsureAuthenticated()) return; 

            // Only the default value of Status maps to "Offline"; any other value is announced as
            // "Online".
            string message = mine==default(Status) ? "Offline":"Online";

            _stanzaStream.ClearHandlers();
            _stanzaStream.AddHandler(new Presence(message), new StanzaListenCriteria("presence", string.Empty, true));
            _stanzaStream.AddHandler(new Ignore(), new StanzaListenCriteria("iq", "own-message"));
            _stanzaStream.AddHandler(new MessageRecieve());
            _stanzaStream.Process();
        }

        public void AddSent(Person to, string text)
        {
            // Timestamped with local time; From is Me, which stays null until Bind has run.
            Responses.Add(new Response() {From = Me,To=to,Message=text,When=DateTime.Now});
        }

        public void AddResponse(string fromId, string text)
        {
            // From is null when no entry in Friends has that Id, for example before the roster has
            // been loaded.
            var person = Friends.FirstOrDefault(p => p.Id == fromId);

            Responses.Add(new Response() {From = person,To=Me,Message=text,When=DateTime.Now});

        }

        public void Dispose()
        {
            if (_stanzaStream!=null)
                _stanzaStream.Dispose();
        }

    }

    public class Response
    {
        public Person From;
        public Person To;
        public DateTime When;
        public string Message;
    }

    public class Person
    {
        internal Dashboard _dashboard;

        public string Id; // iq The real id eg "-123455678"
        public string Name; // roster2 item name="" full name
        public Status State;

        internal string Thread;
        public List<string> Groups = new List<string>();

        public Person(Dashboard dashboard)
        {
            var sb = new StringBuilder();
            // Thread becomes the new Guid's 16 bytes as two lowercase hex digits each, a
            // 32-character id; a byte of 10 becomes "0a".
            var bytes = Guid.NewGuid().ToByteArray();
            foreach (var b in bytes)
                sb.AppendFormat("{0:x2}", b);

            _dashboard = dashboard;
            Thread = sb.ToString();
        }

        public void SendMessage(string text)
        {
            _dashboard.SendMessage(this, text);
        }

        public List<Response> MessagesWhere(Func<Response, bool> where)
        {
            // Polls first so messages that arrived since the last call are included.
            _dashboard.PollResponses();
            var retVal = new List<Response>();
            foreach(Response response in _dashboard.Responses.Where(where))
            {
                retVal.Add(response);
            }
            // Matches are removed under the same lock MessageRecieve takes, so a response is
            // handed out once and then dropped from the log.
            lock(_dashboard.Responses)
                foreach (var response in retVal)
                    _dashboard.Responses.Remove(response);
            return retVal;
        }
    }
}
