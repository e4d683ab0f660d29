/*
 * Holds a stream's stanza handlers, keyed by the criteria each one listens for. Add and Remove
 * only queue changes. ProcessResponse, CallEach, both Any overloads and AnyAllowOpen first call
 * UpdateList, which applies queued adds and then queued removes. Because of this, handlers can add
 * or remove handlers while they are being called without changing the dictionary being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacebookXmpp.Parse;
using FacebookXmpp.Stanzas;

namespace FacebookXmpp
{
    internal class StanzaCollection
    {
        private readonly Dictionary<StanzaListenCriteria, Stanza> _handlers = new Dictionary<StanzaListenCriteria, Stanza>();

        private readonly Dictionary<StanzaListenCriteria, Stanza> _addList = new Dictionary<StanzaListenCriteria, Stanza>();
        private readonly List<Stanza> _removeList = new List<Stanza>();

        internal void ProcessResponse(MessageData received)
        {
            UpdateList();

            // Each handler whose criteria match the message receives it; if none match, the
            // message is dropped.
            foreach (Stanza stanza in _handlers.Where(mc => mc.Key.Match(received)).Select(mc => mc.Value))
                stanza.ProcessResponse(received);
        }

        /// <summary>
        /// This is a lazy iterator: UpdateList runs only when enumeration starts, and one result
        /// per handler is produced as the caller enumerates.
        /// </summary>
        internal IEnumerable<object> CallEach(Func<Stanza, object> action)
        {
            UpdateList();

            foreach (Stanza stanza in _handlers.Values)
                yield return action(stanza);
        }

        internal bool Any()
        {
            UpdateList();
            return _handlers.Any();
        }

        internal bool Any(Func<KeyValuePair<StanzaListenCriteria, Stanza>, bool> predicate)
        {
            UpdateList();
            return _handlers.Any(predicate);
        }

        internal bool AnyAllowOpen
        {
            get
            {
                UpdateList();
                return _handlers.Any(kvp => kvp.Key.AllowOpen);
            }

        }

        internal Expectation HighestExpectation()
        {
            // Calls .Max on a field. Will never be less than Expectation.None
            return _handlers.Max(kvp => kvp.Value.ResponseExpectation);
        }

        internal void Add(Stanza stanza)
        {
            // Dictionary.Add throws if a queued handler already uses an equal criteria key, and
            // UpdateList throws in the same way against active handlers.
            _addList.Add(stanza.ListenFor, stanza);
        }

        internal void Add(Stanza stanza, StanzaListenCriteria listenFor)
        {
            _addList.Add(listenFor, stanza);
        }

        internal void Remove(Stanza stanza)
        {
            _removeList.Add(stanza);
        }

        internal void Clear()
        {
            _addList.Clear();
            _removeList.Clear();
            _handlers.Clear();
        }

        internal int LongestResponseTimeout
        {
            get
            {
                // Reads only active handlers; queued adds are not counted until some other query
                // calls UpdateList.
                return _handlers.Max(kvp => kvp.Key.ResponseTimeMilliseconds);
            }
        }

        private void UpdateList()
        {
            // Add objects
            foreach (KeyValuePair<StanzaListenCriteria, Stanza> addPair in _addList)
                _handlers.Add(addPair.Key, addPair.Value);

            // Remove objects
            foreach (Stanza remove in _removeList)
            {
                // The entry is found by handler reference because removal is queued by stanza, not
                // by key; First throws if the stanza is not registered.
                var match = _handlers.Where(kvp => kvp.Value == remove).First();
                _handlers.Remove(match.Key);
            }

            _addList.Clear();
            _removeList.Clear();
        }
    }
}
