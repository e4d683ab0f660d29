/*
 * A row that starts a file pick. Clicking it opens browser pages at a remembered folder, swaps the
 * host form's menu for a single Close item and sets the header back button. After a pick, the row
 * shows the file path as its secondary text and remembers the file's folder. Both a pick and Close
 * restore the saved menu. The menu swap needs the parent list's control to sit directly on a Form.
 */
using System;
using System.Collections.Generic;
using XFControls.XFPanels.XFPanelItems;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using XFControls;
using XFControls.XFPanels;
using XFControls.Utils;
using System.Windows.Forms;

namespace XFSenseUI.XFItems
{
    public class SenseItemFileBrowser : SenseItemBase
    {
        #region Private members
        /// <summary>
        /// Folder the browser opens at; after a pick it becomes the folder of the chosen file.
        /// </summary>
        private string _path;
        #endregion

        #region Properties
        public string Filter { get; set; }
        #endregion

        #region Constructors
        public SenseItemFileBrowser()
        {
            SetupStyle();
            _path = "\\";
        }

        public SenseItemFileBrowser(string directory)
        {
            SetupStyle();
            _path = directory;
        }

        public SenseItemFileBrowser(DirectoryInfo info)
        {
            SetupStyle();
            _path = info.FullName;
        }
        #endregion

        #region Setup
        /// <summary>
        /// Also creates the menu store used by ReplaceMenuItems and RestoreMenuItems, so every
        /// constructor calls this first.
        /// </summary>
        private void SetupStyle()
        {
            _contextMenu = new List<MenuItem>();

            ItemType = XFItemType.Control;

            Style = new XFItemStyle()
            {
                BorderBottomColor = Color.FromArgb(189, 182, 189),
                DashStyleBottom = DashStyle.Dash,
                TextColor = Color.Black,
                TextFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular),
                SelectedTextFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular),
                SecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular),
                SelectedSecondaryTextFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular),
                SelectedBackgroundImageString = "item-select-background",
                SecondaryTextColor = Color.FromArgb(57, 52, 57),
                SelectedTextColor = Color.White,
                SelectedBackgroundColor = Color.FromArgb(43, 36, 43),
                SelectedSecondaryTextColor = Color.FromArgb(182, 178, 182),
                Padding = 11,
                PaddingBottom = 12,
                PaddingLeft = 10,
                PaddingRight = 16
            };
        } 
        #endregion

        #region File Browser caller Logic
        /// <summary>
        /// Form menu items saved while the browser is shown, and put back by RestoreMenuItems.
        /// </summary>
        List<MenuItem> _contextMenu;

        /// <summary>
        /// Shows a back button only when the parent list HasBack; does nothing unless the list's
        /// parent is an XFPanelContainer.
        /// </summary>
        private void ScreenReturn()
        {
            if (Parent.Parent == null || !(Parent.Parent is XFPanelContainer))
                return;

            XFPanelContainer panel = Parent.Parent as XFPanelContainer;

            panel.SetHeaderLeftButton(Parent.HasBack ? new XFButtonBack() : null);
        }

        private void RestoreMenuItems()
        {
            XFPanelList panel = Parent as XFPanelList;
            if (panel == null || panel.Parent == null)
                return;

            Control uc = panel.Parent;

            if (uc.Parent == null || !(uc.Parent is Form))
                return;

            Form form = uc.Parent as Form;

            form.Menu.MenuItems.Clear();
            foreach (MenuItem item in _contextMenu)
                form.Menu.MenuItems.Add(item);

            ScreenReturn();
        }

        private void ReplaceMenuItems(SenseFileBrowserPanel panel)
        {
            XFPanelList list = Parent as XFPanelList;
            if (list == null || list.Parent == null)
                return;

            Control uc = list.Parent;

            if (uc.Parent == null || !(uc.Parent is Form))
                return;

            Form form = uc.Parent as Form;

            // Cleared first so an earlier saved set is not kept; the items are copied before the
            // menu is cleared.
            _contextMenu.Clear();
            foreach (MenuItem item in form.Menu.MenuItems)
                _contextMenu.Add(item);

            form.Menu.MenuItems.Clear();
            MenuItem mi = new MenuItem() { Text = "Close" };
            // panel is the deepest page; its Close disposes every browser page to its left.
            mi.Click+=(o,e)=>
                {
                    panel.Close();
                    RestoreMenuItems();
                };

            form.Menu.MenuItems.Add(mi);
        }
        #endregion

        #region Actions
        public override XFItemClickResult GetClickResult()
        {
            OnClick();
            // This page is the root of the chain and the only one given the Selected handler.
            // Selected is raised on the picked page and every browser page to its left, so the
            // handler runs once per pick.
            SenseFileBrowserPanel panel = new SenseFileBrowserPanel();

            panel.Attributes = Parent.Attributes;
            panel.ShowScrollbar(true);
            panel.ScrollbarColor = Parent.ScrollbarColor;

            panel.Filter = Filter;
            panel.Selected += (o, e) =>
                {
                    SecondaryText = e.Text;
                    // The row is measured and painted again with the chosen path.
                    _height = 0;
                    Invalidate();
                    // Keeps the text before the last slash of either kind: "\a\b.txt" becomes
                    // "\a".
                    _path = e.Text.Substring(0, e.Text.LastIndexOfAny(new[] { '\\', '/' }));
                    RestoreMenuItems();
                    ScreenReturn();
                    OnClick();
                };

            // From here panel is the deepest page; the root that holds the handler sits at the
            // left end of its chain.
            panel = panel.SetStartPath(_path);

            Parent.SavePanelAfterSlide = true;

            Parent.SetRightPanel(panel);

            if (Parent.Parent != null && Parent.Parent is XFPanelContainer)
            {
                XFPanelContainer container = Parent.Parent as XFPanelContainer;

                // Adding Back button
                if(System.IO.Directory.Exists(_path)&& _path != "\\")
                    container.SetHeaderLeftButton(new XFButtonBack());
                else
                    container.SetHeaderLeftButton(null);
            }

            // The deepest page is passed, so the menu's Close starts from there.
            ReplaceMenuItems(panel);

            return XFItemClickResult.NewPanel;
        }
        #endregion

        #region Overrides
        private int _height;
        /// <summary>
        /// Hidden rows take no height. The height comes from CalcRecs once and is cached until it
        /// is set to 0. The paint buffer is made only once, at the first computed height.
        /// </summary>
        public override int GetHeight()
        {
            if (!base.Visible)
                return 0;

            if (_height > 0)
                return _height;

            _height = CalcRecs(0);

            if (Buffer == null)
                Buffer = XFBitmapFactory.GetBitmap(GetWidth(false), this._height);

            return _height;
        }

        /// <summary>
        /// Draws into the rectangles CalcRecs set, so GetHeight must have run first; the fonts and
        /// colours fetched with true are used for the secondary text.
        /// </summary>
        public override void ItemPaint(Graphics g, int x, int y)
        {
            base.ItemPaint(g, x, y);

            Font font = getCurrentFont(false);
            Font sfont = getCurrentFont(true);

            Color color = getCurrentFontColor(false);
            Color scolor = getCurrentFontColor(true);


            if (!string.IsNullOrEmpty(MainText))
                g.DrawString(MainText, _mRec, Style, font, color);
            if (!string.IsNullOrEmpty(SecondaryText))
                g.DrawString(SecondaryText, _sRec, Style, sfont, scolor);
            if (!string.IsNullOrEmpty(Icon))
                DrawUI(Icon, g, new Rectangle(Style.PaddingLeft, Style.PaddingTop, _iconSize, _iconSize));
        }
        #endregion
    }
}
