/*
 * Hosts one main panel and a header docked above it in the parent form, and wraps the Windows CE
 * soft input panel. SetMainPanel swaps in a panel, disposing the old one unless it is still linked
 * or marked to be kept, and copies its width, name and background. The header setters forward to
 * the header and repaint it; they do nothing until SetHeader has run. Resizing keeps the widths in
 * step, and losing focus runs CleanUp along the main panel's left and right chains. ShowTextBox
 * and HideTextBox switch the input panel and a flag that its EnabledChanged handler reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Linq;
using XFControls.XFPanels.XFPanelItems;
using XFControls.Utils;
using XFControls.XFPanels;

namespace XFControls
{
    /// <summary>
    /// A panel container that holds mulitple panels.
    /// </summary>
    public class XFPanelContainer : UserControl
    {
        #region Members

        private InputPanel _inputPanel;
        private IContainer components = null;
        protected XFPanels.XFPanelHeader header;
        protected XFPanels.XFPanelBase mainPanel;
        private Button _cancel;
        private Button _submit;
        private TextBox _textInput;
        readonly List<XFPanels.XFPanelBase> _overlayPanels;

        /// <summary>
        /// Set by ShowTextBox and cleared by HideTextBox; while true, the EnabledChanged handler
        /// returns at once.
        /// </summary>
        bool _allowTextInput;
        int _sipHeight;

        #endregion 

        #region Constructor/Destructor

        /// <summary>
        /// InitializeComponent must run first because it creates _inputPanel, whose height is read
        /// next. The first main panel is a blank placeholder sized to the client width and is not
        /// added to Controls until SetMainPanel.
        /// </summary>
        public XFPanelContainer()
        {
            InitializeComponent();

            // Captured once at construction and not refreshed later.
            this.SIPHeight = _inputPanel.Bounds.Height;
            this.mainPanel = new XFControls.XFPanels.XFPanelBase() { Width = ClientSize.Width };

            _inputPanel.EnabledChanged += new EventHandler(InputPanelEnableChange);

            _overlayPanels = new List<XFPanels.XFPanelBase>();
        }

        private void InputPanelEnableChange(object sender, EventArgs args)
        {
            if (_allowTextInput)
                return;

            if (_textInput == null)
            {

            }
            else 
            {
                var width = Screen.PrimaryScreen.WorkingArea.Width;
                var eighth = width / 20;
                var eighthB = eighth + (eighth) / 2;
                var height = _inputPanel.VisibleDesktop.Height - (eighth * 2 + Header.Height + _submit.Height);

                _textInput.Height = height;
                _submit.Location = new Point(eighth, height + eighthB);
                _cancel.Location = new Point(width - (_cancel.Width + eighth), height + eighthB);
                _textInput.Invalidate();
            }
        }

        public int SIPHeight
        {
            get { return _sipHeight; }
            private set { _sipHeight = value; }
        }

        #endregion 

        #region Properties

        public XFPanels.XFPanelBase MainPanel
        {
            get { return mainPanel; }
        }

        public XFControls.XFPanels.XFPanelHeader Header
        {
            get { return header; }
        }

        public IUpdateable UpdateNotification { get; set; }

        #endregion

        #region Methods

        public void Reset()
        {
            mainPanel.BringToFront();
        }

        public void SetMainPanel(XFPanels.XFPanelBase panel)
        {
            // The old panel is disposed only when it differs from the new one, has no right
            // neighbour and is not marked SavePanelAfterSlide.
            if (mainPanel != panel && mainPanel.RightPanel == null && !mainPanel.SavePanelAfterSlide)
                mainPanel.Dispose();

            mainPanel = panel;
            mainPanel.Width = this.ClientSize.Width;

            // Checked first so that setting the same panel again does not add it twice.
            if (!Controls.Contains(panel))
                Controls.Add(panel);

            if (!string.IsNullOrEmpty(panel.PanelName))
                SetHeaderText(panel.PanelName);

            // The container takes the panel's background so areas the panel does not cover match
            // it.
            this.BackColor = (panel as Control).BackColor;

            this.Reset();
        }

        /// <summary>
        /// Only used for overlaying the entire panel container.
        /// </summary>
        /// <param name="panel"></param>
        public void AddOverlay(XFPanels.XFPanelBase panel)
        {
            _overlayPanels.Add(panel);
        }

        public void ShowScrollbar(bool show)
        {
            mainPanel.ShowScrollbar(show);
        }

        public void ShowAlphaBar(bool show)
        {
            mainPanel.ShowAlphaBar(show);
        }

        /// <summary>
        /// Needs a non-null Parent: the header is added to the parent as a sibling docked to the
        /// top, and only the first time.
        /// </summary>
        public void SetHeader(XFPanels.XFPanelHeader xfPanelHeader)
        {
            header = xfPanelHeader;
            xfPanelHeader.MainPanelContainer = this;

            if (Parent.Controls.Contains(xfPanelHeader))
                return;

            Parent.Controls.Add(xfPanelHeader);
            xfPanelHeader.Dock = DockStyle.Top;
        }

        public void SetHeaderText(string text)
        {
            if (header == null)
                return;

            header.CenterText = text;
            header.Invalidate();
        }

        public string GetHeaderText()
        {
            if (header != null)
                return header.CenterText;
            else
                return null;
        }

        public void SetHeaderRightButton(IXFButton button)
        {
            if (header != null)
            {
                // The button's Parent is set only when a header exists, so buttons given before
                // SetHeader are dropped; null clears the button.
                if (button != null)
                    button.Parent = header;
                header.RightButton = button;
                header.Invalidate();
            }
        }

        /// <summary>
        /// Handled the same way as the right button.
        /// </summary>
        public void SetHeaderLeftButton(IXFButton button)
        {
            if (header != null)
            {
                if (button != null)
                    button.Parent = header;

                header.LeftButton = button;
                header.Invalidate();
            }
        }

        /// <summary>
        /// The flag is set before enabling so the EnabledChanged handler returns early. The loop
        /// keeps enabling the panel, pumping messages and sleeping 100 ms between tries, and
        /// returns only once the panel reports enabled.
        /// </summary>
        public void ShowTextBox()
        {
            _allowTextInput = true;

            Application.DoEvents();
            while (!_inputPanel.Enabled)
            {
                _inputPanel.Enabled = true;
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The flag is cleared before the panel is disabled, so the EnabledChanged event raised
        /// here is not skipped by the handler.
        /// </summary>
        public void HideTextBox()
        {
            _allowTextInput = false;
            _inputPanel.Enabled = false;
        }

        #endregion

        #region Overloads

        /// <summary>
        /// Nothing is done until both a main panel and a parent exist. After the width changes, the
        /// scrollbar is reapplied in its current state, and the header is reset before the main
        /// panel.
        /// </summary>
        private void XFPanelContainerResize(object sender, EventArgs e)
        {
            if (MainPanel == null || Parent == null)
                return;

            MainPanel.Width = Width;
            MainPanel.ShowScrollbar(MainPanel.ScrollbarActive);

            if (Header != null)
            {
                Header.Reset();
                Header.Width = Width;
            }

            MainPanel.Reset();
        }

        /// <summary>
        /// Runs only when the object is finalized; Dispose(bool) does not touch UpdateNotification.
        /// </summary>
        ~XFPanelContainer()
        {
            if (UpdateNotification != null)
                UpdateNotification.Dispose();
        }

        /// <summary>
        /// Runs CleanUp on the main panel, then on each panel reached through LeftPanel links, then
        /// through RightPanel links. Each walk stops at the first null link.
        /// </summary>
        private void XFPanelContainer_LostFocus(object sender, EventArgs e)
        {
            if (mainPanel == null)
                return;

            mainPanel.CleanUp();
            var temp = mainPanel.LeftPanel;

            while (temp != null)
            {
                temp.CleanUp();
                temp = temp.LeftPanel;
            }

            temp = mainPanel.RightPanel;

            while (temp != null)
            {
                temp.CleanUp();
                temp = temp.RightPanel;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the InputPanel created in InitializeComponent, so
            // disposing it releases the input panel too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            _inputPanel = new InputPanel(components);
            this.SuspendLayout();
            // 
            // XFPanelContainer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(201, 220, 233);
            this.Name = "XFPanelContainer";
            this.Size = new System.Drawing.Size(480, 150);
            this.Resize += new System.EventHandler(this.XFPanelContainerResize);
            this.LostFocus += new System.EventHandler(this.XFPanelContainer_LostFocus);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
