using System;

namespace XFControls.Utils
{
    /// <summary>
    /// Carries a text, such as a downloaded page or a picked path, to an event handler.
    /// </summary>
    public class TextEventArgs : EventArgs
    {
        public TextEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
