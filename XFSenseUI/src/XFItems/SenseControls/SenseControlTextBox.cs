/*
 * Draws a skinned text field inside a list item and, while focused, puts a real WinForms TextBox
 * over it for editing. ItemPaint draws the background from skin images, the optional send button
 * and either Text or a masked copy of it, and it records the location that OnFocus later gives the
 * TextBox, so a paint must come before focus for the box to land in place. OnFocus sizes the
 * TextBox, scrolls a parent list to this item and adds the box to the parent's controls; OnBlur
 * removes it and repaints. Text is a separate property from TextBox.Text, and nothing in this
 * class copies between them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;
using XFControls.Utils;
using XFControls.XFPanels.XFPanelItems;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlTextBox : SenseControl
    {
        /// <summary>
        /// Width and height of the square send button, also taken off the TextBox width whenever
        /// SendButton is set.
        /// </summary>
        private const int _sendButtonSize = 70;
        public TextBox TextBox;
        /// <summary>
        /// Set at each paint and read by OnFocus; until the first paint it holds (0, 0).
        /// </summary>
        private Point _location;
        private char _passChar;

        public bool SendButton { get; set; }
        /// <summary>
        /// Hit area of the send button, valid only after a paint: 70 by 70, three pixels below the
        /// top and 73 pixels in from the right edge.
        /// </summary>
        public Rectangle SendRec { get; private set; }

        public SenseControlTextBox()
        {
            TextBox = new TextBox { BorderStyle = BorderStyle.None, ScrollBars = ScrollBars.Horizontal };
            SetupStyle();

            ItemType = XFItemType.Clickable;
        }

        public string Text { get; set; }

        public override int GetHeight()
        {
            // ItemRectangle comes from the "textbox" image rectangle set in StyleModify, so the
            // height follows the skin, not the font.
            return ItemRectangle.Height;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            int midHeight = XFGraphics.GetImageRec(this, "textbox").Height;
            var rec = new Rectangle(x, y, GetWidth(), ItemRectangle.Height);
            SendRec = new Rectangle(x + GetWidth() - 73, y + 3, _sendButtonSize, _sendButtonSize);
            // Half of the top padding, e.g. PaddingTop 10 puts the TextBox 5 pixels below the top.
            _location = new Point(x + Style.PaddingLeft, y + (Style.PaddingTop >> 1));

            // With the item exactly as tall as the plain skin image one image is drawn; otherwise
            // a three-slice is used where top and bottom keep their image heights and the middle
            // stretches, e.g. height 80 with 20-pixel caps gives a 40-pixel middle at y+20 and the
            // bottom cap at y+60.
            if (midHeight == GetHeight())
                DrawUI("textbox", g, rec);
            else
            {
                var topRec = XFGraphics.GetImageRec(this, "textbox-top");
                var botRec = XFGraphics.GetImageRec(this, "textbox-bottom");

                topRec.Width = rec.Width;
                botRec.Width = rec.Width;

                topRec.X = rec.X;
                topRec.Y = rec.Y;

                var center = new Rectangle(topRec.X, topRec.Y + topRec.Height, rec.Width, rec.Height - (topRec.Height + botRec.Height));

                botRec.X = rec.X;
                botRec.Y = topRec.Y + topRec.Height + center.Height;

                DrawUI("textbox-top", g, topRec, false);
                DrawUI("textbox-middle", g, center, false);
                DrawUI("textbox-bottom", g, botRec, false);
            }

            if (SendButton) DrawUI("send", g, SendRec);

            if (String.IsNullOrEmpty(Text)) return;

            int width = GetWidth() - (Style.PaddingLeft + Style.PaddingRight);
            int height = GetHeight() - Style.PaddingTop;

            // The mask character is read from the TextBox at each paint, so a password is masked
            // before the first focus too.
            _passChar = TextBox.PasswordChar;
            if (_passChar == 0) g.DrawString(Text, new Rectangle(Style.PaddingLeft + x, Style.PaddingTop + y - 5, width, height), Style);
            else
            {
                // Builds one mask character per character of Text, e.g. "abc" with '*' becomes
                // "***".
                var str = Text.Aggregate("", (current, t) => current + _passChar);
                g.DrawString(str, new Rectangle(Style.PaddingLeft + x, Style.PaddingTop + y - 5, width, height), Style);
            }
        }

        public override void OnFocus()
        {
            base.OnFocus();

            int width = GetWidth();
            // The send button's width is taken off so the editing box stops before it.
            if (SendButton) width -= _sendButtonSize;

            // The TextBox is a WinForms control, so its size and position are set on its own UI
            // thread when focus arrives from another one.
            if (TextBox.InvokeRequired)
            {
                TextBox.Invoke((Action) (() =>
                {
                    TextBox.Width = width - (Style.PaddingLeft + Style.PaddingRight);
                    TextBox.Height = GetHeight() - Style.PaddingTop;
                    TextBox.Location = _location;
                    _passChar = TextBox.PasswordChar;
                }));
            }
            else
            {
                _passChar = TextBox.PasswordChar;
                TextBox.Width = width - (Style.PaddingLeft + Style.PaddingRight);
                TextBox.Height = GetHeight() - Style.PaddingTop;
                TextBox.Location = _location;
            }

            if (Parent != null)
            {
                // A parent list is scrolled to this item first so the added TextBox appears over a
                // visible area.
                if (Parent is XFControls.XFPanels.XFPanelList) ((XFControls.XFPanels.XFPanelList)Parent).MoveToItem(this);
                Parent.Controls.Add(TextBox);
            }

            TextBox.Focus();
        }

        public override void OnBlur()
        {
            base.OnBlur();

            if (Parent != null)
            {
                Parent.Controls.Remove(TextBox);
            }

            Invalidate();
        }

        public override int GetWidth()
        {
            int offset = 0;
            if (Owner != null)
            {
                // The parent's alpha bar width is taken off so the field does not run under that
                // bar.
                offset += Owner.Parent.AlphaBarWidth;
            }
            return ItemRectangle.Width - offset;
        }

        private void SetupStyle()
        {
            Style = new XFItemStyle()
            {
                TextFont = new Font(FontFamily.GenericSansSerif, 10),
                TextColor = Color.Black,
                Padding = 10
            };

            // Every style property change re-runs StyleModify, keeping ItemRectangle and the
            // TextBox font and size in step with the style.
            Style.PropertyChanged += (o, e) => StyleModify();

            StyleModify();
        }

        private void StyleModify()
        {
            // The item rectangle is reset from the skin image on each style change, so any earlier
            // size is replaced.
            ItemRectangle = XFGraphics.GetImageRec(this, "textbox");

            int width = GetWidth();
            // SendButton is still false during construction, so the first sizing uses the full
            // width.
            if (SendButton) width -= _sendButtonSize;

            // The height of a sample string in the current font drives the TextBox height, less
            // top and bottom padding.
            int txtHeight = Style.TextFont.MeasureString("text", new Rectangle(0, 0, width, 0)).Height;

            TextBox.Width = width - (Style.PaddingLeft + Style.PaddingRight);
            TextBox.Height = txtHeight - (Style.PaddingTop + Style.PaddingBottom);
            TextBox.Location = new Point(Style.PaddingLeft, Style.PaddingTop);
            TextBox.Font = Style.TextFont;
        }
    }
}
