using System.Windows.Forms;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing.Imaging;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    public enum XFItemState
    {
        Normal,
        Disabled,
        Selected,
        SlideRight,
        SlideLeft
    }

    public enum XFItemType
    {
        Display,
        Clickable,
        ClickableNonChange,
        Swipable
    }



    /// <summary>
    /// ForceAsync and ForceSync override a worker's default; None leaves it unchanged.
    /// </summary>
    public enum WorkerSyncState
    {
        None,
        ForceAsync,
        ForceSync
        
    }

    /// <summary>
    /// Tells the container what to do after an item is clicked.
    /// </summary>
    public enum XFItemClickResult
    {
        Nothing,
        SlideLeft,
        SlideRight,
        Confirm,
        CustomModal
    }

    public enum XFItemTextAlign
    {
        Left,
        Right,
        Center,
        Justified
    }

    public enum XFItemBackgroundAlign
    {
        Center,
        Stretch,
        Top,
        Bottom
    }

}
