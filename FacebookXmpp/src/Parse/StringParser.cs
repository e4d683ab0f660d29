using System;

namespace FacebookXmpp.Parse
{
    /// <summary>
    /// stream parser, for input trimming
    /// </summary>
    class StringParser
    {
        string _streamText = String.Empty;
        int _index = 0;

        public void Add(string text)
        {
            if (_index > 0)
            {
                // Drop the consumed prefix before appending so the buffer doesn't keep growing;
                // positions from Find are only valid until the next Add.
                _streamText = _streamText.Substring(_index);
                _index = 0;
            }

            _streamText += text;
            IsPaused = false;
        }

        int _mark;

        bool paused;
        /// <summary>
        /// is waiting for enaugh input to continue parsing
        /// </summary>
        public bool IsPaused
        {
            get { return paused; }
            private set { paused = value; }
        }
        /// <summary>
        /// pauses the parsing process if the content length is near the end
        /// <param name="expect">expected length to read</param>
        /// </summary>
        /// <returns>pause or not pause</returns>
        public bool PauseIfNearEnd(int expect)
        {
            // Records the rollback point. Pause rewinds to it so a half-parsed element is re-read
            // after more text arrives.
            _mark = _index;

            // For example, _index 10, expect 5 and length 12 gives 15 > 12, so it pauses.
            bool nearEnd = _index + expect > _streamText.Length;

            if (nearEnd)
                Pause();

            return nearEnd;
        }
        /// <summary>
        /// pause parsing whatever
        /// </summary>
        public void Pause()
        {
            // Rewinds to the position last recorded by PauseIfNearEnd.
            _index = _mark;

            IsPaused = true;
        }
        /// <summary>
        /// no consumption by default
        /// use Consume(text) to handle real comtents consumption
        /// </summary>
        /// <param name="text">text to test</param>
        /// <returns>is next text</returns>
        public bool IsNext(string text)
        {
            // Returns false while only part of text has arrived.
            if (_index + text.Length > _streamText.Length)
                return false;

            return String.Compare(_streamText, _index, text, 0, text.Length) == 0;
        }
        public bool IsNext(char c)
        {
            return _index < _streamText.Length && _streamText[_index] == c;
        }
        public void Consume(string text)
        {
            _index += text.Length;
        }
        public bool Contains(char c)
        {
            return _streamText.IndexOf(c, _index) != -1;
        }
        /// <summary>
        /// find text begin with current index but not consume
        /// return the index of first accurance of the string
        /// </summary>
        /// <param name="find">string to find</param>
        /// <returns>-1 if not find</returns>
        public int Find(string find)
        {
            return _streamText.IndexOf(find, _index);
        }
        /// <summary>
        /// returns null and pauses if none of the chars is found
        /// </summary>
        /// <param name="chars"></param>
        /// <returns></returns>
        public char? NextCharOf(params char[] chars)
        {
            int r = _streamText.IndexOfAny(chars, _index);
            if (r == -1)
            {
                Pause();
                return null;
            }

            return _streamText[r];
        }
        public string ConsumeTo(int index)
        {
            // Index is an absolute position in the current buffer, such as a value from Find. It
            // must not be below _index.
            if (index > _streamText.Length)
            {
                Pause();
                return String.Empty;
            }
            else
            {
                string str = _streamText.Substring(_index, index - _index);
                _index = index;
                return str;
            }
        }
        public string ConsumeTo(char c, bool withTrim)
        {
            int p = _streamText.IndexOf(c, _index);
            if (p == -1)
            {
                Pause();
                return String.Empty;
            }
            else
            {
                string t = _streamText.Substring(_index, p - _index);
                // The delimiter itself is not consumed.
                _index = p;
                if (withTrim)
                {
                    SkipWhiteSpace();
                    t = t.Trim();
                }
                return t;
            }
        }
        /// <summary>
        /// remove while spaces
        /// </summary>
        public void SkipWhiteSpace()
        {
            while (_index < _streamText.Length && Char.IsWhiteSpace(_streamText[_index]))
                _index++;

            // Once everything is consumed the buffer is emptied, so the next Add has no prefix to
            // cut.
            if (_index == _streamText.Length)
            {
                _index = 0;
                _streamText = "";
            }
        }
        /// <summary>
        /// Requires unread text. It throws when the buffer is exhausted.
        /// </summary>
        public char PeekChar()
        {
            return _streamText[_index];
        }
        /// <summary>
        /// to string for debugging purpose
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            int l = _streamText.Length - _index;
            // Shows at most 100 unread characters.
            if (l > 100)
                l = 100;
            return _streamText.Substring(_index, l);
        }
    }
}
