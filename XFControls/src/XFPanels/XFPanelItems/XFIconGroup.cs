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
        SlideLeft,
        /// <summary>A press on an inline control of the item.</summary>
        Control,
        /// <summary>Painted without the selected look.</summary>
        None
    }

    public enum XFItemType
    {
        Display,
        Clickable,
        ClickableNonChange,
        Swipable,
        Fixed,
        Control,
        List,
        KeepStatic,
        TextBox,
        IndentedNoDescription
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
        CustomModal,
        /// <summary>Nothing follows the click.</summary>
        Idle,
        /// <summary>The click changed nothing.</summary>
        NoChange,
        /// <summary>The item set a right panel: the list slides to it.</summary>
        NewPanel,
        /// <summary>A file was picked.</summary>
        Iconic
    }

    public enum XFItemTextAlign
    {
        Left,
        Right,
        Center,
        Justified,
        VCenter
    }

    public enum XFItemBackgroundAlign
    {
        Center,
        Stretch,
        Top,
        Bottom
    }

}
