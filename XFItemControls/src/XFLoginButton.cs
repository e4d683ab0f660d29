/*
 * A login button drawn as a stretched PictureBox that fills the control and swaps between three
 * embedded PNG images: normal, pressed and logging. A press shows the pressed image, and a click
 * shows the logging image and raises the control's own Click. A release returns to normal unless a
 * click just happened, and ResetButton restores the normal image from outside.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace XFItemControls {
    public class XFLoginButton : UserControl {
        ComponentResourceManager Resources = new ComponentResourceManager(typeof(XFLoginButton));
        public XFLoginButton() {
            InitializeComponent();
            // The constructor loads the normal image, so picture.Image is set before any mouse
            // event.
            ResetButton();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The only child; it receives the mouse events, so the handlers pass the click on through
        /// OnClick.
        /// </summary>
        PictureBox picture;
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.picture = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // picture
            // 
            this.picture.BackColor = Color.FromArgb(255, 59, 89, 150);
            this.picture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picture.Location = new System.Drawing.Point(0, 0);
            this.picture.Name = "picture";
            this.picture.Size = new System.Drawing.Size(380, 117);

            this.picture.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picture.Click += new EventHandler(picture_Click);
            this.picture.MouseDown += new MouseEventHandler(picture_MouseDown);
            this.picture.MouseUp += new MouseEventHandler(picture_MouseUp);

            // 
            // XFLoginButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F,96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb(255, 59, 89, 150);
            this.Controls.Add(this.picture);
            this.Name = "XFLoginButton";
            this.Size = new System.Drawing.Size(380, 117);
            this.ResumeLayout(false);
        }

        public void ResetButton() {
            Type type = this.GetType();
            Assembly assem = type.Assembly;
            Stream stream = assem.GetManifestResourceStream("XFItemControls.Resources.lb_normal.png");
            // The image shown before is freed, so each press does not keep another bitmap.
            if (picture.Image != null) picture.Image.Dispose();
            picture.Image = new Bitmap(stream);
            this.Invalidate();
        }

        void picture_Click(object sender, EventArgs e) {
            Type type = this.GetType();
            Assembly assem = type.Assembly;
            Stream stream = assem.GetManifestResourceStream("XFItemControls.Resources.lb_logging.png");
            if (picture.Image != null) picture.Image.Dispose();
            picture.Image = new Bitmap(stream);
            picture.Invalidate();
            Clicked = true;
            // Raising the control's own Click lets callers subscribe to the button rather than to
            // the inner PictureBox.
            this.OnClick(e);
        }

        void picture_MouseDown(object sender, MouseEventArgs e) {
            Type type = this.GetType();
            Assembly assem = type.Assembly;
            Stream stream = assem.GetManifestResourceStream("XFItemControls.Resources.lb_pressed.png");
            if (picture.Image != null) picture.Image.Dispose();
            picture.Image = new Bitmap(stream);
            this.Invalidate();
        }
        /// <summary>
        /// Set by a click so the following MouseUp keeps the logging image instead of going back to
        /// normal; that MouseUp clears it, so the next press starts from false.
        /// </summary>
        bool Clicked = false;
        void picture_MouseUp(object sender, MouseEventArgs e) {
            if (!Clicked) {
                Type type = this.GetType();
                Assembly assem = type.Assembly;
                Stream stream = assem.GetManifestResourceStream("XFItemControls.Resources.lb_normal.png");
                if (picture.Image != null) picture.Image.Dispose();
                picture.Image = new Bitmap(stream);
                this.Invalidate();
            }
            else Clicked = false;
        }
        #endregion
        #endregion
    }
}
