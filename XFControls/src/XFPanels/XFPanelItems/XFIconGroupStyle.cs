/*
 * Interfaces for panel list items and their background workers. IXFItem gives the paint, size,
 * mouse, focus and lifetime members, with most On methods matching an event of the same name. The
 * container, expandable and swipeable interfaces each add one member on top of it. The loading
 * worker exposes DoWork, a sync mode and a completion event, and the updating worker adds a string
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using XFControls.XFPanels.XFPanelItems;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelItems
{
    public interface IXFItem : IDisposable
    {


        //Event handlers
        event EventHandler<EventArgs> Click;
        event EventHandler<EventArgs> Change;
        event EventHandler<EventArgs> ScreenResize;
        event EventHandler<EventArgs> MouseUp;
        event EventHandler<MouseEventArgs> MouseDown;
        event EventHandler<MouseEventArgs> MouseMove;
        event EventHandler<EventArgs> Focus;
        event EventHandler<EventArgs> Blur;
        event EventHandler<EventArgs> Refresh;
        event EventHandler<EventArgs> Disposed;
        event EventHandler<EventArgs> Draw;
        event EventHandler<EventArgs> Add;

        //Properties
        XFPanelBase Parent { get; set; }
        XFItemState State { get; set; }
        Bitmap Buffer { get; set; }
        XFItemStyle Style { get; set; }
        XFItemType ItemType { get; set; }
        bool Visible { get; set; }
        bool Animated { get; set; }
        bool Rendered { get; set; }
        Rectangle ItemRectangle { get; set; }
        object Tag { get; set; }

        //Methods
        void ItemPaint(Graphics g,int x, int y);
        int GetHeight();
        int GetWidth();
        void ResetHeight();
        XFItemClickResult GetClickResult();
        void OnMouseDown(int x, int y);
        void OnMouseMove(int x, int y);
        void OnMouseUp();
        void OnFocus();
        void OnBlur();
        void OnScreenResize();
        void OnRefresh();
        void Invalidate();
        void Deflate();
        void Invalidate(bool invalParent);
        void OnAdd();
        IXFItem GetCopy();

    }

    public interface IXFItemContainer : IXFItem,IDisposable
    {
        List<IXFItem> GetItems();
    }

    public interface IXFItemExpandable : IXFItem, IDisposable
    {
        void SetHeight(int ammount);
    }

    public interface IXFItemSwipeable : IXFItem, IDisposable
    {
        void Swipe(System.Drawing.Point Start, System.Drawing.Point End);
    }

    /// <summary>
    /// Unlike the three interfaces above, this one does not extend IXFItem, so a worker need not be
    /// an item.
    /// </summary>
    public interface IXFItemLoadingWorker : IDisposable
    {
        event EventHandler WorkerDone;
        WorkerSyncState AsyncState { get; set; }
        void DoWork();
    }

    public interface IXFItemUpdatingWorker : IXFItemLoadingWorker, IDisposable
    {

        /// <summary>
        /// A settable delegate rather than an event, so assigning it replaces the previous callback
        /// instead of adding to it.
        /// </summary>
        Action<string> WorkerUpdate {get;set;}
    }

}
