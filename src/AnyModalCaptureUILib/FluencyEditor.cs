/*
 * Shows a text-box window and points dictation at that box. Once a recognizer is set, each
 * finalized result is appended to the box if the window is visible and the result's field id
 * matches the box's handle. Closing the window only hides it, so Show can be called again.
 */
using System;
using System.Windows.Forms;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    /// <summary>
    /// A window whose text box dictation is pointed at while it is shown; results finalized for
    /// that box are added to it.
    /// </summary>
    public class FluencyEditor : IDisposable
    {
        private readonly DictationControl dictationControl_;
        private readonly Form form_ = new Form { Text = "Editor", ClientSize = new System.Drawing.Size(400, 200) };
        private readonly TextBox textBox_ = new TextBox { Multiline = true, Dock = DockStyle.Fill };
        private AsyncRecognizer recognizer_;

        public FluencyEditor(DictationControl dictationControl)
        {
            dictationControl_ = dictationControl;
            form_.Controls.Add(textBox_);
            // Closing only hides the window, so the Editor button can show it again.
            form_.FormClosing += (sender, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    form_.Hide();
                }
            };
        }

        public void Show()
        {
            form_.Show();
            // Reading Handle creates the box's window handle if needed. That handle, as a string,
            // is what finalized results are matched against.
            dictationControl_.setTargetWindow(textBox_.Handle);
        }

        public void SetRecognizer(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            recognizer_ = recognizer;
            recognizer_.resultFinalized += recognizer_resultFinalized;
        }

        public void Dispose()
        {
            form_.Dispose();
        }

        private void recognizer_resultFinalized(AsyncRecognizer rec, AsyncResult result)
        {
            // Only the first alternative is used, which expects at least one.
            AsyncResultAlternative res = (AsyncResultAlternative)((object[])result.getResultAlternatives())[0];
            if (form_.Visible && res.getText().Length > 0 && res.getFieldId() == textBox_.Handle.ToString())
            {
                // A space separates results, so "hello" plus "world" gives "hello world", and an
                // empty box gets no leading space.
                textBox_.AppendText((textBox_.TextLength > 0 ? " " : "") + res.getText());
            }
        }
    }
}
