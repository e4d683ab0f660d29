/*
 * A press-and-hold number counter. It is drawn as a left cap, a centre strip that widens with the
 * number of digits and a right cap, with the value on top. Pressing the upper half steps up and
 * the lower half steps down, every 200 ms, while OnMouseDown loops on the UI thread and pumps
 * messages. Moving the pointer can change direction mid-hold. Mouse up or blur ends the hold, and
 * OnChange, which also notifies Owner, fires only if the value differs from the one at press.
 * GetHeight measures the digit width as well, so it must run before painting.
 */
using System.Windows.Forms;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;
using System.Threading;


namespace XFSenseUI.XFItems.SenseControls
{
    public class SenseControlNumber : SenseControl
    {
        /// <summary>
        /// Cached height; -1, set by the constructor and by ResetHeight, forces GetHeight to
        /// measure again.
        /// </summary>
        int _height = 0;
        bool _down = false;
        bool _increase = false;
        int _oldValue = 0;
        /// <summary>
        /// Width of one "0" in the text font, set in GetHeight. Until then it is zero and the
        /// centre strip has no width.
        /// </summary>
        int _numbWidth = 0;
        public int MaxValue = int.MaxValue;
        public int MinValue = int.MinValue;

        public int Value { get; set; }

        public SenseControlNumber()
        {
            Style = new XFItemStyle() { TextFont = new Font(FontFamily.GenericSansSerif, 11), TextColor = Color.Black, Padding = 15, PaddingTop=18 };
            ItemRectangle = new Rectangle();
            _height = -1;
            ItemType = XFItemType.Fixed;
        }


        public override int GetHeight()
        {
            if (_height > -1) return _height;

            _numbWidth = Style.TextFont.MeasureString("0", new Rectangle(0, 0, 100, 0)).Width;

            ItemRectangle = XFGraphics.GetImageRec(this, "counter-two");
            _height = ItemRectangle.Height;
            return _height;
        }

        public override void ResetHeight()
        {
            _height = -1;
        }


        public override void ItemPaint(Graphics g, int x, int y)
        {
            
            // Counts digits past the first two: 50 gives 0, 150 gives 1, 1500 gives 2. Each
            // counted digit widens the centre by one _numbWidth.
            int val = 100;
            int num = 0;
            while (val < Value)
            {
                num++;
                val *= 10;
            }

            int cWidth = num * _numbWidth;
        
            // The counter grows to the left of x. With ItemRectangle width 60, _numbWidth 8 and
            // num 1, rec1 runs from x-8 to x+22, rec2 from x+22 to x+30, and rec3 from x+30 to
            // x+60.
            Rectangle rec1 = new Rectangle(x - cWidth, y, ItemRectangle.Width >> 1, ItemRectangle.Height),
                rec2 = new Rectangle(rec1.X + rec1.Width, y, cWidth, ItemRectangle.Height),
                rec3 = new Rectangle(rec2.X + cWidth, y, ItemRectangle.Width >> 1, ItemRectangle.Height);

            DrawUI("counter-left", g, rec1);
            DrawUI("counter-center", g, rec2, false);
            DrawUI("counter-right", g, rec3);

            using (SolidBrush brush = new SolidBrush(Style.TextColor))
            {
                // Text starts at rec1.X plus PaddingLeft. OnMouseDown adjusts that padding to the
                // value's magnitude.
                g.DrawString(Value.ToString(), Style.TextFont, brush, rec1.X + Style.PaddingLeft, y + Style.PaddingTop);
            }
        }

        public override XFItemClickResult GetClickResult()
        {
            
            // The click result is always Idle; value changes come from the mouse handlers.
            return XFItemClickResult.Idle;
        }

        public override void OnMouseDown(int x, int y)
        {
            base.OnMouseDown(x, y);
            // Saved so OnMouseUp can tell whether the hold changed anything.
            _oldValue = Value;
            _down = true;
            int height = GetHeight() / 2;
            // The upper half of the item height increases the value, the lower half decreases it.
            _increase = y < height;

            // The loop blocks here. DoEvents is the only way OnMouseMove, OnMouseUp or OnBlur get
            // to run and clear _down. Because && binds tighter than ||, the loop returns as soon
            // as the next step would leave MinValue..MaxValue.
            while (_down)
            {
                if (_increase && Value + 1 > MaxValue || !_increase && Value - 1 < MinValue)
                    return;

                Value += (_increase ? 1 : -1);
                // Shrinks the left padding as digits are added: 100 and above use 0, 10 to 99 use
                // 10, and anything lower, including negatives, uses 15.
                if (Value >= 100)
                    Style.PaddingLeft = 0;
                else if (Value >= 10)
                    Style.PaddingLeft = 10;
                else Style.PaddingLeft = 15;

                Invalidate();
                if (Owner != null)
                {
                    // When Owner is set, its Parent is used without a check, so it must also be
                    // set.
                    Owner.Invalidate();
                    Owner.Parent.Invalidate();
                }
                System.Threading.Thread.Sleep(200);
                Application.DoEvents();

             
            }
        }

        public override void OnChange()
        {
            // Raises the base change and then forwards it to Owner, if there is one.
            base.OnChange();

            if(Owner!= null)
                Owner.OnChange();
        }

        public override void OnBlur()
        {
            base.OnBlur();
            // Clearing _down ends the hold loop when focus leaves the item.
            _down = false;
        }

        public override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);

            int height = GetHeight() / 2;
            _increase = y < height;
        }

        public override void OnMouseUp()
        {
            base.OnMouseUp();
            _down = false;

            // Only a net change fires OnChange: stepping up and back down to the start value stays
            // silent.
            if (_oldValue != Value)
                OnChange();
        }

    }
}
