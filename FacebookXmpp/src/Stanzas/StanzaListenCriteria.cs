/*
 * Describes which received element a stanza waits for and how long its reply may take. Every
 * constructor chains to the four-argument one, filling gaps with empty strings, false and 500 ms.
 */
using FacebookXmpp.Parse;

namespace FacebookXmpp.Stanzas
{
    internal class StanzaListenCriteria
    {
        public const int DefaultResponseTimeMilliseconds = 500;

        public string Name;
        public string Query;
        public bool AllowOpen;

        public int ResponseTimeMilliseconds;

        public StanzaListenCriteria() : this(string.Empty, string.Empty, false)
        {
        }
        public StanzaListenCriteria(string name) : this(name, string.Empty, false)
        {
        }
        
        public StanzaListenCriteria(string name, int responseTimeMilliseconds)
            : this(name, string.Empty, false, responseTimeMilliseconds)
        {
        }
        public StanzaListenCriteria(string name, string query) : this(name, query, false)
        {
        }
        public StanzaListenCriteria(string name, bool allowOpen) : this(name, string.Empty, allowOpen)
        {
        }
        public StanzaListenCriteria(string name, string query, bool allowOpen) : 
            this (name, query, allowOpen, DefaultResponseTimeMilliseconds)
        {
        }
        public StanzaListenCriteria(string name, string query, bool allowOpen, int responseTimeMilliseconds)
        {
            Name = name;
            Query = query;
            AllowOpen = allowOpen;
            ResponseTimeMilliseconds = responseTimeMilliseconds;
        }

        /// <summary>
        /// Checks in order: open elements fail unless AllowOpen; empty Name matches anything; Name
        /// must equal exactly; empty Query then matches; otherwise Path(Query) must be non-null.
        /// E.g. ("iq", "session") accepts a closed iq whose Path("session") is found.
        /// </summary>
        public bool Match(MessageData compare)
        {
            // Did we Match?
            if (compare.IsOpen && !AllowOpen)
                return false;

            if (Name == string.Empty)
                return true;

            if (compare.Name != Name)
                return false;

            if (Query == string.Empty)
                return true;

            if (compare.Path(Query) == null)
                return false;

            // Whee!
            return true;
        }
    }
}
