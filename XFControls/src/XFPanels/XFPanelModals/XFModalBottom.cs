/*
 * A confirmation modal drawn as a bordered text block with a yes and a no button in a row below
 * it. GetHeight measures the wrapped text and caches the total height, and ItemPaint and SendClick
 * both derive the button row's position from that height. SendClick marks a button selected when a
 * point falls inside it. GetClickResult then reads that selection and raises OnSuccessAction for
 * yes, and ClearClick resets the selection for the next click.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using XFControls.XFPanels.XFPanelItems;
using XFControls.Utils;

namespace XFControls.XFPanels.XFPanelModals
{
    public class XFModalBottom : IXFModal, IDisposable
    {
        private XFModalYesButton yesButton;
        private XFModalNoButton noButton;
        private int _height;
        private XFControls.XFPanels.XFPanelBase _parent;

        /// <summary>
        /// Starts closed with a solid black top border and 50-pixel left and right padding, which
        /// also narrows the width GetHeight wraps the text to.
        /// </summary>
        public XFModalBottom()
        {
            yesButton = new XFModalYesButton();
            noButton = new XFModalNoButton();
            this.State = XFModalState.Closed;
            this.Style = new XFItemStyle()
            {
                TextFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular),
                TextColor = Color.Black,
                Padding = 25,
                PaddingLeft = 50,
                PaddingRight = 50,
                BorderTopColor = Color.Black,
                DashStyleTop = DashStyle.Solid
            };
        }

        public XFControls.XFPanels.XFPanelBase Parent
        {
            get { return this._parent;}
            set { this._parent = value;}
        }

        private ModalEventHandler _onSuccessAction;
        public event ModalEventHandler OnSuccessAction
        {
            // Synchronized on an instance accessor locks on this, the same object Dispose locks.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._onSuccessAction += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._onSuccessAction -= value;
            }
        }
        
        
            
        private XFModalState _state;
        public XFModalState State
        {
            get { return this._state;}
            set { this._state = value;}
        }

        private Bitmap _buffer;
        public Bitmap Buffer
        {
            get { return this._buffer;}
            set { this._buffer = value;}
        }
        
        

        private XFItemStyle _style;
        public XFItemStyle Style
        {
            get { return this._style;}
            set { this._style = value;}
        }

        private int _curHeight;
        public int CurHeight
        {
            get { return this._curHeight;}
            set { this._curHeight = value;}
        }

        private string _text;
        public string Text
        {
            get { return this._text;}
            set { this._text = value;}
        }

        /// <summary>
        /// Returns the cached height when it is set. Otherwise it measures Text wrapped to the
        /// screen working width minus the side padding, then adds the top padding, twice the bottom
        /// padding and the yes button's height. It stores that total and returns it through the
        /// cache check.
        /// </summary>
        public int GetHeight()
        {
            if (_height > 0)
                return _height;
            Int32 width = Screen.PrimaryScreen.WorkingArea.Width - this.Style.PaddingLeft - this.Style.PaddingRight;
            Size newSize = XFGraphicExtensions.MeasureString(this.Style.TextFont, this.Text, new Rectangle(0, 0, width, 0));
            this._height = newSize.Height + this.Style.PaddingTop + this.Style.PaddingBottom * 2 + this.yesButton.GetHeight();
            return GetHeight();
        }

        /// <summary>
        /// Clears the cache so the next GetHeight remeasures, which is needed after Text, Style or
        /// the screen width change.
        /// </summary>
        public void ResetHeight()
        {
            this._height = 0;
        }

        public void ItemPaint(Graphics g, int x, int y)
        {
            Int32 width = Screen.PrimaryScreen.WorkingArea.Width;
            // Uses the cached _height, which stays 0 until GetHeight has run.
            XFControlUtils.DrawBorders(this.Style, g, x, y, width, this._height);
            // The text wraps at the width GetHeight measured it with.
            XFGraphicExtensions.DrawString(g, Text, new Rectangle(x + this.Style.PaddingLeft, y + this.Style.PaddingTop, width - this.Style.PaddingLeft - this.Style.PaddingRight, 0), this.Style);

            // The free width is split into three equal gaps: before yes, between the buttons and
            // after no. With a 240-pixel width and two 60-pixel buttons, distance is 40, so yes
            // spans 40 to 100 and no spans 140 to 200.
            int distance = (width - (yesButton.GetWidth() + noButton.GetWidth())) / 3;
            // The top of the button row sits one bottom padding plus one button height above the
            // total height; SendClick computes the same value so clicks line up with the drawn
            // buttons.
            Int32 baseHeight = this.GetHeight() - Style.PaddingBottom - yesButton.GetHeight();
            int currentXPos = distance;

            yesButton.ItemPaint(g, currentXPos, baseHeight);
            currentXPos = currentXPos + yesButton.GetWidth() + distance;            
            noButton.ItemPaint(g, currentXPos, baseHeight);
            currentXPos = currentXPos + noButton.GetWidth() + Style.PaddingLeft;
        }

        public XFModalClickResult GetClickResult()
        {
            // If neither button is selected, the result stays Cancel and no event fires.
            XFModalClickResult result = XFModalClickResult.Cancel;
            // No is checked first, so if both buttons are selected the no result wins and
            // OnSuccessAction is not raised.
            if (this.noButton.Selected)
                return this.noButton.GetClickResult();
            else if (this.yesButton.Selected)
            {
                result = this.yesButton.GetClickResult();
                if (this._onSuccessAction != null)
                {
                    this._onSuccessAction(this, new ModalEventArgs(result));
                }
            }
            return result;
        }

        public void SendClick(Int32 x, Int32 y)
        {
            // Repeats ItemPaint's layout, so any change to button placement there must be mirrored
            // here.
            int distance = (Screen.PrimaryScreen.WorkingArea.Width - (yesButton.GetWidth() + noButton.GetWidth())) / 3;
            Int32 baseHeight = this.GetHeight() - Style.PaddingBottom - yesButton.GetHeight();
            int currentXPos = distance;

            // Bounds are strict, so a point exactly on a button's edge selects nothing; a hit only
            // sets Selected and never clears the other button, which is left to ClearClick.
            if (y > baseHeight && y < baseHeight + noButton.GetHeight())
            {
                if (x > currentXPos && x < currentXPos + yesButton.GetWidth())
                    yesButton.Selected = true;

                currentXPos = currentXPos + yesButton.GetWidth() + distance;
                if (x > currentXPos && x < currentXPos + noButton.GetWidth())
                    noButton.Selected = true;
            }

        }

        public void ClearClick()
        {
            this.yesButton.Selected = false;
            this.noButton.Selected = false;
        }

        /// <summary>
        /// Frees the buffer under the same lock the event accessors take, then disposes the two
        /// buttons and the style this modal holds.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (this.Buffer != null)
                    this.Buffer.Dispose();
            }
            this.yesButton.Dispose();
            this.noButton.Dispose();
            this.Style.Dispose();
        }
    }
}
