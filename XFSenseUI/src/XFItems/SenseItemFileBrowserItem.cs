/*
 * A row in a file browser panel that stands for a file, a directory or the ".." entry that goes up
 * one level. Each constructor applies the shared style and records the full path and the shown
 * name; the up-one-level entry is made only through CreateUpOneLevel. When clicked, a file or ".."
 * returns a result for the panel to handle. A directory instead builds a new SenseFileBrowserPanel
 * for its path, copies the parent's filter, attributes and scrollbar colour into it, and attaches
 * it as the right panel with a back header. Height is measured once and cached, and painting adds
 * a file icon at the padded top-left.
 */
namespace XFSenseUI.XFItems
{
    using System;
    using System.Drawing;
    using System.IO;
    using XFControls.Utils;
    using XFControls.XFPanels.XFPanelItems;

    public class SenseItemFileBrowserItem : SenseItemBase
    {
        /// <summary>
        /// Chooses which branch GetClickResult takes.
        /// </summary>
        protected FileBrowserItemType Type;
        private string _path;
        /// <summary>
        /// Zero until first measured; GetHeight keeps only a positive value as the cached height.
        /// </summary>
        private int _height;

        public static SenseItemFileBrowserItem CreateUpOneLevel()
        {
            // Type is set by the initializer after the private constructor runs, because that
            // constructor leaves it unset.
            return new SenseItemFileBrowserItem("..")
            {
                Type = FileBrowserItemType.UpOneLevel
            };
        }
	
        private SenseItemFileBrowserItem(string path)
	    {
            SetupStyle();
            // The shown text is fixed to ".." whatever path is passed.
            MainText = "..";
            _path = path;
        }
        /// <summary>
        /// A DirectoryInfo argument binds to the more specific constructor below. This one
        /// therefore receives files, or a directory passed in as a plain FileSystemInfo.
        /// </summary>
        public SenseItemFileBrowserItem(FileSystemInfo info)
        {
            SetupStyle();
            Type = FileBrowserItemType.File;
            _path = info.FullName;
            MainText = info.Name;
        }
        public SenseItemFileBrowserItem(DirectoryInfo info)
        {
            SetupStyle();
            Type = FileBrowserItemType.Directory;
            _path = info.FullName;
            MainText = info.Name;
        }

        private void SetupStyle()
        {
            ItemType = XFItemType.List;
            Style = new XFItemStyle()
            {
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                DashStyleBottom = System.Drawing.Drawing2D.DashStyle.Dash,
                TextColor = Color.Black,
                TextFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular),
                SelectedTextFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular),
                SecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular),
                SelectedSecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular),
                SelectedBackgroundImageString = "item-select-background",
                SecondaryTextColor = Color.FromArgb(57, 52, 57),
                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(43, 36, 43),
                SelectedSecondaryTextColor = Color.FromArgb(182, 178, 182),
                Padding = (11),
                PaddingBottom = (12),
                PaddingLeft = 10,
                PaddingRight = 16,
            };
        }

        public string GetPath()
        {
            return _path;
        }
        /// <summary>
        /// A file returns Iconic, the pick that the browser panel handles; up-one-level slides back
        /// to the folder on the left; a directory opens a subfolder panel on the right.
        /// </summary>
        public override XFItemClickResult GetClickResult()
        {
            // OnClick runs for every kind of entry before the result is chosen.
            OnClick();
            if (Type == FileBrowserItemType.File)
                return XFItemClickResult.Iconic;

            if (Type == FileBrowserItemType.UpOneLevel)
                return XFItemClickResult.SlideRight;
            
            
            // Only directories reach this point. Parent must be a SenseFileBrowserPanel: for any
            // other parent, the as-cast on the next line gives null and reading Filter throws
            // NullReferenceException.
            var panel = new SenseFileBrowserPanel(_path);
            panel.Filter = (Parent as SenseFileBrowserPanel).Filter;
            panel.Attributes = Parent.Attributes;
            panel.ShowScrollbar(true);
            panel.ScrollbarColor = Parent.ScrollbarColor;

            (Parent as SenseFileBrowserPanel).SetRightPanel(panel);

            var item = new XFItemBackHeader();
            panel.AddHeaderItem(item);

            // The back button is set only when the parent panel sits directly inside an
            // XFPanelContainer.
            if (Parent.Parent != null && Parent.Parent is XFControls.XFPanelContainer)
            {
                var container = Parent.Parent as XFControls.XFPanelContainer;
                container.SetHeaderLeftButton(new XFButtonBack());

            }
            return XFItemClickResult.NewPanel;
        }

        public override int GetHeight()
        {
            if (!Visible) return 0;
            if (_height > 0)
                return _height;

            // The text rectangles are offset by left padding, icon and left padding again, which
            // leaves room for the icon. With PaddingLeft 10 and an icon size of 32, the text
            // starts at 52.
            _height = CalcRecs(Style.PaddingLeft + _iconSize + Style.PaddingLeft);

            // The bitmap buffer is created only when none exists yet, sized to the full width and
            // this height.
            if (Buffer == null)
                Buffer = XFBitmapFactory.GetBitmap(GetWidth(false), _height);

            return _height;
        }

        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);

            Font mainFont = getCurrentFont(false);
            Font secondaryFont = getCurrentFont(true);
            Color mainTextColor = getCurrentFontColor(false);
            Color secondaryTextColor = getCurrentFontColor(true);

            if (!String.IsNullOrEmpty(MainText))
                g.DrawString(MainText, _mRec, Style, mainFont, mainTextColor);

            if (!String.IsNullOrEmpty(SecondaryText))
                g.DrawString(SecondaryText, _sRec, Style, secondaryFont, secondaryTextColor);

            // The icon rectangle uses padding only and does not add x or y.
            g.DrawFileIcon(_path, new Rectangle(Style.PaddingLeft, Style.PaddingTop, _iconSize, _iconSize));

        }


    }
}
