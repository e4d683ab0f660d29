using System;

namespace XFControls.XFPanels
{
    public delegate void ContextPopupEventHandler(object sender, ContextPopupEventArgs e);

    /// <summary>
    /// Flags combine; for example, Swipe | Shadow is 6.
    /// </summary>
    [Flags]
    public enum PanelAttributes
    {
        None = 0,
        ScrollPast = 1,
        Swipe = 2,
        Shadow = 4
    }

    /// <summary>
    /// Interaction states of a panel; only one holds at a time.
    /// </summary>
    public enum States
    {
        Idle,
        Busy,
        Click,
        AlphaPanel,
        UpdateClick,
        Scroll,
        Swipe,
        KineticScroll,
        SlideLeft,
        SlideRight,
        Modal,
        Effect
    }

    public enum XFModal
    {
        Full,
        Bottom
    }

    public enum XFPanelHeaderState
    {
        Enabled,
        Disabled
    }

    public enum XFPanelMouseEvents
    {
        Down,
        Move,
        Up
    }
}
