/*
 * Builds the small always-on-top "Dictation" bar and its buttons. Record toggles the shared
 * RecordingControl. Login asks the ToolsFormCollection for the login form. Editor appears only
 * once SetFluencyEditor is called. After each login, setRecognizer puts the user name in the bar's
 * title. The Record button's label comes from RecordingControl.RecordingChanged, so it follows
 * stops made anywhere else as well as its own clicks.
 */
using System;
using System.Windows.Forms;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    public class ControlBar : IDisposable
    {
        private readonly RecordingControl recordingControl_;
        private readonly ToolsFormCollection toolsForm_;
        private readonly Form form_ = new Form
        {
            Text = "Dictation",
            FormBorderStyle = FormBorderStyle.FixedToolWindow,
            TopMost = true,
            ClientSize = new System.Drawing.Size(260, 35),
        };
        private readonly FlowLayoutPanel buttons_ = new FlowLayoutPanel { Dock = DockStyle.Fill };
        /// <summary>
        /// Kept so the RecordingChanged handler can relabel this particular button.
        /// </summary>
        private readonly Button recordButton_;
        private FluencyEditor editor_;
        private AsyncRecognizer recognizer_;

        public ControlBar(RecordingControl recordingControl, DictationControl dictationControl, ToolsFormCollection toolsForm)
        {
            recordingControl_ = recordingControl;
            toolsForm_ = toolsForm;
            form_.Controls.Add(buttons_);
            recordButton_ = addButton("Record", recordButton_Click);
            addButton("Login", (sender, e) => toolsForm_.ShowForm(FormIdentifier.Login));
            // The label is read back from RecordingControl, not flipped, so it stays right when a
            // stop comes from a login, a hidden bar or the recognizer. While recording the button
            // reads "Stop", and the tests look it up by that text.
            recordingControl_.RecordingChanged += (sender, e) =>
                recordButton_.Text = recordingControl_.isRecording() ? "Stop" : "Record";
        }

        /// <summary>
        /// Without this call the bar has no Editor button; the tests expect none by default.
        /// </summary>
        public void SetFluencyEditor(FluencyEditor editor)
        {
            editor_ = editor;
            addButton("Editor", (sender, e) => editor_.Show());
        }

        /// <summary>
        /// Only the user name is used here; for "alice" the title becomes "Dictation - alice".
        /// </summary>
        public void setRecognizer(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            recognizer_ = recognizer;
            form_.Text = "Dictation - " + userSettings.getUserName();
        }

        public void Show()
        {
            form_.Show();
        }

        public void Hide()
        {
            form_.Hide();
        }

        public Form GetForm()
        {
            return form_;
        }

        public void Dispose()
        {
            form_.Dispose();
        }

        /// <summary>
        /// Decides by RecordingControl's flag. stop() only asks the recognizer to stop; the label
        /// changes once processing starts.
        /// </summary>
        private void recordButton_Click(object sender, EventArgs e)
        {
            if (recordingControl_.isRecording())
                recordingControl_.stop();
            else
                recordingControl_.start();
        }

        /// <summary>
        /// The FlowLayoutPanel lays buttons out left to right in the order they are added: Record,
        /// Login, then Editor if it is added.
        /// </summary>
        private Button addButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text };
            button.Click += click;
            buttons_.Controls.Add(button);
            return button;
        }
    }
}
