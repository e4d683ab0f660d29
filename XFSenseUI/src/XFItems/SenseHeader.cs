/*
 * Adds nothing to XFPanelHeader; the empty constructor only runs the base one.
 */
using XFControls.XFPanels;
using System.Drawing.Drawing2D;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;

namespace XFSenseUI.XFItems
{
    public class SenseHeader : XFPanelHeader
    {
        public SenseHeader()
        {
        }
    }
}
