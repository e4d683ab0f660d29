/*
 * A large modal counter centred over the grandparent panel. It works like the small counter but
 * draws with the "counter-modal" images. Its height is the whole grandparent height, so every
 * press on the overlay reaches it. A press inside the counter image starts the 200 ms hold-to-step
 * loop; a press outside sets _close, and the next GetClickResult or mouse release clears the
 * effect from Parent. It raises no change notification. OnAdd places the counter and measures the
 * digit width, so it must run before painting.
 */
using System;
using System.Linq;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;
using System.Windows.Forms;
using System.Threading;
using XFControls.XFPanels;

namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlNumberBig : SenseItemBase
    {
        int _height = 0;
        bool _down = false;
        bool _increase = false;
        /// <summary>
        /// Set when a press lands outside ItemRectangle; GetClickResult and OnMouseUp read it to
        /// remove the effect.
        /// </summary>
        bool _close = false;
        int _numbWidth = 0;
        public int MaxValue = int.MaxValue;
        public int MinValue = int.MinValue;

        public int Value { get; set; }

        public SenseControlNumberBig()
        {
            Style = new XFItemStyle() { TextFont = new Font(FontFamily.GenericSansSerif, 22), TextColor = Color.Black, Padding = 15, PaddingTop=18 };
            ItemRectangle = new Rectangle();
            _height = -1;
            ItemType = XFItemType.Fixed;
        }

        public override void OnAdd()
        {
            base.OnAdd();
            // Centres the counter image horizontally within the item width and vertically within
            // the grandparent height: a width of 480 and an image 200 wide give X = 140. Needs
            // Parent and Parent.Parent to be set at add time.
            Rectangle rec = XFGraphics.GetImageRec(this, "counter-two-modal");
            rec.X = (GetWidth() >> 1) - (rec.Width >> 1);
            rec.Y = (Parent.Parent.Height >> 1) - (rec.Height >> 1);
            ItemRectangle = rec;

            _numbWidth = Style.TextFont.MeasureString("0", new Rectangle(0, 0, 100, 0)).Width;

        }

        public override int GetHeight()
        {
            // Fills the grandparent height so that taps outside the counter still arrive here and
            // can close it.
            return Parent.Parent.Height;
        }

        /// <summary>
        /// Nothing is cached, so there is nothing to reset.
        /// </summary>
        public override void ResetHeight() { }
         


        public override void ItemPaint(Graphics g, int x, int y)
        {
            int val = 100;
            int num = 0;
            while (val < Value)
            {
                num++;
                val *= 10;
            }

            int cWidth = num * _numbWidth;
        
            // Position comes from ItemRectangle set in OnAdd; the x and y arguments are not used.
            Rectangle rec1 = new Rectangle(ItemRectangle.X - cWidth, ItemRectangle.Y, ItemRectangle.Width >> 1, ItemRectangle.Height),
                rec2 = new Rectangle(rec1.X + rec1.Width, ItemRectangle.Y, cWidth, ItemRectangle.Height),
                rec3 = new Rectangle(rec2.X + cWidth, ItemRectangle.Y, ItemRectangle.Width >> 1, ItemRectangle.Height);

            DrawUI("counter-modal-left", g, rec1);
            DrawUI("counter-modal-center", g, rec2, false);
            DrawUI("counter-modal-right", g, rec3);

            using (SolidBrush brush = new SolidBrush(Style.TextColor))
            {
                g.DrawString(Value.ToString(), Style.TextFont, brush, ItemRectangle.X + Style.PaddingLeft, ItemRectangle.Y + Style.PaddingTop);
            }
        }

        public override XFItemClickResult GetClickResult()
        {
            if (_close)
                Parent.ClearEffect(this);

            return XFItemClickResult.Idle;
        }

        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);

            // The press point is compared directly with ItemRectangle, in the same coordinates
            // that OnAdd used to place it.
            if (!ItemRectangle.Contains(new Point(x, y)))
            {
                _close = true;
                return;

            }

            _close = false;
            _down = true;
            // Direction is split at half the whole overlay height, not at the middle of the
            // counter image.
            int height = GetHeight() >> 1;
            _increase = y < height;

            // Steps once every 200 ms while held. DoEvents lets mouse moves during the wait change
            // direction, and a release (OnMouseUp or OnBlur clears _down) ends the hold. The loop
            // also ends at a bound or when Parent is null or destroyed.
            while (_down && Parent!= null && Parent.State != States.Destroy)
            {
                // Stops before the next step would pass MaxValue or MinValue.
                if (_increase && Value + 1 > MaxValue || !_increase && Value - 1 < MinValue)
                    return;

                Value += (_increase ? 1 : -1);
                // Same padding scale as the small counter: 0 for 100 and above, 10 for 10 to 99,
                // otherwise 15.
                if (Value >= 100)
                    Style.PaddingLeft = 0;
                else if (Value >= 10)
                    Style.PaddingLeft = 10;
                else Style.PaddingLeft = 15;

                Invalidate();
                Parent.Invalidate();
                System.Threading.Thread.Sleep(200);
                Application.DoEvents();

             
            }
        }

        public override void OnBlur()
        {
            base.OnBlur();
            _down = false;
        }

        public override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);

            int height = GetHeight() >> 1;
            // Updates the direction during a hold, using the same half-height split as
            // OnMouseDown.
            _increase = y < height;
        }

        public override void OnMouseUp()
        {
            base.OnMouseUp();
            _down = false;

            // A press that began outside the counter dismisses the modal on release;
            // GetClickResult does the same while _close is set.
            if (_close)
                Parent.ClearEffect(this);
        }

    }
}
