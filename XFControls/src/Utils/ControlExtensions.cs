/*
 * Runs a delegate against a control on that control's UI thread. When InvokeRequired is true the
 * call is marshalled through Control.Invoke; otherwise it runs directly. A control that is already
 * disposed is skipped, and an ObjectDisposedException raised during the call is swallowed. The
 * Action overloads wrap their delegate in the Func form and go through the first method.
 */
using System;
using System.Windows.Forms;

namespace XFControls.Utils
{
    public static class ControlExtensions
    {
        public static void InvokeEx<TControl, TResult>(this TControl control, Func<TControl, TResult> func)
             where TControl : Control
        {
            if (control.IsDisposed)
            {
                return;
            }
            try
            {
                // The control is the delegate's only argument, so func receives it on either path.
                TResult result = control.InvokeRequired ? (TResult)control.Invoke(func, control) : func(control);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static void InvokeEx<TControl>(this TControl control, Action<TControl> func)
             where TControl : Control
        {
            InvokeEx(control, c => { func(c); return c; });
        }

        public static void InvokeEx<TControl>(this TControl control, Action action)
             where TControl : Control
        {
            InvokeEx(control, c => action());
        }

    }
}
