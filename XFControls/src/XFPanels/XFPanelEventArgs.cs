/*
 * Event argument types for panels: a popup position with a writable Cancel flag, and one integer.
 */
using System;

namespace XFControls.XFPanels
{
    public class ContextPopupEventArgs : EventArgs
    {
        private int m_x;
        private int m_y;

        /// <summary>
        /// Public and writable so handlers can set it; the constructor starts it at false.
        /// </summary>
        public bool Cancel;

        public ContextPopupEventArgs(int x, int y)
        {
            m_x = x;
            m_y = y;
            Cancel = false;
        }

        public int X
        {
            get { return m_x; }
        }

        public int Y
        {
            get { return m_y; }
        }
    }

    public class NumberEventArgs : EventArgs
    {
        public int Number;

        public NumberEventArgs(int number)
        {
            Number = number;
        }
    }
}
