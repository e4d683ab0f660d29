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
        Shadow = 4,
        /// <summary>A list fills its background with its BackColor.</summary>
        BackgroundColor = 8,
        /// <summary>A list fills its background with a gradient from white to its BackColor.</summary>
        BackgroundGradient = 16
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
        Effect,
        /// <summary>A list item has the input focus, such as a text box being edited.</summary>
        Selected,
        /// <summary>A list has no item pressed.</summary>
        Active,
        /// <summary>A list item is pressed and has not turned into a scroll.</summary>
        Dragging,
        /// <summary>The panel is disposed.</summary>
        Destroy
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
