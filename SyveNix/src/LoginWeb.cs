using System;
using System.Windows.Forms;
using XFControls.Utils;

namespace SyveNix
{
    /// <summary>
    /// The web login: a browser on the sign-in dialog. When it reaches the success address it
    /// takes the token from that address (or exchanges the code it carries at the auth key
    /// address), sets token_text to "access_token=TOKEN" and updated, and closes. Closing any
    /// other way leaves updated false.
    /// </summary>
    public class LoginWeb : Form
    {
        public bool updated;
        public string token_text;

        private readonly string _authKeyUrl;
        private readonly string _successUrl;
        private WebBrowser browser;
        private MainMenu mainMenu;
        private MenuItem miCancel;

        public LoginWeb(string authUrl, string authKeyUrl, string successUrl)
        {
            InitializeComponent();
            _authKeyUrl = authKeyUrl;
            _successUrl = successUrl;
            browser.Navigated += (o, e) => TakeToken(e.Url);
            browser.Navigate(authUrl);
        }

        private void InitializeComponent()
        {
            this.browser = new WebBrowser();
            this.mainMenu = new MainMenu();
            this.miCancel = new MenuItem();
            this.SuspendLayout();
            this.browser.Dock = DockStyle.Fill;
            this.browser.Name = "browser";
            this.miCancel.Text = "Cancel";
            this.miCancel.Click += (o, e) => Close();
            this.mainMenu.MenuItems.Add(this.miCancel);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.browser);
            this.Menu = this.mainMenu;
            this.Name = "LoginWeb";
            this.Text = "Login";
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Acts on an address the browser reached; only the success address counts.
        /// </summary>
        internal bool TakeToken(Uri url)
        {
            if (url == null || !url.ToString().StartsWith(_successUrl))
                return false;
            string token = Field(url.Fragment, "access_token");
            string code = Field(url.Query, "code");
            if (token != null)
                token_text = "access_token=" + token;
            else if (code != null)
            {
                string answer = new WebDownloaderWrapper(_authKeyUrl + "?redirect_uri=" + Uri.EscapeDataString(_successUrl) +
                                                         "&code=" + Uri.EscapeDataString(code)).Download();
                if (answer.StartsWith("access_token="))
                    token_text = answer.Split('&')[0];
            }
            updated = token_text != null;
            Close();
            return true;
        }

        private static string Field(string part, string name)
        {
            foreach (string pair in part.TrimStart('#', '?').Split('&'))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && kv[0] == name)
                    return Uri.UnescapeDataString(kv[1]);
            }
            return null;
        }
    }
}
