/*
 * Contract for a disposable, showable item that starts updates, reports a number, handles clicks
 * and raises Updated.
 */
using System;

namespace XFControls.Utils
{
    public interface IUpdateable : IDisposable
    {

        
        bool Show { get; set; }


        void StartUpdates();

        int GetNumber();

        void OnClick();

        event EventHandler Updated;
    }
}
