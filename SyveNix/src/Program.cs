/*
 * Runs the LoginCustom form on the main thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace SyveNix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new LoginCustom());
        }
    }
}
