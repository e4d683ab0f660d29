/*
 * Contract for a numbered, selectable icon inside an icon panel that paints itself at a point, can
 * copy itself and handles clicks.
 */
using System.Drawing;

namespace XFControls.XFPanels.XFPanelItems
{
    public interface IXFIcon
    {
        int Number { get; set; }
        XFPanelIcon Parent { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        bool Selected { get; set; }
        Rectangle ImageRectange { get; set; }
        bool IsEmpty { get; set; }
        string Icon { get; }
        void PaintIcon(Graphics g, int x, int y);
        IXFIcon GetCopy();
        void OnClick();
    }
}
