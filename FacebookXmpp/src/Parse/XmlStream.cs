/*
 * XmlStream turns raw text from a Connection into parsed elements. Add appends the text to the
 * StringParser and runs parse states until the parser pauses on incomplete input, with the states
 * recording elements in a DocumentBuilder. DocumentBuilder keeps a stack of elements still being
 * built and a queue of finished top-level ones. Closing an element either attaches it to its
 * parent's Value or, when no parent holds data, queues it. ConsumeNext reads once from the
 * connection and returns an open element when allowed, else the oldest closed one, else null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FacebookXmpp.Parse
{
    internal class XmlStream : IDisposable
    {
        private XmlParseState _state;

        private readonly StringParser _parser = new StringParser();
        private DocumentBuilder _sequence = new DocumentBuilder();

        private Connection _connection;
        public System.Text.StringBuilder Debug { get { return _connection.Debug;} }

        internal XmlStream(Connection connection):this()
        {
            _connection = connection;
        }

        internal XmlStream()
        {
            _state = new XmlStartElement(_sequence);
        }

        public void Add(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            _parser.Add(text);

            _sequence.Initialize();
            
            while (!_parser.IsPaused)
                _state = _state.Parse(_parser);
        }

        public MessageData ConsumeNext(bool allowOpen)
        {
            Add(_connection.Recieve());

            // Open elements are offered first only when the caller accepts them; this is how an
            // unclosed root such as the stream header is taken off the stack.
            if (allowOpen && Sequence.HasOpenElement)
                return Sequence.ConsumeOpenElement();

            if (Sequence.HasClosedElement)
                return Sequence.ConsumeClosedElement();

            if (allowOpen && Sequence.HasOpenElement)
                return Sequence.ConsumeOpenElement();

            if (Sequence.HasClosedElement)
                return Sequence.ConsumeClosedElement();

            return null;
        }

        internal DocumentBuilder Sequence
        {
            get { return _sequence; }
        }

        public void Dispose()
        {
            if (_connection!=null)
                _connection.Dispose();
        }

        public void StartTls()
        {
            _connection.StartTls();
        }
    }

    internal class DocumentBuilder
    {
        /// <summary>
        /// Open elements form a stack from outermost to innermost, and Current is its last entry.
        /// </summary>
        private readonly List<MessageData> _openMessages = new List<MessageData>();
        private readonly List<MessageData> _closedMessages = new List<MessageData>();

        public DocumentBuilder()
        {
            Initialize();
        }

        public void Initialize()
        {
            if (!_openMessages.Any())
                StartElement();
        }

        public void StartElement()
        {
            _current = new MessageData();
            lock (_openMessages)
                _openMessages.Add(_current);
            UpdateCurrent();
        }

        private MessageData _current;
        public MessageData Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Current follows the top of the stack; if the stack is empty a fresh placeholder is
        /// pushed so Current is never null.
        /// </summary>
        private void UpdateCurrent()
        {
            lock(_openMessages)
            {
                _current = _openMessages.LastOrDefault();
                if (_current == null)
                {
                    _current = new MessageData();
                    _openMessages.Add(_current);
                }
            }
        }

        public bool HasOpenElement
        {
            get {
                    // Only entries whose IsEmpty is false count as open elements.
                    return _openMessages.Any(t => !t.IsEmpty);
                }
        }

        public MessageData ConsumeOpenElement()
        {
            MessageData retVal;
            lock (_openMessages)
            {
                // Takes the outermost open element, not Current, and marks it IsOpen.
                retVal = _openMessages.FirstOrDefault();
                if (retVal != null)
                    _openMessages.Remove(retVal);
            }
            UpdateCurrent();

            retVal.IsOpen = true;
            
            return retVal;
        }

        /// <summary>
        /// Appends to the end of the closed queue, so the element is handed out again after any
        /// already waiting.
        /// </summary>
        public void PushBack(MessageData messageData)
        {
            lock(_closedMessages)
                _closedMessages.Add(messageData);

        }
        private MessageData ConsumeLastOpenElement()
        {
            MessageData retVal;

            lock (_openMessages)
            {

                retVal = _openMessages.LastOrDefault();

                if (retVal != null)
                    _openMessages.Remove(retVal);
            }

            UpdateCurrent();
            return retVal;
        }

        public bool HasClosedElement { get { return _closedMessages.Any(); } }

        public MessageData ConsumeClosedElement()
        {
            MessageData retVal;
            lock(_closedMessages)
            {
                retVal = _closedMessages.FirstOrDefault();

                if (retVal == null)
                    return null;

                _closedMessages.Remove(retVal);
            }
            // A nameless entry with no attributes and a single MessageData as its Value is only a
            // wrapper, so the inner element is returned instead.
            if (retVal.Name == null &&
            retVal.Attributes.Count() == 0 &&
            typeof(MessageData).IsAssignableFrom(retVal.Value.GetType()))
            return (MessageData)retVal.Value;

            retVal.IsOpen = false;
            return retVal;
        }

        public void CloseElement()
        {
            MessageData closing = ConsumeLastOpenElement();
            if (closing == null || closing.IsEmpty) return;

            // If no other open element holds data, this was a top-level element, so it is queued
            // and a placeholder restored. While an unclosed root such as the stream header stays
            // on the stack, closed stanzas attach to it instead, until ConsumeOpenElement removes
            // the root.
            if (!HasOpenElement)
            {
                lock(_closedMessages)
                    _closedMessages.Add(closing);
                Initialize();
            }
            else
            {
                // need to convert value to list
                if (Current.Value!=null && typeof(MessageData).IsAssignableFrom(Current.Value.GetType()))
                {
                    // A parent's first child is stored directly in Value, and a second child turns
                    // Value into a list. For <query><item/><item/></query>, Value holds the first
                    // item, then becomes a list of both.
                    MessageData messageData = (MessageData) Current.Value;
                    Current.Value = new List<MessageData>();
                    ((List<MessageData>)Current.Value).Add(messageData);
                }

                if (Current.Value != null && typeof(List<MessageData>).IsAssignableFrom(Current.Value.GetType()))
                {
                    ((List<MessageData>)Current.Value).Add(closing);
                }
                else
                {
                    Current.Value = closing;
                }
            }
        }
    }
}
