/*
 * Opens the tool forms, of which only the login form exists. The form is created on demand and
 * announced through FormOpened. When it closes, FormClosed is raised and the slot is cleared for
 * the next request. Any recording is stopped before the form is shown. The latest profile's user
 * name pre-fills the form, and the LoginManager does the actual sign-in when OK is pressed.
 */
using System;
using System.Windows.Forms;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    public class ToolsFormCollection
    {
        public event FormEventHandler FormOpened;
        public event FormEventHandler FormClosed;

        private LoginManager loginManager_;
        private RecordingControl recordingControl_;
        private AsyncRecognizer recognizer_;
        private UserSettings userSettings_;
        /// <summary>
        /// Non-null exactly while a login form is open; its FormClosed handler sets it back to
        /// null.
        /// </summary>
        private LoginForm loginForm_;

        public void SetLoginManager(LoginManager loginManager)
        {
            loginManager_ = loginManager;
        }

        public void SetRecordingControl(RecordingControl recordingControl)
        {
            recordingControl_ = recordingControl;
        }

        public void SetRecognizer(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            recognizer_ = recognizer;
            userSettings_ = userSettings;
        }

        /// <summary>
        /// Only one login form is open at a time; asking again brings the open one forward.
        /// </summary>
        public void ShowForm(FormIdentifier formId)
        {
            // Runs even when the form is already open, so asking for it always ends a recording in
            // progress.
            recordingControl_.stop();
            if (loginForm_ != null)
            {
                loginForm_.Activate();
                return;
            }
            // Before any login there are no settings, so the user name box starts empty; after
            // "alice" logs in it starts as "alice".
            loginForm_ = new LoginForm(loginManager_, userSettings_ == null ? "" : userSettings_.getUserName());
            // The handler reports the formId of the call that created the form.
            loginForm_.FormClosed += (sender, e) =>
            {
                loginForm_ = null;
                if (FormClosed != null)
                    FormClosed(formId);
            };
            loginForm_.Show();
            if (FormOpened != null)
                FormOpened(formId);
        }
    }

    /// <summary>
    /// A fixed-layout login dialog. Its text boxes and error label carry Names, so code can reach
    /// them through Controls["userName"], Controls["password"] and Controls["error"].
    /// </summary>
    internal class LoginForm : Form
    {
        private readonly LoginManager loginManager_;
        private readonly TextBox userName_ = new TextBox { Name = "userName", Left = 90, Top = 10, Width = 150 };
        private readonly TextBox password_ = new TextBox { Name = "password", Left = 90, Top = 40, Width = 150, PasswordChar = '*' };
        private readonly Label error_ = new Label { Name = "error", Left = 10, Top = 100, Width = 230, Height = 40 };

        public LoginForm(LoginManager loginManager, string userName)
        {
            loginManager_ = loginManager;
            Text = "Login";
            ClientSize = new System.Drawing.Size(250, 145);
            userName_.Text = userName;
            Button ok = new Button { Text = "OK", Left = 165, Top = 70 };
            ok.Click += ok_Click;
            // Enter in either box presses OK.
            AcceptButton = ok;
            Controls.AddRange(new Control[] {
                new Label { Text = "User name", Left = 10, Top = 13, AutoSize = true }, userName_,
                new Label { Text = "Password", Left = 10, Top = 43, AutoSize = true }, password_, ok, error_ });
        }

        /// <summary>
        /// A refused login leaves the form open with the reason on it.
        /// </summary>
        private void ok_Click(object sender, EventArgs e)
        {
            // Close runs only if login returns normally. Any exception, such as a refused user
            // name, keeps the form open with its message in the error label.
            try
            {
                loginManager_.login(userName_.Text, password_.Text);
                Close();
            }
            catch (Exception ex)
            {
                error_.Text = ex.Message;
            }
        }
    }
}
