/*
 * A list row that wraps a SenseControlTextBox, with an optional Description drawn above the field.
 * Text, TextBox and SendButton pass straight through to the control, and the TextBox's TextChanged
 * handler copies the text into the control and raises this item's TextChanged. On focus, the row
 * scrolls itself into view, shows the native TextBox, saves the current text and replaces the
 * form's menu with Done and Cancel. On blur, the saved menu items go back and the TextBox is
 * hidden. A press and release that starts on the send area raises SendButtonClicked while the
 * parent is selected.
 */
namespace XFSenseUI.XFItems
{
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using XFControls;
    using XFControls.Utils;
    using XFControls.XFPanels;
    using XFControls.XFPanels.XFPanelItems;

    public class SenseItemTextBox : SenseItemBase
    {
        /// <summary>
        /// Pixel gap between the description and the control; it is also added once to the height.
        /// </summary>
        private const int _linespace = 5;

        public event EventHandler<TextEventArgs> TextChanged;
        public event EventHandler SendButtonClicked;

        /// <summary>
        /// The text at focus time, which Cancel puts back.
        /// </summary>
        private string _oldText;

        /// <summary>
        /// Zero or -1 means unmeasured; GetHeight keeps a measured value until ResetHeight.
        /// </summary>
        private int _height;
        private Rectangle _descRec;

        /// <summary>
        /// The form's menu items are held here while the box has focus so that blur can put them
        /// back.
        /// </summary>
        private List<System.Windows.Forms.MenuItem> _contextMenu;

        public System.Windows.Forms.TextBox TextBox
        {
            get { return Control.TextBox; }
            set { Control.TextBox = value; }
        }
        public string Description { get; set; }

