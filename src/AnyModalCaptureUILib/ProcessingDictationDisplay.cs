/*
 * Shows a small "Processing dictation" window while the recognizer turns a finished recording into
 * a result. The window opens on processingStarted and closes on resultFinalized.
 */
using System;
using System.Windows.Forms;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    public class ProcessingDictationDisplay : IDisposable
    {
        private readonly Form form_ = new Form
        {
            Text = "Processing dictation",
            FormBorderStyle = FormBorderStyle.FixedToolWindow,
            TopMost = true,
            ShowInTaskbar = false,
            ClientSize = new System.Drawing.Size(180, 30),
        };
        private AsyncRecognizer recognizer_;

        public ProcessingDictationDisplay(DictationControl dictationControl)
        {
            form_.Controls.Add(new Label { Text = "Processing...", Dock = DockStyle.Fill });
        }

        public void SetRecognizer(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            recognizer_ = recognizer;
            // These handlers are attached to whichever recognizer is passed in; nothing here
            // detaches them from an earlier one.
            recognizer_.processingStarted += rec => form_.Show();
            recognizer_.resultFinalized += (rec, result) => form_.Hide();
        }

        public void Dispose()
        {
            form_.Dispose();
        }
    }
}
