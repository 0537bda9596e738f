/*
 * These xUnit tests drive an AMCUILibApplication from outside, clicking its forms and speaking
 * into the stub recognizer through Microphone.Say. Private fields and methods are reached by
 * reflection. Settings are changed by editing the configuration object that ConfigurationManager
 * already holds. Messages are checked as lines in a temp file whose path goes in
 * USER32_MESSAGE_LOG. Results come from the log file in the temp folder. The tests share that
 * configuration, the log file, the static Microphone and Application.OpenForms, so parallel runs
 * are turned off.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ANYMODALCAPTURECTRLLib;
using TestAMCUILibApplication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so the constructor and Dispose run around every test.
/// </summary>
public class ApplicationTests : IDisposable
{
    /// <summary>
    /// Covers private static and instance members, as used by all the reflection lookups.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static readonly string LogFile = Path.Combine(Path.GetTempPath(), "DDCapture.log");
    /// <summary>
    /// A fresh empty temp file per test, so each test's message assertions see only its own lines.
    /// </summary>
    readonly string messages_ = Path.GetTempFileName();
    AMCUILibApplication app_;

    public ApplicationTests()
    {
        // Every test starts with "alice" as the auto-login user; a test that wants a failing
        // auto-login overwrites it.
        Environment.SetEnvironmentVariable("USER32_MESSAGE_LOG", messages_);
        Set("AutoLogin.User", "alice");
    }

    public void Dispose()
    {
        if (app_ != null)
            app_.Dispose();
        // Puts DisableAME back to "Y" after the editor test sets it to "N".
        Set("DisableAME", "Y");
    }

    /// <summary>Mono keeps the program's configuration and does not reload it, so the kept copy is changed.</summary>
    static void Set(string key, string value)
    {
        // Settings[key] is null for a key the configuration does not already have, so Set only
        // works for keys present in the test configuration.
        object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", Hidden).GetValue(null);
        object config = system.GetType().GetProperty("Configuration", Hidden).GetValue(system);
        ((Configuration)config).AppSettings.Settings[key].Value = value;
    }

    /// <summary>
    /// Depth-first search by Text that returns the first match or null. The bar's record button is
    /// found as "Record" or "Stop" depending on whether recording is on.
    /// </summary>
    static Control Find(Control parent, string text)
    {
        foreach (Control c in parent.Controls)
        {
            Control found = c.Text == text ? c : Find(c, text);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Only visible forms count, so a hidden bar or a closed login form gives null.
    /// </summary>
    static Form OpenForm(string text)
    {
        foreach (Form f in Application.OpenForms)
            if (f.Text == text && f.Visible)
                return f;
        return null;
    }

    /// <summary>
    /// Kept in app_ so Dispose cleans it up even if an assertion fails.
    /// </summary>
    AMCUILibApplication LoggedIn()
    {
        app_ = new AMCUILibApplication();
        app_.autoLogin();
        return app_;
    }

    /// <summary>
    /// Read anew on each call, so after a second login this gives the new recognizer.
    /// </summary>
    AsyncRecognizer Recognizer()
    {
        return (AsyncRecognizer)typeof(AMCUILibApplication).GetField("m_AsyncRecognizer", Hidden).GetValue(app_);
    }

    Form Bar()
    {
        return app_.GetMainForm();
    }

    void Click(Control parent, string text)
    {
        ((Button)Find(parent, text)).PerformClick();
    }

    /// <summary>Records what is said and returns the field id of the finalized result.</summary>
    string Dictate(string text, string fieldType)
    {
        string fieldId = null;
        // The stub raises resultFinalized inside stopRecording, so fieldId is set before this
        // method returns. The field id is the target window as text, "0" when no window is set.
        // Each call adds another handler; earlier ones only update their own locals.
        Recognizer().resultFinalized += (rec, result) => fieldId = ((AsyncResultAlternative)((object[])result.getResultAlternatives())[0]).getFieldId();
        // The stub's startRecording throws InvalidOperationException when the recognizer is not
        // connected.
        Recognizer().startRecording();
        Microphone.Say(text, fieldType);
        Recognizer().stopRecording();
        return fieldId;
    }

    static MethodInfo ProgramMethod(string name)
    {
        // Program is not public, so it is reached through the assembly of MyApplicationContext.
        return typeof(MyApplicationContext).Assembly.GetType("TestAMCUILibApplication.Program").GetMethod(name, Hidden);
    }

    /// <summary>Runs the call on its own thread, closing the form of that title once it shows.</summary>
    static bool ShowsAndCloses(string title, ThreadStart call)
    {
        // Written on the worker thread and read after Join, which makes the write visible here.
        bool shown = false;
        EventHandler close = (sender, e) =>
        {
            Form form = OpenForm(title);
            if (form != null)
            {
                shown = true;
                form.Close();
            }
        };
        Thread thread = new Thread(() =>
        {
            // Application.Idle is per thread, so the handler has to be attached on the thread
            // whose message loop shows the form. It fires once that loop is idle and closes the
            // form, which lets a call such as Main return.
            Application.Idle += close;
            call();
        });
        // Windows Forms needs a single-threaded apartment for its forms and message loop.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Thirty seconds; if the form never shows and the call never returns, the test fails here.
        Assert.True(thread.Join(30000));
        Application.Idle -= close;
        return shown;
    }

    [Fact]
    public void Start_ShowsBarLogsFailedAutoLoginAndEndsWhenBarIsClosed()
    {
        // An empty user makes auto-login fail, which the log should record.
        Set("AutoLogin.User", "");
        // Only the part of the shared log written during this run is checked.
        long logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
        Assert.True(ShowsAndCloses("Dictation", () => ProgramMethod("Main").Invoke(null, null)));
        string log = File.ReadAllText(LogFile).Substring((int)logStart);
        foreach (string line in new[] { "ENTERING Program.Main()", "instantiating AMCUILib application context", "AutoLogin failed",
            "ApplicationContext - Thread Exited", "Program.Main() ended" })
            Assert.Contains(line, log);
    }

    [Fact]
    public void AutoLogin_ConnectsAndShowsUserName_WithoutEditorByDefault()
    {
        LoggedIn();
        Assert.Equal(ConnectionState.Connected, Recognizer().getConnectionState());
        Assert.Equal(1, app_.isReady());
        Assert.Equal("Dictation - alice", Bar().Text);
        // No Editor button unless DisableAME is "N".
        Assert.Null(Find(Bar(), "Editor"));
    }

    [Fact]
    public void LoginByHand_RefusesBlankNameAndStopsPreviousRecognizer()
    {
        LoggedIn();
        AsyncRecognizer first = Recognizer();
        Click(Bar(), "Login");
        Form login = OpenForm("Login");
        Assert.Equal("alice", login.Controls["userName"].Text);
        Assert.Equal(0, app_.isReady());

        // A blank name is refused; the form stays open and shows a non-empty error.
        login.Controls["userName"].Text = " ";
        Click(login, "OK");
        Assert.NotEqual("", login.Controls["error"].Text);
        Assert.True(login.Visible);

        login.Controls["userName"].Text = "bob";
        Click(login, "OK");
        Assert.Null(OpenForm("Login"));
        Assert.Equal("Dictation - bob", Bar().Text);
        // Logging in as bob disconnects the recognizer made for alice.
        Assert.Equal(ConnectionState.Disconnected, first.getConnectionState());
        Assert.Equal(1, app_.isReady());
    }

    [Fact]
    public void Dictate_PostsPhraseToCallbackWhileSpinnerShows()
    {
        LoggedIn();
        bool spinnerShown = false;
        // Subscribed after the application's own handlers, and handlers run in subscription order,
        // so the processing window is already visible when this one runs.
        Recognizer().processingStarted += rec => spinnerShown = OpenForm("Processing dictation") != null;
        app_.setDicataionTarged(4242, 77, 1025);
        Click(Bar(), "Record");
        Assert.NotNull(Find(Bar(), "Stop"));
        Microphone.Say("hello world", "DICTATION");
        Click(Bar(), "Stop");

        Assert.True(spinnerShown);
        Assert.Null(OpenForm("Processing dictation"));
        // The first line comes from setDicataionTarged; the second from the finished dictation.
        Assert.Equal(new[] { "77 1025 0 0", "77 1025 1 0" }, File.ReadAllLines(messages_));
        Assert.Equal("hello world", app_.getNextPhrase(0));
        // An empty queue gives an empty string.
        Assert.Equal("", app_.getNextPhrase(0));
    }

    [Fact]
    public void ResultKinds_AreQueuedOldestFirst_AndEmptyResultPostsNothing()
    {
        LoggedIn();
        app_.setDicataionTarged(4242, 77, 1025);
        Dictate("select this", "TEXTSELECTION");
        Dictate("open file", "GRAMMAR");
        Dictate("", "DICTATION");
        Dictate("ignored", "OTHER");
        // Expected: the first line from setDicataionTarged, then one line each for TEXTSELECTION
        // and GRAMMAR. The empty dictation and the OTHER result add none.
        Assert.Equal(new[] { "77 1025 0 0", "77 1025 2 0", "77 1025 3 0" }, File.ReadAllLines(messages_));
        Assert.Equal("select this", app_.getNextPhrase(0));
        Assert.Equal("open file", app_.getNextPhrase(0));
    }

    [Fact]
    public void SetDictationTarget_PointsAtTargetOnlyWhenReady()
    {
        app_ = new AMCUILibApplication();
        // Before any login the call still writes its message line.
        app_.setDicataionTarged(4242, 77, 1025);
        Assert.Equal(new[] { "77 1025 0 0" }, File.ReadAllLines(messages_));
        app_.autoLogin();
        // A recognizer made by a later login starts without the target until setDicataionTarged is
        // called again.
        Assert.Equal("0", Dictate("not yet", "DICTATION"));
        app_.setDicataionTarged(4242, 77, 1025);
        Assert.Equal("4242", Dictate("now", "DICTATION"));
    }

    [Fact]
    public void HidingTheBar_StopsRecordingAndDisablesDictation()
    {
        LoggedIn();
        app_.setDicataionTarged(4242, 77, 1025);
        Click(Bar(), "Record");
        app_.showHideControlBar(0);
        Assert.False(Bar().Visible);
        // Finding "Record" again shows that hiding the bar stopped the recording, and that the bar
        // was hidden, not disposed.
        Assert.NotNull(Find(Bar(), "Record"));
        Assert.Equal("0", Dictate("hidden", "DICTATION"));
        app_.showHideControlBar(1);
        Assert.True(Bar().Visible);
        Assert.Equal("4242", Dictate("back", "DICTATION"));
    }

    [Fact]
    public void Editor_ShowsTextDictatedWhileOpen()
    {
        Set("DisableAME", "N");
        LoggedIn();
        Click(Bar(), "Editor");
        Form editor = OpenForm("Editor");
        Dictate("first phrase", "DICTATION");
        Dictate("second", "DICTATION");
        // Each dictated result is appended with a space between.
        Assert.Equal("first phrase second", editor.Controls[0].Text);
    }

    [Fact]
    public void ReleaseAndDispose_DisconnectAndDisposeOnce()
    {
        // _release and Dispose are both checked to disconnect the recognizer and dispose the bar.
        LoggedIn()._release();
        Assert.Equal(ConnectionState.Disconnected, Recognizer().getConnectionState());
        Assert.True(Bar().IsDisposed);

        app_ = new AMCUILibApplication();
        app_.autoLogin();
        app_.Dispose();
        Assert.Equal(ConnectionState.Disconnected, Recognizer().getConnectionState());
        Assert.True(Bar().IsDisposed);
        // A second Dispose must not throw.
        app_.Dispose();
        Assert.True(app_.IsDisposed);
    }

    [Fact]
    public void UnhandledExceptions_AreLogged_ButRpcCallRejectedIsDropped()
    {
        app_ = new AMCUILibApplication();
        MethodInfo handler = ProgramMethod("CurrentDomain_UnhandledException");
        // The handlers are called directly by reflection with a null sender. The unchecked cast is
        // needed because the HRESULT exceeds int.MaxValue.
        handler.Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("worker failed"), false) });
        handler.Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new COMException("call rejected", unchecked((int)0x8001010D)), false) });
        // The GUI handler shows a form with an empty title, which ShowsAndCloses closes.
        Assert.True(ShowsAndCloses("", () => ProgramMethod("OnGuiUnhandedException").Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new Exception("ui failed")) })));
        string log = File.ReadAllText(LogFile);
        Assert.Contains("ui failed", log);
        Assert.Contains("worker failed", log);
        Assert.DoesNotContain("call rejected", log);
    }
}
