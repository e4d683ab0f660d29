/*
 * Login form that signs the user in either with typed credentials, checked on a thread-pool
 * thread, or through a web login dialog, and then opens the main form modally on top of itself.
 * Settings live in an XML file beside the executable. On Load, loadSettings fills the email, the
 * decrypted auth key and the remember box from it. saveSettings writes the file back or deletes it
 * when the main form opens and when this form closes. The auth field is shared between the UI
 * thread and the worker, and worker results reach the controls through Invoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Linq;
using FBEntities;
using XFControls;
using System.Threading;
using XFSenseUI.XFItems;
using XFControls.Utils;

namespace SyveNix
{
	public partial class LoginCustom : Form
	{
        /// <summary>
        /// Held as leaf paths beginning with a backslash until the constructor prepends the
        /// assembly directory; Load fires after construction, so loadSettings sees the full paths.
        /// </summary>
        private string settingsFileName = @"\SyveNixSettings.xml";
        private string debugFileName = @"\SyveNixDebug.xml";
        private string loginCustomLocation = @"\Resources\login_screen.png";
        /// <summary>
        /// Null until Load, where loadSettings assigns it; btLogin_Click and saveSettings
        /// dereference it, so they rely on Load having run.
        /// </summary>
        private XDocument settings = null;

        public LoginCustom()
		{
			InitializeComponent();

            /* load in login background */
            string path = GetCurrent_Directory() + loginCustomLocation;
            // A missing or unreadable image is ignored, leaving the picture box empty over the
            // form's blue background.
            try
            {
                Bitmap background = new Bitmap(path);
                pbMainBackground.Image = background;
            }
            catch (Exception)
            { }

            // The web-login button is built here and hosted in listPanel; the style gives it a
            // darker pressed colour and a dark bottom border.
            XFSenseUI.XFItems.SenseControls.SenseControlButton loginButton = new XFSenseUI.XFItems.SenseControls.SenseControlButton(Settings.LocalizationStrings.webLogin);
            loginButton.Style.BackgroundColor = Color.FromArgb(79, 120, 201);
            loginButton.Style.SelectedBackgroundColor = Color.FromArgb(59, 89, 151);
            loginButton.Style.BorderBottomColor = Color.FromArgb(0, 38, 94);
            loginButton.Style.TextColor = Color.White;
            loginButton.CurveRadius = 5;
            loginButton.Style.Padding = 20;
            loginButton.Style.PaddingLeft = 45;
            loginButton.Style.PaddingRight = 45;

            loginButton.Clicked +=
                new EventHandler(
                    delegate(object o, EventArgs e)
                    {
                        // LoginWeb runs modally; if it reports updated, its token becomes the new
                        // auth and the global data source before the main form is opened through
                        // closeForm.
                        LoginWeb loginWeb = new LoginWeb(Authentication.authURL, Authentication.authKeyURL, Authentication.successUrl);
                        loginWeb.ShowDialog();
                        if (loginWeb.updated)
                        {
                            auth = new Authentication(loginWeb.token_text);
                            XFItemControlUtils.Me = new FBDataSource(auth.AuthKey);
                            pbMainBackground.Invoke(new EventHandler(closeForm));
                        }
                        // Disposed whether or not the login succeeded; on success Invoke has
                        // already run closeForm to its end, so the main form has been closed by
                        // this point.
                        loginWeb.Dispose();
                    });

            // XOR flips the BackgroundColor flag in the panel's attributes: a set flag becomes
            // cleared and a cleared one becomes set.
            listPanel.Attributes ^= XFControls.XFPanels.PanelAttributes.BackgroundColor;
            listPanel.Add(loginButton);

			// Done once per form; a second pass would add the directory twice. For example, a
			// directory of \Program Files\SyveNix gives \Program
			// Files\SyveNix\SyveNixSettings.xml.
			settingsFileName = GetCurrent_Directory() + settingsFileName;
            debugFileName = GetCurrent_Directory() + debugFileName;
        }

        public static string GetCurrent_Directory()
        {
            // Location holds the path of the running assembly (CodeBase is a file: URL on the
            // desktop); its directory is where the settings and debug files are kept.
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// opens up the file that holds the saved data
        /// </summary>
        private void loadSettings()
        {
            // With a file, the email is restored, focus goes to the password box, and missing
            // email or auth_key elements are added empty so later SetValue calls find them.
            // Without one, a document with empty elements is built in memory only, auth stays null
            // and the remember box is not touched.
            if (File.Exists(settingsFileName))
            {
                settings = XDocument.Load(settingsFileName);
                tbPassword.Focus();

                // The file outlives a session only when "remember" was checked at its close.
                xfCheckBox.Checked = true;

                /* if email doesnt exist, make it */
                if (settings.Root.Descendants("email").Any())
                    tbUserName.Text = settings.Root.Element("email").Value;
                else
                    settings.Root.Add(new XElement("email"));

                /* load in the authentication key */
                if (settings.Root.Descendants("auth_key").Any())
                    auth = new Authentication(settings.Root.Element("auth_key").Value.Decrypt());
                else
                {
                    // Without a stored key, auth is still non-null, built by the parameterless
                    // constructor.
                    auth = new Authentication();
                    settings.Root.Add(new XElement("auth_key"));
                }

                // The input panel opens because focus was just placed in the password box.
                ipKeyboard.Enabled = true;
            }
            else
            {
                /* file doesn't exist, so make one and stub it out a little bit */
                settings = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("settings", new XElement("email"), new XElement("auth_key")));
            }
        }

        #region Widget Event Handlers (buttons clicks, etc)
        /// <summary>
        /// Handles the "Login" button to be clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btLogin_Click(object sender, EventArgs e)
        {
            /* save the username to the settings file */
            settings.Root.Element("email").SetValue(tbUserName.Text);

            /* save to the file so if an error is thrown the username is saved */
            settings.Save(settingsFileName);

            /* get a new auth key/authentication object */
            auth = new Authentication(tbUserName.Text, tbPassword.Text);
            auth.ipKeyBoard = ipKeyboard;

            try
            {
                // Authentication runs on a pool thread so the UI stays responsive; the try covers
                // only queueing, since authenticate itself runs after this method returns.
                WaitCallback wc = new WaitCallback(authenticate);
                ThreadPool.QueueUserWorkItem(wc);
            }
            catch (Exception ex)
            {
                // Writes the message, stack trace and inner exception to the debug file, then
                // tells the user where that file is.
                AddDebugInfo("Location 1: " + ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, "error");
                MessageBox.Show("An error occurred and info was saved to " + debugFileName + ".  Please PM this file to the DALRATIA-Developer");
            }

            // The button stays disabled until authenticate reports a failure through
            // changeLoginButton; on success it is not re-enabled here because the main form opens
            // instead. The keyboard is hidden and focus moves off the text boxes.
            xfLoginButton.Enabled = false;
            ipKeyboard.Enabled = false;
            xfLoginButton.Focus();
        }

        private void authenticate(object val)
        {
            // Blocks this pool thread until Authenticate returns. Each outcome other than Success
            // shows its message and then falls through to re-enable the button, as does any value
            // not listed.
            AuthenticationReturn ret = auth.Authenticate();
            switch (ret)
            {
                case AuthenticationReturn.BadLogin:
                    MessageBox.Show(Settings.LocalizationStrings.incorrectPassword);
                    break;
                // Success installs the data source and opens the main form through Invoke, which
                // holds this pool thread until the main form closes; the return skips the button
                // reset.
                case AuthenticationReturn.Success:
                    XFItemControlUtils.Me = new FBDataSource(auth.AuthKey);
                    pbMainBackground.Invoke(new EventHandler(closeForm));
                    return;
                case AuthenticationReturn.TimeOut:
                    MessageBox.Show(Settings.LocalizationStrings.serverTimeout);
                    break;
                case AuthenticationReturn.Unknown:
                    MessageBox.Show(Settings.LocalizationStrings.unknownError);
                    break;
            }

            // Button state must change on the UI thread, so it goes through Invoke.
            xfLoginButton.Invoke(new EventHandler(changeLoginButton));
        }

        /// <summary>
        /// Reads the whole debug file, appends one message element, and rewrites the file; the
        /// first call creates a document with a debug root. For example, AddDebugInfo("x", "error")
        /// adds a message element with type "error", the current local date-time and the text x.
        /// </summary>
        public void AddDebugInfo(string message, string type)
        {
            XDocument xml = null;
            if (File.Exists(debugFileName))
            {
                xml = XDocument.Load(debugFileName);
            }
            else
            {
                xml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("debug"));
            }

            xml.Root.Add(new XElement("message", new XAttribute("type", type), new XAttribute("date", DateTime.Now.ToString()), message));
            xml.Save(debugFileName);
        }

        private void changeLoginButton(object sender, EventArgs e)
        {
            xfLoginButton.ResetButton();
            xfLoginButton.Enabled = true;
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. Settings are saved before the main form opens;
        /// ShowDialog blocks until the main form closes, then the using block disposes it and
        /// control returns to this form.
        /// </summary>
        private void closeForm(object sender, EventArgs e)
        {
            saveSettings();

            using (Main mainForm = new Main())
            {
                mainForm.Owner = this;
                mainForm.ShowDialog();
            }
        }

        private void LoginCustom_Load(object sender, EventArgs e)
        {
            loadSettings();
        }

        /// <summary>
        /// Saving here as well as in closeForm applies the remember choice however the form is
        /// closed.
        /// </summary>
        private void LoginCustom_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            saveSettings();
        }

        /// <summary>
        /// Saves the persistant settings for the app into xml
        /// </summary>
        private void saveSettings()
        {
            // With remember checked, the file is written only once a non-empty key exists, and the
            // key is stored encrypted. Unchecked deletes the file, including the copy
            // btLogin_Click saved with just the email, so nothing persists.
            if (xfCheckBox.Checked)
            {
                if (auth != null && !String.IsNullOrEmpty(auth.AuthKey) && tbUserName.Text != null)
                {
                    settings.Root.Element("auth_key").SetValue(auth.AuthKey.Encrypt());
                    settings.Root.Element("email").SetValue(tbUserName.Text);
                    settings.Save(settingsFileName);
                }
            }
            else
            {
                if (File.Exists(settingsFileName))
                    File.Delete(settingsFileName);
            }
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            // Close raises Closing, so settings are saved or deleted before the application exits.
            Close();
            Application.Exit();
        }

        private void miAbout_Click(object sender, EventArgs e)
        {
            // Shown modeless, so the login form stays usable while About is open.
            About about = new About();
            about.Show();
        }

        private void tbUserName_GotFocus(object sender, EventArgs e)
        {
            ipKeyboard.Enabled = true;
        }

        private void tbPassword_GotFocus(object sender, EventArgs e)
        {
            ipKeyboard.Enabled = true;
            // Selecting the whole password lets new typing replace the previous entry.
            tbPassword.SelectAll();
        }

        /// <summary>
        /// Set on the UI thread before authenticate is queued or after a web login; read by
        /// authenticate on the pool thread and by saveSettings.
        /// </summary>
        private Authentication auth;
        /// <summary>
        /// Runs the same web-login flow as the button built in the constructor.
        /// </summary>
        private void btWebLogin_Click(object sender, EventArgs e)
        {

            LoginWeb loginWeb = new LoginWeb(Authentication.authURL, Authentication.authKeyURL, Authentication.successUrl);
            loginWeb.ShowDialog();
            if (loginWeb.updated)
            {
                auth = new Authentication(loginWeb.token_text);
                XFItemControlUtils.Me = new FBDataSource(auth.AuthKey);
                pbMainBackground.Invoke(new EventHandler(closeForm));
            }
            loginWeb.Dispose();
        }
		#endregion
	}
}
