/*
 * Lists one folder level per page: each page shows a folder's subfolders and files in a list that
 * slides in from the right. SetStartPath builds a chain of pages down to a start folder and
 * returns the deepest one. Each page fills its rows on first paint, and keeps only the files whose
 * extension is in the comma-separated Filter. Picking a file raises Selected on the pages and
 * disposes the browser pages to the left. Close disposes those pages without raising Selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XFControls;
using XFControls.XFPanels;
using XFControls.XFPanels.XFPanelItems;
using XFSenseUI.XFItems;
using System.Drawing;
using System.IO;
using XFControls.Utils;
using System.Windows.Forms;

namespace XFSenseUI
{
    public class SenseFileBrowserPanel : XFPanelList
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #region Designer Variables
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Fields
        /// <summary>
        /// Folder this page lists; fillPanel replaces it with the root "\" when it does not exist.
        /// </summary>
        private string _curDirectory;
        /// <summary>
        /// True for the first page of a chain. Pages linked to the right through SetRightPanel get
        /// false, and fillPanel then starts them with an up-one-level row.
        /// </summary>
        bool isTop;
        /// <summary>
        /// Set once fillPanel has run, so later paints keep the rows already added.
        /// </summary>
        bool _filled;

        #region Events
        public delegate void FileBrowserEventHandler(object sender, TextEventArgs args);
        #endregion

        #region Selected
        public event FileBrowserEventHandler Selected;
        #endregion
        #endregion

        #region Constructor
        public SenseFileBrowserPanel()
        {
            _curDirectory = "\\";
            Color c = Color.FromArgb(239, 235, 239);


            if (Parent != null)
                Parent.BackColor = c;

            BackColor = c;

            InitializeComponent();

            isTop = true;
        }

        public SenseFileBrowserPanel(string startFolder)
            : this() 
        {
            _curDirectory = startFolder;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds one page for each non-empty segment of the path, splitting on either slash. Each
        /// page gets the accumulated folder, Filter and Attributes, and is linked to the right of
        /// the page before it. Example: "\a\b" gives pages for "\a\" and "\a\b\" and returns the
        /// second; this page stays at the left end. An empty path, or "\", returns this page
        /// itself.
        /// </summary>
        public SenseFileBrowserPanel SetStartPath(string path)
        {
            SenseFileBrowserPanel current = this;
            string currentPath = "\\";

            string[] dirs = path.Split('\\', '/');
            foreach (string dir in dirs)
            {
                if (!string.IsNullOrEmpty(dir))
                {
                    currentPath += dir + "\\";
                    SenseFileBrowserPanel next = new SenseFileBrowserPanel(currentPath) { Filter = Filter, Attributes = Attributes };
                    XFItemBackHeader header = new XFItemBackHeader();

                    next.AddHeaderItem(header);
                    current.SetRightPanel(next);
                    current = next;
                }
            }

            return current;
        }

        /// <summary>
        /// Comma-separated extensions, with or without a dot; null or empty lists every file.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// clearPanels runs first, so when the slide starts this page's left neighbour is the panel
        /// that opened the browser.
        /// </summary>
        public void Close()
        {
            clearPanels();

            _curState = States.Active;

            _state = States.SlideRight;
            prepSlideRight();
        }

        #region Overrides
        public override void PanelPaint(Graphics g)
        {
            // A page is filled once, on its first paint.
            if (!_filled)
            {
                fillPanel();
            }

            base.PanelPaint(g);
        }

        /// <summary>
        /// This does not override the base method: isTop is cleared only when the call goes through
        /// a SenseFileBrowserPanel reference, as in SetStartPath.
        /// </summary>
        public void SetRightPanel(XFPanelBase panel)
        {
            if (panel is SenseFileBrowserPanel)
                ((SenseFileBrowserPanel)panel).isTop = false;

            base.SetRightPanel(panel);
        }
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // A pick is handled only when a row is selected and the list state is Dragging at
            // release.
            IXFItem item = _selected;
            if (item != null && _curState == States.Dragging)
            {
                XFItemClickResult res = GetClickResult(item);

                // Iconic means a file was picked. Selected is raised here and on each browser page
                // to the left, and each of those pages is disposed as the walk moves left; then, as
                // in Close, this page slides back to the panel that opened the browser.
                if (res == XFItemClickResult.Iconic)
                {
                    if (Selected != null)
                        Selected(this, new TextEventArgs(((SenseItemFileBrowserItem)item).GetPath()));

                    while (LeftPanel is SenseFileBrowserPanel)
                    {
                        XFPanelBase panel = LeftPanel;

                        if (((SenseFileBrowserPanel)panel).Selected != null)
                            ((SenseFileBrowserPanel)panel).Selected(this, new TextEventArgs(((SenseItemFileBrowserItem)item).GetPath()));

                        // Unlinks the left page: this page's new left neighbour is the one beyond
                        // it, and that one is pointed back here before the removed page is
                        // disposed.
                        this.LeftPanel = LeftPanel.LeftPanel;
                        LeftPanel.SetRightPanel(this, true);
                        panel.Dispose();
                        Application.DoEvents();
                    }

                    _curState = States.Active;
                    _state = States.SlideRight;
                }
            }
            base.OnMouseUp(e);
        }

        #endregion
        #endregion

        #region Private members
        /// <summary>
        /// Same walk as a pick in OnMouseUp but raises no Selected; it stops at the first left
        /// neighbour that is not a browser page.
        /// </summary>
        private void clearPanels()
        {
            while (LeftPanel is SenseFileBrowserPanel)
            {
                XFPanelBase panel = LeftPanel;
                LeftPanel = LeftPanel.LeftPanel;
                LeftPanel.SetRightPanel(this, true);

                panel.Dispose();

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Directories come first and are never filtered; files follow and are filtered by
        /// extension.
        /// </summary>
        private void fillPanel()
        {
            if (!Directory.Exists(_curDirectory))
                _curDirectory = "\\";

            // The full form of the root "\" is "/" on the desktop, where "\" alone reads as a
            // network path.
            string fullPath = Path.GetFullPath(_curDirectory);
            string[] dirs = Directory.GetDirectories(fullPath);
            string[] files = Directory.GetFiles(fullPath);

            List<string> filter = new List<string>();

            if (!string.IsNullOrEmpty(Filter))
                filter.AddRange(Filter.Split(','));

            _filled = true;
            // rows is counted after the up-one-level row, so that row does not count as folder
            // content.
            if (!isTop)
                this.Add(SenseItemFileBrowserItem.CreateUpOneLevel());
            int rows = _items.Count;

            foreach (string d in dirs)
            {
                this.Add(new SenseItemFileBrowserItem(new DirectoryInfo(d)));
            }

            foreach (string f in files)
            {
                // The extension is the text after the last dot, in lower case. An entry matches
                // when it is that extension, with or without its dot, so "txt" and ".txt" both
                // match "a.TXT".
                string ext = f.Split('.').Last().ToLower();
                if (filter.Count == 0 || filter.Any(x => x.TrimStart('.') == ext))
                    this.Add(new SenseItemFileBrowserItem(new FileInfo(f)));
            }

            // Placeholder row when the folder gave no rows.
            if (_items.Count == rows)
                this.Add("Folder is Empty");
        }
        #endregion

        #region Cleanup
        protected override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
