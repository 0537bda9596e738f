/*
 * Keeps the window that dictated text should go to and an on/off switch, and pushes their
 * combination to the current recognizer. Each of the three setters ends in updateTarget. A new
 * recognizer or window therefore takes effect at once, and values set before any recognizer exists
 * are applied when one arrives.
 */
using System;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    /// <summary>
    /// Hands the target window to the recognizer; while disabled the recognizer gets no window (0).
    /// </summary>
    public class DictationControl : IDisposable
    {
        private AsyncRecognizer recognizer_;
        private IntPtr targetWindow_ = IntPtr.Zero;
        private bool enabled_ = true;

        public void setRecognizer(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            recognizer_ = recognizer;
            updateTarget();
        }

        public void setTargetWindow(IntPtr hWnd)
        {
            targetWindow_ = hWnd;
            updateTarget();
        }

        /// <summary>
        /// Disabling stops any recording in progress on the current recognizer before the target is
        /// cleared to 0.
        /// </summary>
        public void setEnabled(bool enabled)
        {
            enabled_ = enabled;
            if (!enabled)
                Stop();
            updateTarget();
        }

        public void Stop()
        {
            if (recognizer_ != null)
                recognizer_.stopRecording();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// With window 4242 enabled, the recognizer gets 4242; when disabled it gets 0. ToInt32
        /// throws OverflowException for a handle that does not fit in 32 bits.
        /// </summary>
        private void updateTarget()
        {
            if (recognizer_ != null)
                recognizer_.setTargetWindow(enabled_ ? targetWindow_.ToInt32() : 0);
        }
    }
}
