/*
 * Shared pieces of the UI library: an empty disposable command holder, the identifiers of the tool
 * forms, and the callback shapes for an opened form and a newly connected profile.
 */
using System;
using ANYMODALCAPTURECTRLLib;

namespace AnyModalCaptureUILib
{
    public class AnyModalCaptureUI
    {
    }

    public class AvailableCommands : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public enum FormIdentifier
    {
        Login,
    }

    public delegate void FormEventHandler(FormIdentifier formId);
    public delegate void ProfileChangedHandler(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings);
}
