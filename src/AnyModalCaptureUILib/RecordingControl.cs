/*
 * Tracks whether the current recognizer is recording and raises RecordingChanged when that
 * changes. start() sets the flag itself. stop() only asks the recognizer to stop, and the flag is
 * cleared by the recognizer's processingStarted event, so a stop made directly on the recognizer
 * also clears it.
 */
using System;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    public class RecordingControl : IDisposable
    {
        public event EventHandler RecordingChanged;

        private AsyncRecognizer recognizer_;
        /// <summary>
        /// Set true by start() and false only by the processingStarted handler.
        /// </summary>
        private bool recording_;

        public void SetRecognizer(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            recognizer_ = recognizer;
            recognizer_.processingStarted += recognizer_processingStarted;
        }

        public bool isRecording()
        {
            return recording_;
        }

        /// <summary>
        /// Nothing can be recorded before a login hands over a recognizer.
        /// </summary>
        public void start()
        {
            if (recognizer_ == null || recording_)
                return;
            recognizer_.startRecording();
            setRecording(true);
        }

        /// <summary>
        /// Does nothing unless this class started the recording. recording_ stays true until the
        /// recognizer raises processingStarted.
        /// </summary>
        public void stop()
        {
            if (recording_)
                recognizer_.stopRecording();
        }

        // Recording is also stopped elsewhere (dictation disabled, a new login); every stop
        // starts processing.
        private void recognizer_processingStarted(AsyncRecognizer rec)
        {
            setRecording(false);
        }

        /// <summary>
        /// Raised on every set, even when the value does not change.
        /// </summary>
        private void setRecording(bool recording)
        {
            recording_ = recording;
            if (RecordingChanged != null)
                RecordingChanged(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            stop();
        }
    }
}
