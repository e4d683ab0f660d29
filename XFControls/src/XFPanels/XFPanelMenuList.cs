/*
 * Popup menu panel shown over a snapshot of the panel it was opened from. The constructor captures
 * that panel's screen and forces it to be kept after sliding. The first paint darkens the
 * snapshot, draws the "menu" frame near the bottom, swaps the form's menu bar for a Close entry
 * and copies a mask strip. Items stack vertically from the frame's top, each painted into its own
 * cached Buffer bitmap that Reset, selection and deselection discard. A tap outside the frame or a
 * finished item click calls closeMenu, which restores the form's menu items and the former panel's
 * save flag and makes that panel the main one again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using XFControls.XFPanels.XFPanelItems;

namespace XFControls.XFPanels
{
    public class XFPanelMenuList : XFPanelBase
    {
        private System.ComponentModel.IContainer components;

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code

        /// <summary> 
        /// Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// Order in this list is the vertical stacking order used by painting, hit-testing and
        /// MoveToItem.
        /// </summary>
        protected List<IXFItem> _items;

        /// <summary>
        /// Snapshot of the former panel; paintBackground draws the blackout and the menu frame into
        /// it in place, once.
        /// </summary>
        private Bitmap _background;
        /// <summary>
        /// Copy of the rendered background from the screen top to 20 pixels below the frame's top
        /// edge, drawn after the items on each paint.
        /// </summary>
        private Bitmap _mask;
        private bool _backgroundRendered;

        /// <summary>
        /// Raw sum of item heights, unlike Height, which setHeight raises to at least the parent's
        /// height.
        /// </summary>
        private int _itemHeight;
        /// <summary>
        /// Screen position of the menu frame; its X and Y are the origin for drawing items and for
        /// hit-testing taps. It stays empty until the first paint.
        /// </summary>
        private Rectangle _menuBox;

        private XFPanelBase _former;
        /// <summary>
        /// The former panel's own SavePanelAfterSlide value, put back by closeMenu.
        /// </summary>
        private bool _save;
        /// <summary>
        /// Form menu items moved aside while the menu is open and re-added by closeMenu.
        /// </summary>
        private List<MenuItem> _contextMenu = new List<MenuItem>();

        #region Initialization
        public XFPanelMenuList(XFPanelBase former)
        {
            _backgroundRendered = false;
            // The snapshot is taken here, so it shows the former panel as it looks when the menu
            // is created.
            _background = former.SaveScreen();
            _former = former;

            _save = _former.SavePanelAfterSlide;
            // Forced on while the menu is open; closeMenu restores the saved value before showing
            // the former panel again.
            _former.SavePanelAfterSlide = true;

            InitializeComponent();
            _items = new List<IXFItem>();
            this.Width = Screen.PrimaryScreen.WorkingArea.Width;
        }
        #endregion

        #region Resetting Item Heights
        /// <summary>
        /// Disposes every cached item bitmap so each item repaints at its recomputed height, then
        /// resizes the panel to the new total.
        /// </summary>
        public override void Reset()
        {
            int newHeight = 0;

            foreach (IXFItem itm in _items)
            {
                if (itm.Buffer != null) ((Image)itm.Buffer).Dispose();
                itm.Buffer = null;
                itm.ResetHeight();
                newHeight += itm.GetHeight();
            }
            setHeight(newHeight);
            base.Reset();
        }

        /// <summary>
        /// Recomputes the panel height from current item heights without discarding any cached
        /// bitmaps.
        /// </summary>
        public void Resize()
        {
            int newHeight = 0;

            foreach (IXFItem itm in _items)
            {
                newHeight += itm.GetHeight();
            }
            setHeight(newHeight);
        }
        #endregion

        #region Item List Management
        /// <summary>
        /// Gets the index of the IXFItem
        /// </summary>
        public int this[IXFItem itm]
        {
            get
            {
                // Returns -1 when the item is not in the list.
                return _items.IndexOf(itm);
            }
        }

        public IXFItem this[int itm]
        {
            get
            {
                return _items[itm];
            }
        }

        public void ClearItem(int item)
        {
            // Indexes at or past Count are ignored.
            if (!(item < _items.Count)) return;

            IXFItem itm = _items[item];
            _items.RemoveAt(item);
            itm.Dispose();
            this.Reset();
        }

        /// <summary>
        /// Clear all items
        /// </summary>
        public void ClearItems()
        {
            foreach (IXFItem itm in _items) itm.Dispose();

            _items.Clear();
            this.Reset();
        }

        /// <summary>
        /// Clear all items after the index
        /// </summary>
        /// <param name="start"></param>
        public void ClearItems(int start)
        {
            if (!(start < _items.Count)) return;

            for (int i = start; i < _items.Count; i++)
            {
                _items[i].Dispose();
            }

            _items.RemoveRange(start, _items.Count - start);
            this.Reset();
        }

        /// <summary>
        /// Clear all items between index and count
        /// </summary>
        /// <param name="start">Index</param>
        /// <param name="count">Number of items</param>
        public void ClearItems(int start, int count)
        {
            // start and count must describe a range inside the list, as nothing here checks them.
            for (int i = start; i < start + count; i++)
            {
                _items[i].Dispose();
            }

            _items.RemoveRange(start, count);
            this.Reset();
        }

        /// <summary>
        /// Clears the loading item and all items after it
        /// </summary>
        /// <param name="loading">The loading item</param>
        public void ClearItemsAfterWaiting(XFItemLoading loading)
        {
            this.ClearItems(this[loading]);
        }

        /// <summary>
        /// Add a new item to the end of the list
        /// </summary>
        /// <param name="item"></param>
        public void Add(IXFItem item)
        {
            // Count + 1 always exceeds Count, so this always appends.
            Add(item, _items.Count + 1);
        }

        public void Add(IXFItem item, int index)
        {
            // HasBack is only ever set here, never cleared by removal.
            if (item is XFItemBack) this.HasBack = true;
            if (item.State != XFItemState.Normal) item.State = XFItemState.Normal;
            int newHeight = 0;
            // An item that already has a parent keeps it.
            if (item.Parent == null) item.Parent = this;

            // An index above Count appends, while one equal to Count also appends through Insert;
            // with 3 items, index 5 appends and index 1 places the item second.
            if (index > _items.Count) _items.Add(item);
            else _items.Insert(index, item);

            foreach (IXFItem itm in _items)
            {
                newHeight += itm.GetHeight();
            }

            setHeight(newHeight);
        }

        /// <summary>
        /// Add a new text item
        /// </summary>
        /// <param name="item">Text</param>
        public void Add(string item)
        {
            // Null or empty text adds nothing.
            if (!(string.IsNullOrEmpty(item)))
                this.Add(new XFItemSimpleText(item) { Parent = this });
        }
        #endregion

        #region Render
        public override void PanelPaint(Graphics g)
        {
            if(!_backgroundRendered)
            {
                paintBackground();
            }

            // Items start at the frame's top, shifted by the scroll offset; with _menuBox.Y 200
            // and LocationY -50, the first item is drawn at y 150.
            int itemPos = this.LocationY + _menuBox.Y;
            bool drawn = false;

            g.DrawImage(_background, 0, 0);

            for (int i = 0; i < _items.Count; i++)
            {
                int height = _items[i].GetHeight();
                // Zero-height items take no space and never get a buffer.
                if (height == 0) continue;

                // An item is drawn when any part of it overlaps the screen's working area; once
                // one has been drawn, the first item past the bottom ends the loop.
                if (itemPos + height >= 0 && itemPos <= Screen.PrimaryScreen.WorkingArea.Height)
                {
                    drawn = true;
                    renderItemBuffer(_items[i]);
                    g.DrawImage(_items[i].Buffer, _menuBox.X, itemPos);
                }
                else if (drawn) break;

                itemPos += height;
            }
            
            // The mask is drawn last, over the items, in the column of the menu frame.
            XFControlUtils.DrawAlphaColor(
                g,
                _mask,
                Color.White,
                new Rectangle(_menuBox.X, 0, _mask.Width, _mask.Height),
                new Rectangle(0, 0, _mask.Width, _mask.Height));
        }

        private void paintBackground()
        {
            // The form menu is only swapped when this panel sits in an XFPanelContainer directly
            // on a Form.
            if (this.Parent is XFPanelContainer && this.Parent.Parent is Form)
            {
                Form form = this.Parent.Parent as Form;
                foreach (MenuItem itm in form.Menu.MenuItems)
                {
                    _contextMenu.Add(itm);
                }
                form.Menu.MenuItems.Clear();

                MenuItem exitItem = new MenuItem() { Text = "Close" };
                exitItem.Click += (object o, EventArgs e) =>
                {
                    closeMenu();
                };

                // An empty item fills the first slot, so Close is the second entry.
                form.Menu.MenuItems.Add(new MenuItem());
                form.Menu.MenuItems.Add(exitItem);
            }

            using (Graphics g = Graphics.FromImage(_background))
            {
                int height = (this.Parent != null ? this.Parent.Height : Screen.PrimaryScreen.WorkingArea.Height);

                XFControlUtils.DrawBlackout(g, new Rectangle(0, 0, this.Width, visibleHeight));
                Rectangle img = XFGraphics.GetImageRec(this, "menu");
                int width = (this.Parent == null ? Screen.PrimaryScreen.WorkingArea.Width : this.Parent.Width);
                // Centers the frame horizontally within the parent or screen width.
                int x = width / 2 - img.Width / 2;
                // When items are taller than the frame, its bottom meets the bottom edge;
                // otherwise it rises only by the item total. With height 320 and frame 200, items
                // of 300 give y 120 and items of 120 give y 200.
                int y = height - (_itemHeight > img.Height ? img.Height : _itemHeight);
                _menuBox = new Rectangle(x, y, img.Width, img.Height);

                XFGraphics.DrawUIAlphaChannel(this, "menu", g, _menuBox);

                // Here y is height minus the frame height, so with a parent present _offsetHeight
                // becomes the frame height.
                if (_itemHeight > img.Height) _offsetHeight = this.Parent.Height - _menuBox.Y;
            }

            _mask = XFControlUtils.CopyRegion(
                _background,
                new Rectangle(
                    _menuBox.X,
                    0,
                    _menuBox.Width,
                    _menuBox.Y + 20));

            // Set last so the menu swap and frame drawing happen only once per menu.
            _backgroundRendered = true;
        }

        #region Item Rendering
        /// <summary>
        /// Builds an item's bitmap only when none is cached, at the frame's width and the item's
        /// height. PanelPaint only calls it for items of nonzero height.
        /// </summary>
        private void renderItemBuffer(IXFItem item)
        {
            if (item.Buffer == null)
            {
                int height = item.GetHeight();
                if (height > 0) item.Buffer = new Bitmap(_menuBox.Width, height);
                using (Graphics g = Graphics.FromImage(item.Buffer))
                {
                    // Cleared to the panel color first, so earlier content never shows through the
                    // item's painting.
                    g.Clear(this.BackColor);
                    item.ItemPaint(g, 0, 0);
                }
            }
        }
        #endregion

        /// <summary>
        /// Scrolls so the item's top meets the frame's top: LocationY becomes minus the height of
        /// all earlier items. With heights 30 and 40 before it, LocationY is -70.
        /// </summary>
        public void MoveToItem(IXFItem item)
        {
            if (_items.Contains(item))
            {
                int pos = _items.IndexOf(item);
                int height = 0;
                for (int i = 0; i < pos; i++)
                {
                    height += _items[i].GetHeight();
                }

                LocationY = -height;
                this.Invalidate();
            }
        }
        #endregion

        #region Input
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A tap outside the frame closes the menu and skips base handling entirely.
            if (!_menuBox.Contains(new Point(e.X, e.Y)))
            {
                closeMenu();
                return;
            }

            base.OnMouseDown(e);
            // Only the Click state, after base handling, selects the tapped item and forwards the
            // press to it.
            switch (_state)
            {
                case States.Click:
                    selectItem(e.X, e.Y);
                    IXFItem selected = getSelectedItem();
                    if (selected != null) selected.OnMouseDown(e.X, e.Y);
                    this.Invalidate();
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (_state)
            {
                case States.Click:
                    IXFItem itm = getSelectedItem();
                    if (itm == null)
                    {
                        _state = States.Idle;
                        return;
                    }

                    itm.OnMouseUp();

                    // Results not listed leave _state unchanged.
                    switch (itm.GetClickResult())
                    {
                        case XFItemClickResult.Nothing:
                            _state = States.Idle;
                            break;
                        case XFItemClickResult.TextInput:
                            _state = States.InsertText;
                            break;
                        case XFItemClickResult.SlideLeft:
                            _state = States.SlideLeft;
                            break;
                        case XFItemClickResult.SlideRight:
                            _state = States.SlideRight;
                            break;
                        case XFItemClickResult.CustomModal:
                            _state = States.Modal;
                            break;
                    }

                    // The menu closes after any click on an item, whatever the click result.
                    closeMenu();
                    deselectItem();

                    break;
            }

            // Reached on every path except a release with no selected item.
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            switch (_state)
            {
                // Scrolling cancels any selection so no item stays highlighted while the list
                // moves.
                case States.Scroll:
                    deselectItem();
                    this.Invalidate();
                    break;
                case States.Swipe:
                    // Without the Swipe attribute, which selectItem sets only for a Swipable item,
                    // a swipe cancels the selection instead of reaching an item.
                    if (!((this.Attributes & PanelAttributes.Swipe) == PanelAttributes.Swipe))
                    {
                        deselectItem();
                        this.Invalidate();
                        break;
                    }

                    IXFItem itm = getSelectedItem();
                    itm.OnMouseMove(e.X, e.Y);
                    break;
            }
        }
        #endregion

        #region Input functions
        /// <summary>
        /// Display items keep their state. Other selected items lose their cached bitmap, unless
        /// ClickableNonChange, so they repaint unselected. Every non-Display item ends Normal.
        /// </summary>
        private void deselectItem()
        {
            foreach (IXFItem itm in _items)
            {
                if (itm.ItemType == XFItemType.Display) continue;
                if (itm.State == XFItemState.Selected && itm.ItemType != XFItemType.ClickableNonChange)
                {
                    if ((itm.Buffer != null)) ((Image)itm.Buffer).Dispose();
                    itm.Buffer = null;
                }
                itm.State = XFItemState.Normal;
            }

            // Checked first because XOR toggles: it would set the flag if it were clear.
            if ((this.Attributes & PanelAttributes.Swipe) == PanelAttributes.Swipe)
                this.Attributes ^= PanelAttributes.Swipe;
        }

        private void closeMenu()
        {
            // Reading Parent may throw ObjectDisposedException; in that case the menu is left as
            // is.
            try
            {
                bool c = this.Parent != null && !this.Parent.IsDisposed;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            if (this.Parent is XFPanelContainer)
            {
                if (this.Parent.Parent is Form)
                {
                    Form form = this.Parent.Parent as Form;
                    // Puts back the menu items that paintBackground moved into _contextMenu.
                    form.Menu.MenuItems.Clear();
                    foreach (MenuItem itm in _contextMenu)
                    {
                        form.Menu.MenuItems.Add(itm);
                    }
                }

                XFPanelContainer container = this.Parent as XFPanelContainer;
                // The flag is restored before the former panel becomes main again.
                _former.SavePanelAfterSlide = _save;
                container.SetMainPanel(_former);
            }
        }

        private void selectItem(int x, int y)
        {
            // Uses the same start position as PanelPaint so taps line up with what is drawn. The
            // comparisons are strict, so a tap exactly on a boundary between items selects
            // nothing.
            int itemPos = this.LocationY + _menuBox.Y;
            for (int i = 0; i < _items.Count; i++)
            {
                int height = _items[i].GetHeight();
                if (y > itemPos && y < itemPos + height)
                {
                    if (_items[i].ItemType == XFItemType.Display) return;
                    if (_items[i].ItemType == XFItemType.Swipable)
                        this.Attributes |= PanelAttributes.Swipe;
                    if (_items[i].ItemType != XFItemType.ClickableNonChange)
                    {
                        // The cached bitmap is dropped so the item repaints in its selected look;
                        // ClickableNonChange items keep theirs.
                        if ((_items[i].Buffer != null)) ((Image)_items[i].Buffer).Dispose();
                        _items[i].Buffer = null;
                    }

                    _items[i].State = XFItemState.Selected;

                    return;
                }

                itemPos += height;
            }
        }

        private IXFItem getSelectedItem()
        {
            // Returns the first selected item in list order, or null when none is selected.
            foreach (IXFItem itm in _items)
            {
                if (itm.State == XFItemState.Selected) return itm;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Stores the raw item total but never lets the panel be shorter than its parent, or the
        /// screen without one. Items of 150 in a 320-high parent give _itemHeight 150 and Height
        /// 320.
        /// </summary>
        private void setHeight(int height)
        {
            _itemHeight = height;
            int parentHeight = (this.Parent != null ? this.Parent.Height : Screen.PrimaryScreen.WorkingArea.Height);
            if (height < parentHeight) height = parentHeight;
            this.Height = height;
        }

        protected override void Dispose()
        {
            // ClearItems disposes the items before the two bitmaps are released.
            ClearItems();
            if (_background != null) _background.Dispose();
            if (_mask != null) _mask.Dispose();
            base.Dispose();
        }
    }
}