        public bool SendButton
        {
            get { return Control.SendButton; }
            set { Control.SendButton = value; }
        }
        public string Text
        {
            get { return this.Control.Text; }
            set { Control.Text = value; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so Init can already use the control.
        /// </summary>
        public SenseControls.SenseControlTextBox Control = new SenseControls.SenseControlTextBox();



        public SenseItemTextBox()
        {
            Init();
        }


        public override int GetHeight()
        {
            if (_height > 0)
                return _height;

            if (!String.IsNullOrEmpty(Description))
            {
                // The description wraps within the item width minus left and right padding; its
                // measured height is stored back into _descRec.
                _descRec = new Rectangle(
                    0,
                    0,
                    GetWidth() - (Style.PaddingLeft + Style.PaddingRight),
                    0);

                int h = Style.SecondaryTextFont.MeasureString(Description, _descRec).Height;

                _descRec.Height = h;
            }

            // Without a description, _descRec keeps zero height, so only the line space is added.
            // For example, control 40, padding 18 and 18, description 14 and gap 5 give 95.
            _height = Control.GetHeight() + Style.PaddingTop + Style.PaddingBottom + _descRec.Height + _linespace;
            return _height;
        }

        public override void ResetHeight()
        {
            _height = -1;
            // Clearing _descRec makes the description be measured again at the next GetHeight.
            _descRec = Rectangle.Empty;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);

            int nextY = y + Style.PaddingTop;
            int nextX = x + Style.PaddingLeft;
            if (!String.IsNullOrEmpty(Description))
            {
                // Only the size comes from GetHeight; the position is set here for each paint.
                _descRec.X = nextX;
                _descRec.Y = nextY;
                using (SolidBrush brush = new SolidBrush(Style.SecondaryTextColor))
                {
                    g.DrawString(Description, Style.SecondaryTextFont, brush, _descRec);
                }
                // The control is pushed down by the description height plus the line space.
                nextY += _descRec.Height + _linespace;
            }

            Control.ItemPaint(g, nextX, nextY);
            
        }

        public void SetHeight(int height)
        {
            System.Drawing.Rectangle def = XFGraphics.GetImageRec(this, "textbox");
            // Below the height of the "textbox" image the box becomes single-line and keeps its
            // rectangle. Otherwise it becomes multiline and the control takes the given height.
            if (height < def.Height)
            {
                Control.TextBox.Multiline = false;
            }
            else
            {
                Control.TextBox.Multiline = true;
                Rectangle tbRec = Control.ItemRectangle;
                Control.ItemRectangle = new Rectangle(tbRec.X, tbRec.Y, tbRec.Width, height);
            }
        }

        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);
            // The press position is recorded so that OnMouseUp can tell whether it started on the
            // send area.
            _inSend = Control.SendRec.Contains(x, y);
            Control.OnMouseDown(x, y);
        }
        public override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);
            Control.OnMouseMove(x, y);
        }
        public override void OnMouseUp()
        {
            base.OnMouseUp();
            // The send event fires only while the parent panel is in the Selected state.
            if (Parent.State == States.Selected)
            {
                if (_inSend && SendButtonClicked != null)
                    SendButtonClicked(this, new EventArgs());
            }
            Control.OnMouseUp();
        }
        public override void OnFocus()
        {
            base.OnFocus();
            Control.OnFocus();
            ReplaceMenuItems();

            if (Parent != null)
            {
                if (Parent is XFPanelList)
                {
                    var list = Parent as XFPanelList;
                    // The container's SIPHeight is added so that MakeItemVisible makes room for
                    // more than the row itself.
                    int itemHeight = GetHeight();
                    if (Parent.Parent != null && Parent.Parent is XFPanelContainer)
                        itemHeight += (Parent.Parent as XFPanelContainer).SIPHeight;

                    int offset = list.MakeItemVisible(this, itemHeight);
                    // The native TextBox is moved down by the size of the offset MakeItemVisible
                    // returns.
                    TextBox.Location = new Point(TextBox.Location.X, TextBox.Location.Y + Math.Abs(offset));
                }
                Parent.ShowTextInput(TextBox); 
            }

            TextBox.Focus();

            // Saved after focusing so that Cancel can restore it.
            _oldText = Text;
        }
        public override void OnBlur()
        {
            base.OnBlur();
            RestoreMenuItems();
            if (Parent != null)
            {
                Parent.HideTextInput(TextBox);
            }
            Control.OnBlur();
            Invalidate(true);
        }


        public override void OnScreenResize()
        {
            base.OnScreenResize();
            Control.OnScreenResize();
        }

        private void Init()
        {
            int textWidth = GetWidth();
            // The padding is half the spare width: an item 240 wide with a control 200 wide gives
            // 20 on each side.
            int padding = (textWidth - Control.GetWidth()) >> 1;

            _contextMenu = new List<System.Windows.Forms.MenuItem>();
            Style = new XFItemStyle()
            {
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                DashStyleBottom = System.Drawing.Drawing2D.DashStyle.Dash,
                TextColor = Color.Black,
                TextFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular),
                SelectedTextFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular),
                SecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular),
                SelectedSecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular),
                SecondaryTextColor = Color.FromArgb(57, 52, 57),
                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(43, 36, 43),
                SelectedSecondaryTextColor = Color.FromArgb(182, 178, 182),
                Padding = padding,
                PaddingTop = 18,
                PaddingBottom = 18,
            };

            Control.Owner = this;

            // The text is written to the control through the Text setter before listeners see it.
            TextBox.TextChanged += (o, e) =>
            {
                // This needs to be set here but not NEED to be other places for it to work.
                Text = (o as System.Windows.Forms.TextBox).Text;
                if (TextChanged != null)
                    TextChanged(this, new XFControls.Utils.TextEventArgs(Text));
            };

            ItemType = XFItemType.TextBox;

        }


        private void RestoreMenuItems()
        {
            // With nothing saved, the form's menu is left as it is.
            if (_contextMenu.Count == 0) return;
            var list = Parent as XFPanelList;

            // The menu is swapped only when the parent is an XFPanelList whose container sits
            // directly on a Form; otherwise this returns early.
            if (list == null || list.Parent == null) return;
            var container = list.Parent;

            if (container.Parent == null ||
                !(container.Parent is System.Windows.Forms.Form)) return;

            var form = container.Parent as System.Windows.Forms.Form;

            form.Menu.MenuItems.Clear();

            foreach (var item in _contextMenu)
                form.Menu.MenuItems.Add(item);
        }

        private void ReplaceMenuItems()
        {
            var list = Parent as XFPanelList;

            if (list == null || list.Parent == null) return;
            var container = list.Parent;

            if (container.Parent == null ||
                !(container.Parent is System.Windows.Forms.Form)) return;

            var form = container.Parent as System.Windows.Forms.Form;

            // Replaces any earlier saved items with the form's current ones before the menu is
            // cleared.
            _contextMenu.Clear();


            foreach (System.Windows.Forms.MenuItem item in form.Menu.MenuItems)
                _contextMenu.Add(item);

            form.Menu.MenuItems.Clear();

            var doneMenu = new System.Windows.Forms.MenuItem() { Text = "Done" };
            // Done only blurs the list, so the typed text stays.
            doneMenu.Click += (o, e) => list.OnBlur();

            var cancelMenu = new System.Windows.Forms.MenuItem() { Text = "Cancel" };
            cancelMenu.Click += (o, e) =>
            {
                // Cancel puts back the text saved at focus before blurring, in the TextBox too, so
                // the next focus does not show the cancelled edit; its TextChanged writes the
                // restored text to the control.
                TextBox.Text = _oldText;
                // Replace context menu with old items
                list.OnBlur();
            };

            form.Menu.MenuItems.Add(doneMenu);
            form.Menu.MenuItems.Add(cancelMenu);

        }


        #region Texting Events
        /// <summary>
        /// Set in OnMouseDown and read in OnMouseUp.
        /// </summary>
        private bool _inSend;
        private void TextChanged3(object o, EventArgs e)
        {
            Text = (o as System.Windows.Forms.TextBox).Text;
            if (TextChanged != null)
                TextChanged(this, new XFControls.Utils.TextEventArgs(Text));
        }

        #endregion

    }
}
