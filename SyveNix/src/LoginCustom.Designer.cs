namespace SyveNix
{
    partial class LoginCustom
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
            this.components = new System.ComponentModel.Container();
            this.ipKeyboard = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.pbMainBackground = new System.Windows.Forms.PictureBox();
            this.miExit = new System.Windows.Forms.MenuItem();
            this.miAbout = new System.Windows.Forms.MenuItem();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.listPanel = new XFSenseUI.SenseListPanel();
            this.xfCheckBox = new XFItemControls.XFCheckBox();
            this.xfLoginButton = new XFItemControls.XFLoginButton();
            this.SuspendLayout();
            // 
            // tbUserName
            // 
            this.tbUserName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbUserName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.tbUserName.Location = new System.Drawing.Point(74, 98);
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.Size = new System.Drawing.Size(149, 26);
            this.tbUserName.TabIndex = 16;
            this.tbUserName.GotFocus += new System.EventHandler(this.tbUserName_GotFocus);
            // 
            // tbPassword
            // 
            this.tbPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbPassword.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.tbPassword.Location = new System.Drawing.Point(74, 128);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(149, 26);
            this.tbPassword.TabIndex = 17;
            this.tbPassword.GotFocus += new System.EventHandler(this.tbPassword_GotFocus);
            // 
            // pbMainBackground
            // 
            this.pbMainBackground.Location = new System.Drawing.Point(0, 0);
            this.pbMainBackground.Name = "pbMainBackground";
            this.pbMainBackground.Size = new System.Drawing.Size(240, 200);
            this.pbMainBackground.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // miExit
            // 
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // miAbout
            // 
            this.miAbout.Text = "About";
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miExit);
            this.mainMenu1.MenuItems.Add(this.miAbout);
            // 
            // listPanel
            // 
            this.listPanel.BackColor = System.Drawing.Color.FromArgb(59, 89, 150);
            this.listPanel.Location = new System.Drawing.Point(126, 201);
            this.listPanel.Name = "listPanel";
            this.listPanel.Size = new System.Drawing.Size(97, 66);
            // 
            // xfCheckBox
            // 
            this.xfCheckBox.Location = new System.Drawing.Point(25, 172);
            this.xfCheckBox.Name = "xfCheckBox";
            this.xfCheckBox.Size = new System.Drawing.Size(16, 16);
            this.xfCheckBox.TabIndex = 25;
            // 
            // xfLoginButton
            // 
            this.xfLoginButton.BackColor = System.Drawing.Color.FromArgb(59, 89, 150);
            this.xfLoginButton.Location = new System.Drawing.Point(126, 160);
            this.xfLoginButton.Name = "xfLoginButton";
            this.xfLoginButton.Size = new System.Drawing.Size(97, 35);
            this.xfLoginButton.TabIndex = 21;
            this.xfLoginButton.Click += new System.EventHandler(this.btLogin_Click);
            // 
            // LoginCustom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(59, 89, 150);
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.listPanel);
            this.Controls.Add(this.xfCheckBox);
            this.Controls.Add(this.xfLoginButton);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbUserName);
            this.Controls.Add(this.pbMainBackground);
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(0, 0);
            this.Menu = this.mainMenu1;
            this.Name = "LoginCustom";
            this.Text = "Login";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.LoginCustom_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.LoginCustom_Closing);
            this.ResumeLayout(false);
        }

        private Microsoft.WindowsCE.Forms.InputPanel ipKeyboard;
        private System.Windows.Forms.TextBox tbUserName;
        private System.Windows.Forms.TextBox tbPassword;
        private XFItemControls.XFLoginButton xfLoginButton;
        private XFItemControls.XFCheckBox xfCheckBox;
        private System.Windows.Forms.PictureBox pbMainBackground;
        private System.Windows.Forms.MenuItem miExit;
        private System.Windows.Forms.MenuItem miAbout;
        private System.Windows.Forms.MainMenu mainMenu1;
        private XFSenseUI.SenseListPanel listPanel;
    }
}
