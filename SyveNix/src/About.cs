/*
 * Shows a maximized page describing the program in white on blue; its Back menu item closes the
 * page.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SyveNix
{
    /// <summary>
    /// What the program is.
    /// </summary>
    public class About : Form
    {
        private Label lbAbout;
        private MainMenu mainMenu;
        private MenuItem miBack;

        public About()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lbAbout = new Label();
            this.mainMenu = new MainMenu();
            this.miBack = new MenuItem();
            this.SuspendLayout();
            this.lbAbout.Dock = DockStyle.Fill;
            this.lbAbout.Font = new Font("Tahoma", 10F, FontStyle.Regular);
            this.lbAbout.ForeColor = Color.White;
            this.lbAbout.Name = "lbAbout";
            this.lbAbout.Text = "SyveNix\n\nA Facebook client for Windows Mobile: your news feed, photos, " +
                                "likes, comments and notifications, and photo uploads.";
            this.lbAbout.TextAlign = ContentAlignment.MiddleCenter;
            this.miBack.Text = "Back";
            this.miBack.Click += (o, e) => Close();
            this.mainMenu.MenuItems.Add(this.miBack);
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb(59, 89, 150);
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.lbAbout);
            this.Menu = this.mainMenu;
            this.Name = "About";
            this.Text = "About";
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }
    }
}
