/*
 * Signs a user in, connects a fresh AsyncRecognizer and, once that has worked, retires the
 * previous one. It then raises CurrentProfileChanged so the other parts can switch to the new
 * recognizer and settings. The dictation control, control bar and tools form are set on it from
 * outside; of these, only the dictation control is used here.
 */
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    public class LoginManager
    {
        public event ProfileChangedHandler CurrentProfileChanged;

        private DictationControl dictationControl_;
        private ControlBar controlBar_;
        private ToolsFormCollection toolsForm_;
        private AsyncRecognizer recognizer_;

        public void SetDictationControl(DictationControl dictationControl)
        {
            dictationControl_ = dictationControl;
        }

        public void SetControlBar(ControlBar controlBar)
        {
            controlBar_ = controlBar;
        }

        public void SetToolsFormCollection(ToolsFormCollection toolsForm)
        {
            toolsForm_ = toolsForm;
        }

        /// <summary>
        /// The previous recognizer is stopped only once the new one is connected, so a failed
        /// login leaves the current one working.
        /// </summary>
        public void login(string userName, string password)
        {
            // Each login builds its own UserManager, which is handed on to the subscribers with
            // the settings.
            UserManager userManager = new UserManager();
            UserSettings userSettings = userManager.login(userName, password);
            AsyncRecognizer recognizer = new AsyncRecognizer();
            recognizer.connect(userSettings);
            // Stop runs while recognizer_ is still the old one, so the old one is disconnected and
            // not the new one. The dictation control has not yet been given the new recognizer, so
            // its Stop also acts on the old one.
            Stop();
            recognizer_ = recognizer;
            DesktopDictation.Logging.writeLine("Logged in as " + userSettings.getUserName());
            // Subscribers run in subscription order and all get the same recognizer, UserManager
            // and settings.
            if (CurrentProfileChanged != null)
                CurrentProfileChanged(recognizer, userManager, userSettings);
        }

        public void autoLogin()
        {
            // Missing settings arrive as empty strings. Whatever UserManager.login throws for them
            // reaches the caller unhandled.
            login(DesktopDictation.AppSettings.get("AutoLogin.User", ""),
                DesktopDictation.AppSettings.get("AutoLogin.Password", ""));
        }

        /// <summary>
        /// Stopping the dictation control first ends any recording while the recognizer is still
        /// connected.
        /// </summary>
        public void Stop()
        {
            if (dictationControl_ != null)
                dictationControl_.Stop();
            if (recognizer_ != null)
                recognizer_.disconnect();
        }
    }
}
