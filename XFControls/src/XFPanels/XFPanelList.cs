using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;

namespace XFControls.XFPanels
{
    /// <summary>
    /// A scrolling list of items, stacked from the top. Each item is painted once into its own
    /// buffer and redrawn only when it is invalidated. A tap on an item selects it while pressed,
    /// then acts on its click result: slide to the right or left panel, or give a text box the
    /// input focus (the list is then in the Selected state until OnBlur).
    /// </summary>
    public class XFPanelList : XFPanelBase
    {
        protected List<IXFItem> _items = new List<IXFItem>();
        /// <summary>The pressed item.</summary>
        protected IXFItem _selected;
        /// <summary>Dragging while an item is pressed, Active otherwise.</summary>
        protected States _curState = States.Active;
        /// <summary>While false, the pressed item gets the moves and the list does not scroll.</summary>
        public bool PanelReceiveSwipe = true;

        private IXFItem _focused;
        private bool _focusPressed;
        private XFItemClickResult? _pressResult;

        public void Add(IXFItem item)
        {
            item.Parent = this;
            item.State = XFItemState.Normal;
            _items.Add(item);
            item.OnAdd();
            Resize();
        }

        /// <summary>
        /// Adds a line of text.
        /// </summary>
        public void Add(string text)
        {
            if (!string.IsNullOrEmpty(text))
                Add(new XFItemSimpleText(text));
        }

        /// <summary>
        /// Puts the item first; a back header gives the panel a back button.
        /// </summary>
        public void AddHeaderItem(IXFItem item)
        {
            if (item is XFItemBackHeader)
                HasBack = true;
            item.Parent = this;
            _items.Insert(0, item);
            item.OnAdd();
            Resize();
        }

        public void ClearItems()
        {
            OnBlur();
            foreach (IXFItem item in _items)
                item.Dispose();
            _items.Clear();
            VirtualLocation = new Point(VirtualLocation.X, 0);
            Resize();
            Invalidate();
        }

        /// <summary>
        /// Sets the height to the items' total, at least the container's height.
        /// </summary>
        public void Resize()
        {
            int height = 0;
            foreach (IXFItem item in _items)
                height += item.GetHeight();
            Height = Parent is XFPanelContainer ? Math.Max(height, Parent.Height) : height;
        }

        /// <summary>
        /// Measures and paints every item again.
        /// </summary>
        public override void Reset()
        {
            foreach (IXFItem item in _items)
            {
                item.Deflate();
                item.ResetHeight();
            }
            Resize();
            base.Reset();
        }

        /// <summary>
        /// A list slid out of sight frees its items' buffers too, so it shows them afresh.
        /// </summary>
        protected override void Deflate()
        {
            foreach (IXFItem item in _items)
                item.Deflate();
            base.Deflate();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Resize();
        }

        private int viewHeight
        {
            get { return Parent != null ? Parent.Height : Height; }
        }

        private int topOf(IXFItem item)
        {
            int top = 0;
            foreach (IXFItem i in _items)
            {
                if (i == item)
                    return top;
                top += i.GetHeight();
            }
            return -1;
        }

        /// <summary>
        /// Scrolls the item to the top of the view, as far as the list allows.
        /// </summary>
        public void MoveToItem(IXFItem item)
        {
            int top = topOf(item);
            if (top < 0)
                return;
            int lowest = Math.Min(0, viewHeight - Height);
            VirtualLocation = new Point(VirtualLocation.X, Math.Max(-top, lowest));
            Invalidate();
        }

        /// <summary>
        /// Scrolls so that the item's top and the given height below it are in view. Returns the
        /// item's top in the panel's client coordinates after the scroll.
        /// </summary>
        public int MakeItemVisible(IXFItem item, int height)
        {
            int top = topOf(item);
            if (top < 0)
                return 0;
            int y = VirtualLocation.Y;
            if (top + y < 0)
                y = -top;
            else if (top + y + height > viewHeight)
                y = viewHeight - height - top;
            y = Math.Min(y, 0);
            VirtualLocation = new Point(VirtualLocation.X, y);
            Invalidate();
            return top + y;
        }

        /// <summary>
        /// Ends the input focus and removes any effect.
        /// </summary>
        public void OnBlur()
        {
            ClearEffects();
            IXFItem focused = _focused;
            _focused = null;
            if (_state == States.Selected)
                _state = States.Idle;
            if (focused != null)
                focused.OnBlur();
            release();
            Invalidate();
        }

        #region Paint

        public override void PanelPaint(Graphics g)
        {
            int view = Math.Max(visibleHeight, viewHeight);
            Rectangle background = new Rectangle(0, 0, Width, view);
            if ((Attributes & PanelAttributes.BackgroundGradient) == PanelAttributes.BackgroundGradient)
                XFControlUtils.GradientFill(g, background, Color.White, BackColor, GradientFillDirection.Vertical);
            else
                using (SolidBrush brush = new SolidBrush((Attributes & PanelAttributes.BackgroundColor) == PanelAttributes.BackgroundColor ? BackColor : Color.White))
                    g.FillRectangle(brush, background);

            // Only items overlapping the view are painted; the first one below it ends the loop.
            int y = VirtualLocation.Y;
            for (int i = 0; i < _items.Count; i++)
            {
                IXFItem item = _items[i];
                int height = item.GetHeight();
                if (height <= 0)
                    continue;
                if (y >= view)
                    break;
                if (y + height > 0)
                {
                    renderItem(item, height);
                    g.DrawImage(item.Buffer, 0, y);
                }
                y += height;
            }
        }

