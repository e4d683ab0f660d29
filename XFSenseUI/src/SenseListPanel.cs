using XFControls.XFPanels;

namespace XFSenseUI
{
    /// <summary>
    /// Keeps XFPanelList's behaviour unchanged under this skin's name.
    /// </summary>
    public class SenseListPanel : XFPanelList
    {
    }
}
