/*
 * Runs a Windows Forms message loop that hosts a control bar and relays finalized recognition
 * results to an outside window. Main sets up logging and unhandled-exception handlers, then runs
 * MyApplicationContext. That context builds an AMCUILibApplication, uses its control bar form as
 * the main form, tries an automatic login, and disposes the application when the thread exits.
 * When the login manager reports a new profile, the recognizer is handed to each component and its
 * resultFinalized event is subscribed. Each forwarded result is queued and announced by posting
 * cbmsg to the callback window, whose owner fetches the text with getNextPhrase;
 * setDicataionTarged must run first to set that window and message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ANYMODALCAPTURECTRLLib;
using AnyModalCaptureUILib;
using System.Runtime.InteropServices;
using FDConstants;

namespace TestAMCUILibApplication
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            MyApplicationContext appContext = null;
            try
            {
                DesktopDictation.DDCaptureLogger logger = new DesktopDictation.DDCaptureLogger();
                logger.setLogFile();
                DesktopDictation.Logging.Logger = logger;
                log4net.Config.XmlConfigurator.Configure();
                DesktopDictation.Logging.writeLine("ENTERING Program.Main()");

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // CatchException sends UI-thread exceptions to ThreadException instead of ending
                // the process. It has to be set before any form is created, which is why it comes
                // before MyApplicationContext is built.
                Application.ThreadException += OnGuiUnhandedException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                appContext = new MyApplicationContext();
                // Blocks until the context ends. Because MainForm is set, closing the control bar
                // form ends the loop.
                Application.Run(appContext);
                DesktopDictation.Logging.writeLine("Application.Run returned");
            }
            catch (Exception ex)
            {
                // Exceptions escaping construction, such as the rethrow in AMCUILibApplication's
                // constructor, land here rather than in the handlers above.
                MessageBox.Show(ex.Message); // If shit breaks show the user something BOLDLY
                DesktopDictation.Logging.writeLine("Program.Main()", ex);
            }
            DesktopDictation.Logging.writeLine("Program.Main() ended");
        }

        /// <summary>
        /// ExceptionObject is typed object and need not derive from Exception, so only real
        /// exceptions go through LogUnhandledException. gui is false here, so no message box is
        /// shown.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
                LogUnhandledException("CurrentDomainUnhandledException", e.ExceptionObject as Exception, false);
            else
            {
                // Logging itself may fail at this point, so any error it raises is swallowed
                // rather than thrown out of the handler.
                try
                {
                    DesktopDictation.Logging.writeLine("Unknown unhandled exception");
                }
                catch
                {
                    // Maybe very bad - might be an out of memory
                }
            }
        }

        static void OnGuiUnhandedException(object sender, ThreadExceptionEventArgs e)
        {
            LogUnhandledException("OnGuiUnhandedException", e.Exception, true);
        }

        private static void LogUnhandledException(string location, Exception ex, bool gui)
        {
            // COM exceptions carrying this one HRESULT are dropped silently, neither logged nor
            // shown. unchecked lets the out-of-range hex literal be compared with the signed int
            // ErrorCode.
            if (ex is COMException && (ex as COMException).ErrorCode == unchecked((int)0x8001010D))
            {
                return;
            }

            // A failure while logging or showing the box must not escape an exception handler, so
            // it is ignored.
            try
            {
                DesktopDictation.Logging.writeLine(location, ex);
                if (gui)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            catch (Exception) { }
        }

    }

    public class MyApplicationContext : ApplicationContext
    {
        private AMCUILibApplication app_;
        public MyApplicationContext()
        {
            // app_ must exist before MainForm is set, because the main form is its control bar's
            // form.
            app_ = new AMCUILibApplication();
            // Provide the MainForm for our context
            // When we return from all constructors and run method, we dispose this main form and exit app
            // So anything you are going to use long term does not belong in main form
            MainForm = app_.GetMainForm();
            // Disposes app_ when the message-loop thread exits, after Application.Run has finished
            // with the form.
            ThreadExit += new EventHandler(MyApplicationContext_ThreadExit);

            // A failed auto-login is only logged; the application keeps running without a profile
            // until the login manager later reports one.
            try
            {
                app_.autoLogin();
            }
            catch (Exception ex)
            {
                DesktopDictation.Logging.writeLine("AutoLogin failed: ", ex);
            }
        }

        void MyApplicationContext_ThreadExit(object sender, EventArgs e)
        {
            DesktopDictation.Logging.writeLine("ApplicationContext - Exiting Thread");
            if (app_ != null)
            {
                app_.Dispose();
            }
            DesktopDictation.Logging.writeLine("ApplicationContext - Thread Exited");
        }
    }



    /// <summary>
    /// Owns the components, wires them together, and gives the outside window setDicataionTarged,
    /// isReady, getNextPhrase and showHideControlBar.
    /// </summary>
    public class AMCUILibApplication : IDisposable
    {
        /// <summary>
        /// PostMessage queues the message and returns without waiting for it to be handled. The
        /// text therefore travels separately, through words and getNextPhrase.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        public static extern IntPtr PostMessage(int hwnd, uint wMsg, IntPtr wParam,
                                                        IntPtr lParam);

        AnyModalCaptureUI amcui;
        ToolsFormCollection toolsForm;
        DictationControl dictationControl;
        ProcessingDictationDisplay spinner;
        ControlBar controlBar;
        LoginManager loginManager;
        AvailableCommands availCmds;
        FluencyEditor editor;
        RecordingControl recCtrl;
        uint cbmsg = 0;
        /// <summary>
        /// Zero means no callback window is set yet; results are not forwarded until
        /// setDicataionTarged supplies one.
        /// </summary>
        int callBackWindow = 0;
        /// <summary>
        /// The recognizer from the most recent profile change; isReady reads its connection state.
        /// </summary>
        AsyncRecognizer m_AsyncRecognizer = null;
        /// <summary>
        /// Counts tool forms currently open; isReady reports not ready while it is above zero.
        /// </summary>
        int m_nFormsOpen = 0;
        /// <summary>
        /// First-in, first-out queue holding one phrase for each result message posted to the
        /// callback window.
        /// </summary>
        List<string> words = new List<string>();

        public AMCUILibApplication()
        {
            // The default is "Y", so with the setting absent disableAME is true and editor stays
            // null. This is why editor is null-checked later.
            bool disableAME = DesktopDictation.AppSettings.get("DisableAME", "Y") == "Y";

            DesktopDictation.DDCaptureLogger logger = new DesktopDictation.DDCaptureLogger();
            logger.setLogFile();
            DesktopDictation.Logging.Logger = logger;
            log4net.Config.XmlConfigurator.Configure();
            DesktopDictation.Logging.writeLine("instantiating AMCUILib application context");
            // A failure while building the components is written to the console and passed on,
            // since later calls rely on every field being set.
            try
            {
                // Creation order matters: dictationControl and recCtrl must exist before spinner,
                // controlBar and editor, which take them in their constructors.
                amcui = new AnyModalCaptureUI();
                loginManager = new LoginManager();
                dictationControl = new DictationControl();
                toolsForm = new ToolsFormCollection();
                recCtrl = new RecordingControl();
                spinner = new ProcessingDictationDisplay(dictationControl);
                controlBar = new ControlBar(recCtrl, dictationControl, toolsForm);
                if (!disableAME)
                {
                    editor = new FluencyEditor(dictationControl);
                    controlBar.SetFluencyEditor(editor);
                }

                // Cross-wiring runs only after every component exists, since each setter takes
                // another component.
                toolsForm.SetLoginManager(loginManager);
                toolsForm.SetRecordingControl(recCtrl);
                loginManager.SetDictationControl(dictationControl);
                loginManager.SetControlBar(controlBar);
                loginManager.SetToolsFormCollection(toolsForm);
                // Until this event fires, m_AsyncRecognizer is null and no results are forwarded.
                loginManager.CurrentProfileChanged += loginManager_CurrentProfileChanged;
                toolsForm.FormOpened += toolsForm_FormOpened;
                toolsForm.FormClosed += toolsForm_FormClosed;

                DesktopDictation.AppSettings.get("MainApplication.ShowPill", false);
                controlBar.Show();
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                throw;
            }
            Console.Write("out!\n");
        }

        void toolsForm_FormClosed(FormIdentifier formId)
        {
            // Pairs with FormOpened; isReady reports ready again only when the count returns to
            // zero.
            m_nFormsOpen--;
        }

        void toolsForm_FormOpened(FormIdentifier formId)
        {
            m_nFormsOpen++;
            // This handler is attached only after dictationControl is set; the check is a guard.
            if (dictationControl != null)
            {
                // While a form is open, isReady returns 0, so the target is cleared here just as
                // setDicataionTarged does in that case.
                dictationControl.setTargetWindow(IntPtr.Zero);
            }
        }

        void loginManager_CurrentProfileChanged(AsyncRecognizer recognizer, UserManager userManager, UserSettings userSettings)
        {
            // Every component receives the same recognizer, user manager and settings; editor is
            // skipped when it was never created.
            toolsForm.SetRecognizer(recognizer, userManager, userSettings);
            dictationControl.setRecognizer(recognizer, userManager, userSettings);
            spinner.SetRecognizer(recognizer, userManager, userSettings);
            controlBar.setRecognizer(recognizer, userManager, userSettings);
            if (editor != null)
            {
                editor.SetRecognizer(recognizer, userManager, userSettings);
            }
            recCtrl.SetRecognizer(recognizer, userManager, userSettings);
            // Stored before subscribing, so isReady uses the new recognizer's state.
            m_AsyncRecognizer = recognizer;
            recognizer.resultFinalized += recognizer_resultFinalized;
        }

        private void recognizer_resultFinalized(AsyncRecognizer rec, AsyncResult result)
        {
            // THE FIRST RESULT IS THE ONE THAT GOT PROCESSED, ASSUME 0

            AsyncResultAlternative res = (AsyncResultAlternative)((object[])result.getResultAlternatives())[0];
            // res is element 0 of the alternatives array; an empty array would throw there before
            // any text is read.
            string text = res.getText();
            string fieldType = res.getFieldType();

            // Zero marks "not forwarded". Results with empty text, or arriving before a callback
            // window is set, leave it unchanged and are dropped.
            IntPtr nType = IntPtr.Zero;

            // Forward text to the callback window //
            if ((text.Length > 0) && (callBackWindow != 0))
            {
                // Other field types are ignored. For example, "GRAMMAR" maps to 3, so the text is
                // queued and a message with wParam 3 is posted.
                if (fieldType == "DICTATION" || fieldType == "TEXTSELECTION" || fieldType == "GRAMMAR")
                {
                    switch (fieldType)
                    {
                        case "DICTATION":
                            nType = new IntPtr((int)EFDCommand.DICTATION);
                            break;
                        case "TEXTSELECTION":
                            nType = new IntPtr((int)EFDCommand.TEXTSELECTION);
                            break;
                        case "GRAMMAR":
                            nType = new IntPtr((int)EFDCommand.GRAMMAR);
                            break;
                    }

                    // The three mapped values are 1 to 3, so this passes after any match.
                    // CHANGE_FOCUS, being 0, could not be sent along this path.
                    if (nType != IntPtr.Zero)
                    {
                        // The text is queued before posting, so it is already waiting when the
                        // receiver handles the message and calls getNextPhrase.
                        words.Add(text);
                        PostMessage(callBackWindow, cbmsg, nType, IntPtr.Zero);
                    }
                }
            }
        }

        /// <summary>
        /// Phrases come back oldest first, as their messages were posted. An empty queue returns "".
        /// strLen is not used.
        /// </summary>
        public string getNextPhrase(int strLen)
        {
            string s = "";

            if (words.Count > 0)
            {
                s = words[0];
                words.RemoveAt(0);
            }

            return s;
        }

        /// <summary>
        /// Returns 1 only when a recognizer exists, its connection state casts to 16, and no tool
        /// form is open; otherwise it returns 0.
        /// </summary>
        public int isReady()
        {
            bool connected = false;

            if (m_AsyncRecognizer != null &&
                (int)m_AsyncRecognizer.getConnectionState() == 16)
                connected = true;

            if (connected && m_nFormsOpen == 0)
                return 1;

            return 0;
        }

        public void setDicataionTarged(int targetHandle, int callBackHandle, uint msg)
        {
            // Stored before posting, because the post below and any later results use these
            // values.
            callBackWindow = callBackHandle;
            cbmsg = msg;

            // Get focus from edit box - this will switch control back to main form
            PostMessage(callBackWindow, cbmsg, new IntPtr((int)EFDCommand.CHANGE_FOCUS), IntPtr.Zero);

            // The target window is set only when ready; otherwise it is cleared, so the handle
            // passed in is ignored.
            if (isReady() == 1)
            {
                dictationControl.setTargetWindow(new IntPtr(targetHandle));
            }
            else
            {
                dictationControl.setTargetWindow(IntPtr.Zero);
            }
        }

        /// <summary>
        /// MyApplicationContext uses this form as MainForm, so closing it ends the message loop.
        /// </summary>
        public Form GetMainForm()
        {
            return controlBar.GetForm();
        }

        public void autoLogin()
        {
            loginManager.autoLogin();
        }

        /// <summary>
        /// Any positive value shows and enables. Zero or a negative value hides and disables.
        /// </summary>
        public void showHideControlBar(int nShow)
        {
            if (nShow > 0)
            {
                controlBar.Show();
                dictationControl.setEnabled(true);
            }
            else
            {
                controlBar.Hide();
                dictationControl.setEnabled(false);
            }
        }

        /// <summary>
        /// Each step has its own try, so the control bar is disposed even if Stop throws.
        /// IsDisposed is not set here, so a later Dispose repeats both steps.
        /// </summary>
        public void _release()
        {
            try
            {
                loginManager.Stop();
            }
            catch { }

            try
            {
                controlBar.Dispose();
            }
            catch { }

        }

        /// <summary>
        /// True only while Dispose runs; reset in the finally block.
        /// </summary>
        public bool Disposing { get; private set; }
        public bool IsDisposed { get; private set; }
        private readonly object disposeLocker_ = new object();

        public void Dispose()
        {
            // The lock serializes concurrent calls, and the IsDisposed check turns every call
            // after the first into a no-op.
            lock (disposeLocker_)
            {
                if (IsDisposed)
                {
                    return; // Avoid error
                }
                try
                {
                    Disposing = true;
                    // dispose API stop everything. Get us out of everywhere
                    try
                    {
                        // Dictation and login are stopped before any component is disposed. Each
                        // step has its own try, so one failure does not skip the rest.
                        dictationControl.Stop();
                    }
                    catch
                    {
                    }
                    try
                    {
                        loginManager.Stop();
                    }
                    catch
                    {
                    }
                    // lets deallocate our toys
                    try
                    {
                        dictationControl.Dispose();
                    }
                    catch
                    {
                    }

                    try
                    {
                        recCtrl.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        availCmds.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        spinner.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        controlBar.Dispose();
                    }
                    catch
                    {
                    }
                    try
                    {
                        // editor is null when disableAME was true; the empty catch absorbs that
                        // case.
                        editor.Dispose();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // Set in finally, so the object counts as disposed even if an exception
                    // escapes the steps above.
                    IsDisposed = true;
                    Disposing = false;
                }

            }
        }
    }
}
