/*
 * Names the three positions a toggle can take; On is the default value.
 */
using System.Drawing;
using XFControls.Utils;

namespace XFSenseUI.XFItems.SenseControls
{
    public enum ThreeStageToggleStages
    {
        On,
        Middle,
        Off,
    };
}
