/*
 * A modal pop-up menu. It draws a "menu" image centred on screen, then paints an inner
 * SenseListPanel through an off-screen bitmap at the padding offset. Mouse down, move and up
 * events first drop the cached Buffer, then go unchanged to MainPanel, and then Parent is
 * invalidated so the modal repaints. Height comes from the menu image and stays cached after the
 * first positive measure, because ResetHeight does nothing.
 */
using System;
using XFControls.XFPanels.XFPanelModals;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using XFControls.Utils;


namespace XFSenseUI.XFItems
{
    public class SenseMenu : IXFModalReceiveMouse
    {
        public event ModalEventHandler OnSuccessAction;


        int _height;
        public XFPanelBase Parent { get; set; }
        public XFModalState State { get; set; }
        public Bitmap Buffer { get; set; }
        public XFItemStyle Style { get; set; }
        public int CurHeight { get; set; }
        public string Text { get; set; }
        public XFPanelList MainPanel { get; set; }

        public SenseMenu()
        {
            Style = new XFItemStyle() { PaddingLeft = 25, PaddingRight = 25, PaddingTop = 10, BackgroundColor = Color.White };
            // Parent has not been assigned yet inside the constructor, so the primary screen width
            // is always used here. A 480-wide screen gives a 430-wide panel.
            int w = Parent == null ? System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width : Parent.Width;

            MainPanel = new SenseListPanel();
            MainPanel.Width = w - (Style.PaddingLeft + Style.PaddingRight);
        }


        public int GetHeight()
        {
            // Cached once it is positive; ResetHeight leaves it untouched.
            if (_height > 0) return _height;

            Rectangle rec = XFGraphics.GetImageRec(this, "menu");
            _height = rec.Height;
            return _height;
        }

        public void ResetHeight()
        {
        }


        public void ItemPaint(Graphics g, int x, int y)
        {
            Rectangle rec = XFGraphics.GetImageRec(this, "menu");
            int w = Parent == null ? System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width : Parent.Width;

            // Centres the menu image: width 480 and an image 400 wide give imageX 40.
            int imageX = (w / 2) - (rec.Width / 2);

            XFGraphics.DrawUIAlphaChannel(this, "menu", g, new Rectangle(imageX, y, rec.Width, rec.Height));

            // The list is painted into a white off-screen bitmap sized by MainPanel.Width and
            // _height, then copied at the padding offset from the given position.
            using (var bm = XFBitmapFactory.GetBitmap(MainPanel.Width, _height))
            {
                using (Graphics glocal = Graphics.FromImage(bm))
                {
                    glocal.Clear(Color.White);

                    MainPanel.PanelPaint(glocal);
                }

                g.DrawImage(bm, x + Style.PaddingLeft, y + Style.PaddingTop);
            }
        }

        public void SendClick(int x, int y)
        {
            // Buffer is released and set to null under lock(this), the same lock Dispose takes.
            disposeBuffer();

            // Coordinates reach MainPanel without translation, and Parent must be set before any
            // mouse event.
            MainPanel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Down);
            Parent.Invalidate();
        }

        void disposeBuffer()
        {
            lock (this)
            {
                if (Buffer != null)
                    Buffer.Dispose();

                Buffer = null;
            }
        }

        public void ClearClick()
        {
        }

        public XFModalClickResult GetClickResult()
        {

            // Every click reports Alert.
            return XFModalClickResult.Alert;
        }

        public void Dispose()
        {
             // Disposes Buffer, Style and MainPanel, each only if it is non-null.
             lock (this)
             {
                 if (Buffer != null)
                     Buffer.Dispose();
             }

             if (Style != null)
                 Style.Dispose();

             if (MainPanel != null)
                 MainPanel.Dispose();

        }


        public void SendMouseMove(int x, int y)
        {
            disposeBuffer();
            MainPanel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Move);
            Parent.Invalidate();
        }

        public void SendMouseUp(int x, int y)
        {
            disposeBuffer();
            MainPanel.ReceiveMouse(new Point(x, y), XFPanelMouseEvents.Up);
            Parent.Invalidate();
        }
    }
}
