namespace SyveNix
{
    partial class photoUploader
    {
        private System.ComponentModel.IContainer components = null;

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
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.xfPanelContainer = new XFControls.XFPanelContainer();
            this.senseHeader = new XFSenseUI.XFItems.SenseHeader();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItem1);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Back";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // xfPanelContainer
            // 
            this.xfPanelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xfPanelContainer.Location = new System.Drawing.Point(0, 25);
            this.xfPanelContainer.Name = "xfPanelContainer";
            this.xfPanelContainer.Size = new System.Drawing.Size(240, 243);
            this.xfPanelContainer.TabIndex = 0;
            // 
            // senseHeader
            // 
            this.senseHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.senseHeader.Location = new System.Drawing.Point(0, 0);
            this.senseHeader.Name = "senseHeader";
            this.senseHeader.Size = new System.Drawing.Size(240, 25);
            // 
            // photoUploader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.xfPanelContainer);
            this.Controls.Add(this.senseHeader);
            this.Menu = this.mainMenu;
            this.Name = "photoUploader";
            this.Text = "photoUploader";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu;
        private XFControls.XFPanelContainer xfPanelContainer;
        private XFSenseUI.XFItems.SenseHeader senseHeader;
        private System.Windows.Forms.MenuItem menuItem1;
    }
}
