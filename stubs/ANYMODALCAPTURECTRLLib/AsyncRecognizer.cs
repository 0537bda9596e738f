// Stand-in for the speech-recognition control and its server, which are not to be had here: a
// connected recognizer records what Microphone.Say hands it and, when recording stops, finalizes
// that text as one result for the target window.
using System;
using System.Collections.Generic;

namespace ANYMODALCAPTURECTRLLib
{
    public enum ConnectionState
    {
        Disconnected = 0,
        Connected = 16,
    }

    public delegate void ProcessingStartedHandler(AsyncRecognizer rec);
    public delegate void ResultFinalizedHandler(AsyncRecognizer rec, AsyncResult result);

    public class AsyncRecognizer
    {
        public event ProcessingStartedHandler processingStarted;
        public event ResultFinalizedHandler resultFinalized;

        private ConnectionState state_ = ConnectionState.Disconnected;
        private int targetWindow_;
        private bool recording_;
        private readonly List<string> heard_ = new List<string>();
        private string fieldType_;

        public void connect(UserSettings userSettings)
        {
            state_ = ConnectionState.Connected;
        }

        public void disconnect()
        {
            Microphone.Heard -= microphone_Heard;
            recording_ = false;
            state_ = ConnectionState.Disconnected;
        }

        public ConnectionState getConnectionState()
        {
            return state_;
        }

        public void setTargetWindow(int hWnd)
        {
            targetWindow_ = hWnd;
        }

        public void startRecording()
        {
            if (state_ != ConnectionState.Connected)
                throw new InvalidOperationException("The recognizer is not connected.");
            if (recording_)
                return;
            heard_.Clear();
            fieldType_ = "DICTATION";
            recording_ = true;
            Microphone.Heard += microphone_Heard;
        }

        public void stopRecording()
        {
            if (!recording_)
                return;
            Microphone.Heard -= microphone_Heard;
            recording_ = false;
            if (processingStarted != null)
                processingStarted(this);
            AsyncResultAlternative heard = new AsyncResultAlternative
            {
                fieldId = targetWindow_.ToString(),
                text = string.Join(" ", heard_),
                fieldType = fieldType_,
            };
            if (resultFinalized != null)
                resultFinalized(this, new AsyncResult { alternatives = new object[] { heard } });
        }

        private void microphone_Heard(string text, string fieldType)
        {
            heard_.Add(text);
            fieldType_ = fieldType;
        }
    }

    public class AsyncResult
    {
        internal object alternatives;

        public object getResultAlternatives() { return alternatives; }
    }

    public class AsyncResultAlternative
    {
        internal string fieldId, text, fieldType;

        public string getFieldId() { return fieldId; }
        public string getText() { return text; }
        public string getFieldType() { return fieldType; }
    }

    /// <summary>
    /// Stands in for the audio device: what is said while a recognizer records is what it hears.
    /// </summary>
    public static class Microphone
    {
        internal static event Action<string, string> Heard;

        public static void Say(string text, string fieldType)
        {
            if (Heard != null)
                Heard(text, fieldType);
        }
    }
}