        private void renderItem(IXFItem item, int height)
        {
            if (item.Buffer == null || item.Buffer.Width != Width || item.Buffer.Height != height)
            {
                if (item.Buffer != null)
                    item.Buffer.Dispose();
                item.Buffer = XFBitmapFactory.GetBitmap(Width, height);
                item.Rendered = false;
            }
            if (item.Rendered)
                return;
            using (Graphics g = Graphics.FromImage(item.Buffer))
            {
                g.Clear(Color.Transparent);
                item.ItemPaint(g, 0, 0);
            }
            item.Rendered = true;
        }

        #endregion

        #region Mouse

        private IXFItem itemAt(int y)
        {
            int top = VirtualLocation.Y;
            foreach (IXFItem item in _items)
            {
                int height = item.GetHeight();
                if (height > 0 && y >= top && y < top + height)
                    return item;
                top += height;
            }
            return null;
        }

        private int clientTop(IXFItem item)
        {
            return topOf(item) + VirtualLocation.Y;
        }

        /// <summary>
        /// The pressed item's click result, asked of the item once per press, whether a subclass
        /// or the list asks first.
        /// </summary>
        protected XFItemClickResult GetClickResult(IXFItem item)
        {
            if (_pressResult == null)
                _pressResult = item.GetClickResult();
            return _pressResult.Value;
        }

        private void release()
        {
            if (_selected != null)
            {
                _selected.State = XFItemState.Normal;
                _selected.Invalidate();
            }
            _selected = null;
            _curState = States.Active;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_state == States.Selected)
            {
                // A press on the focused item goes to it; anywhere else ends the focus.
                _focusPressed = itemAt(e.Y) == _focused;
                if (_focusPressed)
                    _focused.OnMouseDown(e.X, e.Y - clientTop(_focused));
                else
                    OnBlur();
                return;
            }

            base.OnMouseDown(e);
            PanelReceiveSwipe = true;
            _pressResult = null;
            if (_state != States.Click)
                return;

            IXFItem item = itemAt(e.Y);
            if (item == null || item.ItemType == XFItemType.Display)
                return;
            _selected = item;
            _curState = States.Dragging;
            if (item.ItemType != XFItemType.ClickableNonChange)
            {
                item.State = XFItemState.Selected;
                item.Invalidate();
            }
            item.OnMouseDown(e.X, e.Y - clientTop(item));
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_state == States.Selected)
            {
                if (_focusPressed && _focused != null)
                    _focused.OnMouseMove(e.X, e.Y - clientTop(_focused));
                return;
            }
            if (_selected != null && _curState == States.Dragging && !PanelReceiveSwipe)
            {
                _selected.OnMouseMove(e.X, e.Y - clientTop(_selected));
                Invalidate();
                return;
            }

            base.OnMouseMove(e);
            if (_selected == null || _curState != States.Dragging)
                return;
            // A scroll, or a swipe the item cannot take, lets go of the item.
            if (_state == States.Click || _state == States.Swipe && _selected is IXFItemSwipeable)
                _selected.OnMouseMove(e.X, e.Y - clientTop(_selected));
            else
            {
                _selected.OnBlur();
                release();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_state == States.Selected)
            {
                if (_focusPressed && _focused != null)
                    _focused.OnMouseUp();
                _focusPressed = false;
                Invalidate();
                return;
            }

            IXFItem item = _selected;
            if (item != null && _curState == States.Dragging && _state == States.Click)
            {
                item.OnMouseUp();
                XFItemClickResult result = GetClickResult(item);
                // The click may have moved the panel on, such as into a modal.
                if (_state == States.Click)
                    _state = States.Idle;
                if (_state == States.Idle)
                    switch (result)
                    {
                        case XFItemClickResult.SlideLeft:
                        case XFItemClickResult.NewPanel:
                            if (RightPanel != null)
                                _state = States.SlideLeft;
                            break;
                        case XFItemClickResult.SlideRight:
                            if (LeftPanel != null)
                                _state = States.SlideRight;
                            break;
                    }
                if (item.ItemType == XFItemType.TextBox && _state == States.Idle)
                {
                    release();
                    _focused = item;
                    _state = States.Selected;
                    item.OnFocus();
                }
            }
            if (_state == States.Click)
                _state = States.Idle;
            base.OnMouseUp(e);
            release();
        }

        public override void DoSwipe(Point mouseDown, Point mouseUp)
        {
            if (PanelReceiveSwipe && _selected is IXFItemSwipeable)
                ((IXFItemSwipeable)_selected).Swipe(mouseDown, mouseUp);
        }

        #endregion

        protected override void Dispose()
        {
            foreach (IXFItem item in _items)
                item.Dispose();
            _items.Clear();
            base.Dispose();
        }
    }
}
