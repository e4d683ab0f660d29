/*
 * Carries one success flag with an event; it is set in the constructor and can still be changed
 * later through Success.
 */
using XFControls.Utils;
using System;

namespace XFControls.Utils
{
    public class SuccessEventArgs : EventArgs
    {
        private bool _success;

        public SuccessEventArgs(bool success)
        {
            Success = success;
        }

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }
    }
}
