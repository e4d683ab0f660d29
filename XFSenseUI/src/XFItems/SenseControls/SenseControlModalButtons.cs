/*
 * Bit flags for the buttons a modal can show, combinable with bitwise OR; Close is zero, the value
 * when no other button is set.
 */
using System;
using System.Drawing;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;
using Rectangle = System.Drawing.Rectangle;

namespace XFSenseUI.XFItems.SenseControls
{
    [Flags]
    public enum SenseControlModalButtons
    {
        Close = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
    }
}
