/*
 * Runs a chat session against a native engine through ScorpioxInterop. InitializeAgentAsync loads
 * the native libraries, can start a local model server and point the engine at it, and calls
 * sx_init under a timeout. It then registers native callbacks, or falls back to a 50 ms poll timer
 * if registration fails. Engine output arrives as JSON events: ParseEvent turns each into an
 * AgentEventDto, and ProcessAgentEvent routes it on the UI thread to status, turn-complete, clear
 * or chat-bubble handling, with virtual hooks for subclasses. DoSendAsync echoes outgoing text
 * into ChatMessages and sends it on a pool thread. A single static _instance links the native
 * callbacks to the live view model; SetDispatcherQueue must be called before events arrive, and
 * Shutdown clears the instance.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using bosxixi.Toolkit14;

namespace WhisperUI {

/// <summary>
/// Shared ViewModel for engine chat pages (Scorpiox, etc).
/// Contains all common concerns: ScorpioxEng lifecycle, event polling,
/// chat message management, busy state, permission/askuser dialogs.
/// Subclasses override virtual methods for engine-specific behavior.
/// </summary>
public class SxEngineViewModel : ViewModelBase {

    /// <summary>
    /// Cached path of the debug log. It is resolved on the first EngineLog call and reused for
    /// every later call.
    /// </summary>
    static string? _engineLogPath;

    [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    static extern uint GetEnvironmentVariableA(string name, System.Text.StringBuilder buffer, uint size);

    /// <summary>Sets both C runtime _environ and Win32 environment (C DLLs use CRT getenv).</summary>
    [System.Runtime.InteropServices.DllImport("ucrtbase.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    static extern int _putenv(string envstring);
    /// <summary>
    /// setenv is the non-Windows branch of SetEnvForC, called with overwrite 1 so an existing value
    /// is replaced.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libc", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    static extern int setenv(string name, string value, int overwrite);
    /// <summary>
    /// Writes the variable twice. The .NET call updates the environment that managed code reads.
    /// The native call updates the copy that C code reads through getenv. The engine's native
    /// library therefore sees values set after startup, such as the provider settings written
    /// before sx_init.
    /// </summary>
    protected static void SetEnvForC(string key, string value) {
        Environment.SetEnvironmentVariable(key, value);
        // On Windows _putenv takes a single "KEY=value" string, so PROVIDER and openai become
        // "PROVIDER=openai".
        if (OperatingSystem.IsWindows()) _putenv(key + "=" + value);
        else setenv(key, value, 1);
    }

    /// <summary>Appends a debug line to sx-engine-debug.log in the app's local data folder.</summary>
    public static void EngineLog(string msg) {
        // Every failure, including path lookup and file write, is swallowed, so logging cannot
        // throw into callers such as native callback bridges.
        try {
            if (_engineLogPath == null) {
                // The packaged app's local folder is tried first. If reading
                // ApplicationData.Current throws, for example for a process without package
                // identity, the per-user LocalApplicationData folder is used instead.
                try { _engineLogPath = System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "sx-engine-debug.log"); }
                catch { _engineLogPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sx-engine-debug.log"); }
            }
            // Each entry is one line prefixed with the local time to milliseconds in HH:mm:ss.fff
            // form. AppendAllText opens and closes the file on every call.
            System.IO.File.AppendAllText(_engineLogPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n");
        } catch { }
    }

    protected readonly ICustomEvent customEvent;
    public INavigation Navigation { get; }

    /// <summary>When true, always spawn llama-server regardless of active profile (for local Llama model).</summary>
    public bool ForceLocalLlama { get; set; } = false;

    // ── Shutdown & lifecycle ────────────────────────────────
    protected bool _shuttingDown;
    /// <summary>
    /// Becomes true only after sx_init returns 0, and is reset by Shutdown. It gates sending,
    /// interrupting, poll ticks, IsNotBusy and whether sx_shutdown is called.
    /// </summary>
    protected bool _initialized;
    protected int _messageSequence;

    // Static callbacks — keep delegates alive for native callback bridge
    private static ScorpioxInterop.SxEventCallback? _nativeCallback;
    /// <summary>
    /// The delegates passed to native code are kept in static fields so they stay reachable, and
    /// are not collected, while native code holds pointers to them.
    /// </summary>
    private static ScorpioxInterop.SxRequestCallback? _permissionCallback;
    private static ScorpioxInterop.SxRequestCallback? _askUserCallback;
    /// <summary>
    /// The most recently constructed view model. The static callbacks carry no instance, so they
    /// all route through this field. Constructing a second view model redirects them; after
    /// Shutdown sets it to null they return early.
    /// </summary>
    private static SxEngineViewModel? _instance;

    /// <summary>Set by subclass — shows permission dialog on UI thread and returns result.</summary>
    public Func<string, string, Task<string>>? ShowPermissionDialogHandler { get; set; }

    /// <summary>Set by subclass — shows ask-user dialog on UI thread and returns answer JSON.</summary>
    public Func<string, Task<string>>? ShowAskUserDialogHandler { get; set; }

    // Poll mode (legacy, used if callback mode fails)
    protected bool _useCallbackMode;
    /// <summary>
    /// Created only when the TCP debugger setting is on. It relays sends and busy queries to the
    /// engine and receives a copy of every callback-mode event.
    /// </summary>
    DebugTcpServer? _debugTcpServer;
    /// <summary>
    /// Used only in poll mode. The null check in StartPollTimer keeps it to a single timer.
    /// </summary>
    DispatcherQueueTimer? _pollTimer;

    // Thinking tracking
    protected DateTime _lastSendTime = DateTime.MinValue;
    /// <summary>
    /// Set true by each send and cleared by the first "thinking" or "assistant" event of the reply.
    /// </summary>
    protected bool _awaitingFirstResponse;

    // Event polling resilience
    protected int _eventCount;

    // Interrupt handling — when true, the next "error" event is a cancellation
    // artifact from the interrupted pipe read, so the UI should NOT show it.
    protected bool _wasInterrupted;
    /// <summary>
    /// Records whether IsBusy has already been raised for the current turn, so only the first
    /// thinking or assistant event sets it. The "done" event clears it.
    /// </summary>
    protected bool _wasBusy;

    // ── Commands ────────────────────────────────────────
    public SimpleCommand SendMessageCommand;
    public SimpleCommand InterruptCommand;
    public SimpleCommand ClearHistoryCommand;
    /// <summary>
    /// Set by the view and invoked after each message is added so the list can scroll. It may stay
    /// null.
    /// </summary>
    public Action? ScrollToBottomCallback;

    /// <summary>
    /// UI-thread queue used by the callback bridges and the poll timer. While it is null, callback
    /// events are dropped and dialog requests stay unanswered until their ten-minute wait ends.
    /// StartPollTimer requires it to be non-null.
    /// </summary>
    protected DispatcherQueue? _dispatcherQueue;
    /// <summary>
    /// The text of the last send. OnAgentEvent compares "user" events against it so the engine's
    /// echo of the user's own message is not shown a second time.
    /// </summary>
    protected string _lastSentText = "";
    protected string _currentModel = "";
    protected string _currentProvider = "";

    // ── Constructor ─────────────────────────────────────
    public SxEngineViewModel(INavigation navigation, ICustomEvent customEvent) {
        this.Navigation = navigation;
        this.customEvent = customEvent;
        UseLocalDispather = false;
        ChatMessages = new ObservableCollection<PowerShellChatMessage>();
        // Registers this object for the static callbacks before any engine init, so a view model
        // created later takes over the bridge.
        _instance = this;
        EngineLog($"[INIT] {GetType().Name} created");
        EngineLog($"[INIT] Log file: {SxDebugLog.GetLogPath()}");
        // Called through a virtual from the base constructor. An override therefore runs before
        // the subclass constructor body and cannot rely on fields that body sets.
        InitEngineCommands();
    }

    protected virtual void InitEngineCommands() {
        // The command parameter is ignored. The text comes from UserInput via
        // FormatOutgoingMessage.
        SendMessageCommand = new SimpleCommand(async o => await DoSendAsync());
        InterruptCommand = new SimpleCommand(o => {
            // Does nothing before init. The flag is set before sx_interrupt so that the error
            // event produced by the cancelled read is hidden in OnAgentEvent. It stays set until
            // the next "done" event.
            if (_initialized) {
                EngineLog("[INTERRUPT] User requested interrupt");
                _wasInterrupted = true;
                try {
                    ScorpioxInterop.sx_interrupt();
                    // Busy and thinking state are cleared at once rather than waiting for the
                    // engine's "done" event.
                    IsBusy = false;
                    IsThinking = false;
                    ThinkingText = string.Empty;
                    AddInfoMessage("Interrupted.");
                } catch (Exception ex) { EngineLog("[INTERRUPT] Failed: " + ex.Message); }
            }
        });
        ClearHistoryCommand = new SimpleCommand(o => {
            // Clears only the local message list and counter. The engine is not called, so its own
            // history is untouched.
            ChatMessages.Clear();
            _messageSequence = 0;
            StatusText = "Chat cleared.";
        });
    }

    // ── Virtual methods (subclass hooks) ────────────────
    protected virtual string? FormatOutgoingMessage() {
        // Null UserInput stays null and whitespace trims to empty. DoSendAsync treats both as
        // nothing to send.
        return UserInput?.Trim();
    }

    /// <summary>Called before sending a message. Return false to cancel the send.</summary>
    protected virtual bool OnBeforeSend(string text) {
        return true; // allow by default
    }

    /// <summary>Called after message is finalized and ready to send to engine.</summary>
    protected virtual void OnAfterSend(string text) { }

    // ── Shared: send message ────────────────────────────
    protected async Task DoSendAsync(string? overrideText = null, string? imagePath = null) {
        // overrideText bypasses FormatOutgoingMessage. For example, DoSendAsync("hi") sends "hi"
        // whatever is typed, and UserInput is still cleared below.
        var text = overrideText ?? FormatOutgoingMessage();
        EngineLog($"[SEND] DoSendAsync called, text='{text}', initialized={_initialized}");
        // Null or whitespace text returns before any state changes. An uninitialized engine gets
        // an info message instead of a send.
        if (string.IsNullOrWhiteSpace(text)) return;
        if (!_initialized) {
            AddInfoMessage("Engine not initialized yet.");
            return;
        }
        // Subclasses can veto here after validation. On a veto UserInput is left as typed and
        // nothing is echoed.
        if (!OnBeforeSend(text)) return;

        // Recorded before the native send so that an echoed "user" event arriving during the send
        // is already filtered.
        _lastSentText = text;
        UserInput = string.Empty;

        // The user's message is echoed locally at once, without waiting for the engine.
        ChatMessages.Add(new PowerShellChatMessage {
            Header = "You",
            Content = text,
            Icon = "\uE77B",
            IconColor = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 0, 255, 0)),
            ContentColor = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 0, 255, 0)),
            Timestamp = DateTime.Now.ToString("HH:mm:ss"),
            FontFamily = "Segoe UI",
            FontSize = 14,
            Role = "user",
            ImagePath = imagePath
        });
        ScrollToBottomCallback?.Invoke();

        IsThinking = true;
        ThinkingText = "Thinking...";

        // UTC send time, and a flag that the first response is pending. The flag is cleared by the
        // first thinking or assistant event.
        _lastSendTime = DateTime.UtcNow;
        _awaitingFirstResponse = true;

        // The native send call blocks, so it runs on a pool thread. UI changes from inside it go
        // through IOC.RunAtUI.
        await Task.Run(() => {
            try {
                EngineLog("[SEND] Calling sx_send: '" + text + "' image=" + (imagePath ?? "none"));
                int sendResult;
                if (imagePath != null) {
                    sendResult = ScorpioxInterop.sx_send_image(text, imagePath);
                    EngineLog($"[SEND] sx_send_image returned: {sendResult}");
                } else {
                    sendResult = ScorpioxInterop.sx_send(text);
                    EngineLog($"[SEND] sx_send returned: {sendResult}");
                }
                // Any nonzero return counts as failure, and the raw code appears in the message; a
                // return of 5 shows "Send failed: 5". Only the thinking indicator is reset, and
                // IsBusy is not touched.
                if (sendResult != 0) {
                    IOC.RunAtUI(() => {
                        AddErrorMessage("Send failed: " + sendResult);
                        IsThinking = false;
                    });
                }
            } catch (Exception ex) {
                EngineLog("[SEND] sx_send exception: " + ex.GetType().Name + ": " + ex.Message);
                IOC.RunAtUI(() => {
                    AddErrorMessage("Send failed: " + ex.Message);
                    IsThinking = false;
                });
            }
        });

        // Runs after the native call returns whether the send succeeded or not, because failures
        // are caught inside the pool-thread work.
        OnAfterSend(text);
    }

    // ══════════════════════════════════════════════════════════════
    // OBSERVABLE PROPERTIES
    // ══════════════════════════════════════════════════════════════

    string? _userInput;
    public string? UserInput { get => _userInput; set => Set(ref _userInput, value); }

    ObservableCollection<PowerShellChatMessage> _chatMessages;
    public ObservableCollection<PowerShellChatMessage> ChatMessages { get => _chatMessages; set => Set(ref _chatMessages, value); }

    bool _isThinking;
    public bool IsThinking {
        get => _isThinking;
        // IsNotThinking and ThinkingOpacity are computed from the same field, so their change
        // notifications are raised here.
        set { Set(ref _isThinking, value); RaisePropertyChanged(nameof(IsNotThinking)); RaisePropertyChanged(nameof(ThinkingOpacity)); }
    }
    public bool IsNotThinking => !_isThinking;
    public double ThinkingOpacity => _isThinking ? 1.0 : 0.0;

    string? _thinkingText;
    public string? ThinkingText { get => _thinkingText; set => Set(ref _thinkingText, value); }

    string? _statusText;
    public string? StatusText { get => _statusText; set => Set(ref _statusText, value); }

    string? _loadingStatusText;
    public string? LoadingStatusText { get => _loadingStatusText; set => Set(ref _loadingStatusText, value); }

    /// <summary>
    /// The overlay starts visible and covers the page. Every exit of InitializeAgentAsync, success
    /// or failure, calls SetLoading(false).
    /// </summary>
    Visibility _loadingOverlayVisibility = Visibility.Visible;
    public Visibility LoadingOverlayVisibility { get => _loadingOverlayVisibility; set => Set(ref _loadingOverlayVisibility, value); }

    /// <summary>
    /// A null status keeps the previous loading text, so SetLoading(false) hides the overlay
    /// without changing it.
    /// </summary>
    public void SetLoading(bool loading, string? status = null) {
        LoadingOverlayVisibility = loading ? Visibility.Visible : Visibility.Collapsed;
        if (status != null) LoadingStatusText = status;
    }

    bool _isAgentReady;
    public bool IsAgentReady { get => _isAgentReady; set { Set(ref _isAgentReady, value); RaisePropertyChanged(nameof(IsNotBusy)); } }

    /// <summary>
    /// Reads the plain _initialized field, which raises no notification of its own. Code that
    /// changes readiness raises IsNotBusy explicitly, as the init block does.
    /// </summary>
    public bool IsNotBusy => !IsBusy && _initialized;

    bool _isBusy;
    public bool IsBusy {
        get => _isBusy;
        // StopButtonVisibility depends on _isBusy, so it is re-raised together with IsNotBusy.
        set { Set(ref _isBusy, value); RaisePropertyChanged(nameof(IsNotBusy)); RaisePropertyChanged(nameof(StopButtonVisibility)); }
    }
    public Visibility StopButtonVisibility => _isBusy ? Visibility.Visible : Visibility.Collapsed;

    public string CurrentModel { get => _currentModel; set => Set(ref _currentModel, value); }
    public string CurrentProvider { get => _currentProvider; set => Set(ref _currentProvider, value); }

    // ── LoadAsync ───────────────────────────────────────
    public void SetDispatcherQueue(DispatcherQueue dq) { _dispatcherQueue = dq; EngineLog("[INIT] DispatcherQueue set"); }

    /// <summary>
    /// Entry point called by the page. It completes when init has finished or failed, and reports
    /// failures in chat rather than by throwing.
    /// </summary>
    public async Task LoadAsync() {
        EngineLog("[LOAD] LoadAsync called");
        await InitializeAgentAsync();
    }

    protected virtual string GetInitRepo() {
        // The default working repository is the user's profile folder. GetInitModel and
        // GetInitProvider default to empty strings, which are passed to sx_init unchanged.
        return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }

    protected virtual string GetInitModel() {
        return "";
    }

    protected virtual string GetInitProvider() {
        return "";
    }

    /// <summary>
    /// Runs on the UI thread after callback or poll setup, and only when sx_init returned 0.
    /// </summary>
    protected virtual void OnInitComplete() { }

    // ══════════════════════════════════════════════════════════════
    // SHARED INIT LOGIC
    // ══════════════════════════════════════════════════════════════

    /// <summary>Initializes native ScorpioxEng with DLL loading, host server start, and callback/poll setup.</summary>
    async Task InitializeAgentAsync() {
        EngineLog("[INIT] InitializeAgentAsync started");

        string appDir;
        // Uses the package install folder when packaged, otherwise the app base directory. The
        // native libraries are loaded from there.
        try { appDir = Windows.ApplicationModel.Package.Current.InstalledLocation.Path; }
        catch { appDir = AppContext.BaseDirectory; }
        EngineLog("[INIT] App directory: " + appDir);

        StatusText = "Loading engine...";
        SetLoading(true, "Loading engine...");

        // All engine loading and init runs on a pool thread so the UI stays responsive during the
        // blocking native calls.
        await Task.Run(async () => {
            // Explicitly load native dependencies before libsx.dll.
            string[] deps = { "libssp-0.dll", "libwinpthread-1.dll", "libcurl-x64.dll", "libsx.dll" };
            // On Windows each library is loaded by full path, dependencies before libsx.dll. On
            // other systems the list is empty and nothing is preloaded. A failed dependency is
            // only logged; a failed libsx.dll ends init.
            foreach (var dep in OperatingSystem.IsWindows() ? deps : []) {
                try {
                    System.Runtime.InteropServices.NativeLibrary.Load(System.IO.Path.Combine(appDir, dep));
                    EngineLog("[INIT] NativeLibrary.Load OK: " + dep);
                } catch (Exception loadEx) {
                    EngineLog("[INIT] NativeLibrary.Load FAILED: " + dep + " — " + loadEx.Message);
                    if (dep == "libsx.dll") {
                        IOC.RunAtUI(() => { AddErrorMessage("Failed to load " + dep + ": " + loadEx.Message); StatusText = "Load failed."; SetLoading(false); });
                        // Returns from the pool-thread lambda, so init ends with _initialized
                        // false and no engine calls are made.
                        return;
                    }
                }
            }
            string profile;
            bool useLocal;
            try {
                profile = ScorpioxProfileHelper.GetActiveProfile();
                // Local mode applies when forced, or when the active profile name is exactly
                // "local".
                useLocal = ForceLocalLlama || profile == "local";
                EngineLog($"[INIT] ForceLocalLlama={ForceLocalLlama}, activeProfile={(profile ?? "(none)")}, useLocal={useLocal}");

                // ── Llama host preload (if active profile is "local") ──
                string provider = GetInitProvider();
                if (useLocal) {
                    SetLoading(true, "Loading AI model...");
                    EngineLog("[INIT] [LLAMA] Starting llama-server...");
                    try {
                        IHttpStartServer llamaServer;
                        // Forced mode constructs the server directly. Otherwise the IOC
                        // registration is used, and a null or NoOpHttpStartServer result skips
                        // server startup.
                        if (ForceLocalLlama) {
                            // Create directly — don't depend on IOC registration
                            llamaServer = new WhisperUI.HttpStartServers.LlamaCppHttpStartServer();
                            EngineLog("[INIT] [LLAMA] Created LlamaCppHttpStartServer directly (ForceLocalLlama)");
                        } else {
                            llamaServer = IOC.Container.GetInstance<IHttpStartServer>();
                            EngineLog("[INIT] [LLAMA] IOC HttpStartServer: " + (llamaServer?.GetType().Name ?? "null"));
                        }
                        if (llamaServer != null && llamaServer is not NoOpHttpStartServer) {
                            // Once the server has started, GlobalApp.Host is read as its base URL.
                            // An empty host leaves the environment and profile unchanged.
                            await llamaServer.StartServerAsync();
                            EngineLog($"[INIT] [LLAMA] GlobalApp.Host={GlobalApp.Host ?? "null"}");
                            if (!string.IsNullOrEmpty(GlobalApp.Host)) {
                                // Set env vars via _putenv() — C library reads via getenv()
                                if (ForceLocalLlama) {
                                    // Forced mode puts the endpoint into this process's
                                    // environment, so sx_init picks it up on this run without
                                    // touching the saved profile. Otherwise the "local" profile is
                                    // rewritten below.
                                    SetEnvForC("PROVIDER", "openai");
                                    SetEnvForC("OPENAI_BASE_URL", GlobalApp.Host);
                                    SetEnvForC("OPENAI_API_KEY", "local");
                                    SetEnvForC("CLAUDE_CODE_TOKEN_SOURCE", "local");
                                    SetEnvForC("CODEX_TOKEN_SOURCE", "local");
                                    SetEnvForC("GOOGLE_TOKEN_SOURCE", "local");
                                    SetEnvForC("STREAMING", "1");
                                    EngineLog("[INIT] [LLAMA] Env vars set via _putenv: PROVIDER=openai OPENAI_BASE_URL=" + GlobalApp.Host);
                                } else {
                                    var profileMap = new Dictionary<string, string> {
                                        ["PROVIDER"] = "openai",
                                        ["OPENAI_BASE_URL"] = GlobalApp.Host!,
                                        ["OPENAI_API_KEY"] = "local"
                                    };
                                    // Non-forced mode persists the endpoint into the "local"
                                    // profile that the engine reads, rather than setting process
                                    // variables.
                                    ScorpioxProfileHelper.WriteProfile("local", profileMap);
                                    EngineLog($"[INIT] [LLAMA] Profile 'local' updated. OPENAI_BASE_URL={GlobalApp.Host}");
                                }
                            } else {
                                EngineLog("[INIT] [LLAMA] WARNING: GlobalApp.Host is empty!");
                            }
                        } else {
                            EngineLog("[INIT] [LLAMA] WARNING: HttpStartServer is NoOp — no llama-server");
                        }
                    } catch (Exception llamaEx) {
                        // A local-server failure is only logged, and init goes on to sx_init with
                        // whatever configuration is already present.
                        EngineLog($"[INIT] [LLAMA] Exception: {llamaEx.Message}");
                    }
                }

                string repo = GetInitRepo();
                string model = GetInitModel();
                SetLoading(true, "Initializing engine...");
                EngineLog($"[INIT] Calling sx_init(repo={repo}, model={model}, provider={provider})");
                // Sentinel value that is replaced only when the init task finishes first.
                int result = -999;
                try {
                    // Call sx_init with a 60-second timeout guard
                    var initTask = Task.Run(() => ScorpioxInterop.sx_init(repo, model, provider));
                    var timeoutTask = Task.Delay(60000);
                    if (await Task.WhenAny(initTask, timeoutTask) == initTask) {
                        result = initTask.Result;
                    } else {
                        EngineLog("[INIT] [TIMEOUT] sx_init did not return within 60s");
                        IOC.RunAtUI(() => {
                            AddErrorMessage("Engine initialization timed out (60s). Check provider/endpoint.");
                            StatusText = "Init timeout.";
                            SetLoading(false);
                        });
                        return;
                    }
                } catch (Exception initEx) {
                    EngineLog($"[INIT] [INIT-CRASH] sx_init threw: {initEx.Message}");
                    IOC.RunAtUI(() => {
                        AddErrorMessage("Engine crash during init: " + initEx.Message);
                        StatusText = "Init crashed.";
                        SetLoading(false);
                    });
                    return;
                }
                EngineLog($"[INIT] sx_init returned: {result}");
                // Any nonzero code is a failure; a return of 3 shows "Engine init failed (code
                // 3)." in chat.
                if (result != 0) {
                    IOC.RunAtUI(() => {
                        AddErrorMessage($"Engine init failed (code {result}).");
                        StatusText = "Init failed.";
                        SetLoading(false);
                    });
                    return;
                }

                // Set before the UI block is queued, so IsNotBusy, raised inside that block,
                // already reads true.
                _initialized = true;

                // Callback registration, readiness flags and the debug server are all set up on
                // the UI thread.
                IOC.RunAtUI(() => {
                    IsAgentReady = true;
                    RaisePropertyChanged(nameof(IsNotBusy));
                    // Try callback mode first, fall back to poll
                    try {
                        // The delegate is stored in the static field before it is passed to native
                        // code, so it stays reachable for as long as the engine may call it.
                        _nativeCallback = OnNativeEvent;
                        ScorpioxInterop.sx_set_callback(_nativeCallback);
                        // Callback mode is flagged only if sx_set_callback did not throw. Any
                        // exception, for example from a missing native export, switches to poll
                        // mode.
                        _useCallbackMode = true;
                        EngineLog("[INIT] Callback mode enabled");

                        // Register permission + askuser callbacks
                        try {
                            // A failure here is logged and callback mode is kept. Without these
                            // registrations, permission and ask-user requests have no bridge to
                            // the dialogs.
                            _permissionCallback = OnNativePermissionRequest;
                            _askUserCallback = OnNativeAskUserRequest;
                            ScorpioxInterop.sx_set_permission_callback(_permissionCallback);
                            ScorpioxInterop.sx_set_askuser_callback(_askUserCallback);
                            EngineLog("[INIT] Permission/AskUser callbacks registered");
                        } catch (Exception pex) {
                            EngineLog("[INIT] Permission/AskUser callbacks unavailable: " + pex.Message);
                        }
                    } catch (Exception ex) {
                        EngineLog("[INIT] Callback mode failed: " + ex.Message + ", using poll mode");
                        _useCallbackMode = false;
                        StartPollTimer();
                    }
                    StatusText = "Ready.";
                    EngineLog("[INIT] Init complete");
                    SetLoading(false);
                    // Start TCP debug server for external query/command when enabled in settings
                    if (AppGlobalSettings.IsDebuggerTcpEnabled) {
                        _debugTcpServer = new DebugTcpServer(19222,
                            (Func<string, int>)ScorpioxInterop.sx_send,
                            (Func<int>)ScorpioxInterop.sx_is_busy);
                        _debugTcpServer.Start();
                    }
                    EngineLog("[INIT] TCP debug server started on port 19222");
                    OnInitComplete();
                });
            } catch (Exception ex) {
                EngineLog("[INIT] Exception: " + ex.GetType().Name + ": " + ex.Message);
                IOC.RunAtUI(() => { AddErrorMessage("Init failed: " + ex.Message); StatusText = "Init failed."; SetLoading(false); });
            }
        });
    }

    // ── Event bridge (callback mode) ──

    static void OnNativeEvent(nint jsonPtr) {
        // May be called on a thread other than the UI thread. The JSON is converted to a managed
        // string here, and only that string is captured by the queued work.
        var inst = _instance;
        if (inst == null || inst._shuttingDown) return;
        string? json = ScorpioxInterop.PtrToStringUtf8(jsonPtr);
        EngineLog($"[CALLBACK] Event received ({json?.Length ?? 0} chars)");
        // The raw event is broadcast to the debug server on the calling thread, before UI
        // processing.
        if (json != null) inst._debugTcpServer?.BroadcastEvent(json);
        // _shuttingDown is checked again on the UI thread because Shutdown may run between enqueue
        // and execution.
        inst._dispatcherQueue?.TryEnqueue(() => {
            if (inst._shuttingDown) return;
            var evt = inst.ParseEvent(json);
            if (evt != null) inst.ProcessAgentEvent(evt);
        });
    }

    // ── Permission callback bridge ──

    static nint OnNativePermissionRequest(nint requestPtr) {
        try {
            // Returning zero hands native code no response, which is logged as a deny.
            if (_instance == null || _instance._shuttingDown) return nint.Zero;

            string? requestJson = ScorpioxInterop.PtrToStringUtf8(requestPtr);
            EngineLog("[PERMISSION] Request: " + requestJson);

            // Parse request
            string command = "";
            // Defaults are "" for command and "Bash" for tool when a field is missing, and also
            // when the JSON is malformed, since parse errors are swallowed.
            string tool = "Bash";
            try {
                using var doc = System.Text.Json.JsonDocument.Parse(requestJson ?? "{}");
                if (doc.RootElement.TryGetProperty("command", out var cmd))
                    command = cmd.GetString() ?? "";
                if (doc.RootElement.TryGetProperty("tool", out var t))
                    tool = t.GetString() ?? "Bash";
            } catch { }

            // Blocks the native caller's thread while the dialog runs on the UI thread. A missing
            // handler completes immediately with null.
            string? response = ShowDialogBlocking(tcs =>
            {
                var handler = _instance.ShowPermissionDialogHandler;
                if (handler == null) { tcs.TrySetResult(null!); return; }
                _instance._dispatcherQueue?.TryEnqueue(async () =>
                {
                    try { tcs.TrySetResult(await handler(command, tool)); }
                    catch (Exception ex) { EngineLog("[PERMISSION] Dialog failed: " + ex.Message); tcs.TrySetResult(null!); }
                });
            });

            EngineLog("[PERMISSION] Response: " + (response ?? "(null=deny)"));
            // A non-empty response is copied into native memory by HostStrdup and that pointer is
            // returned. Null or empty responses return zero.
            return string.IsNullOrEmpty(response) ? nint.Zero : ScorpioxInterop.HostStrdup(response);
        } catch (Exception ex) {
            EngineLog("[PERMISSION] Bridge crashed: " + ex.Message);
            return nint.Zero;
        }
    }

    /// <summary>
    /// Same blocking bridge as the permission request, but the request JSON is passed to the
    /// handler whole, without parsing.
    /// </summary>
    static nint OnNativeAskUserRequest(nint requestPtr) {
        try {
            if (_instance == null || _instance._shuttingDown) return nint.Zero;

            string? requestJson = ScorpioxInterop.PtrToStringUtf8(requestPtr);
            EngineLog($"[ASKUSER] Request ({requestJson?.Length ?? 0} chars)");

            string? response = ShowDialogBlocking(tcs =>
            {
                var handler = _instance.ShowAskUserDialogHandler;
                if (handler == null) { tcs.TrySetResult(null!); return; }
                _instance._dispatcherQueue?.TryEnqueue(async () =>
                {
                    try { tcs.TrySetResult(await handler(requestJson!)); }
                    catch (Exception ex) { EngineLog("[ASKUSER] Dialog failed: " + ex.Message); tcs.TrySetResult(null!); }
                });
            });

            EngineLog("[ASKUSER] Response: " + (response ?? "(null=cancelled)"));
            return string.IsNullOrEmpty(response) ? nint.Zero : ScorpioxInterop.HostStrdup(response);
        } catch (Exception ex) {
            EngineLog("[ASKUSER] Bridge crashed: " + ex.Message);
            return nint.Zero;
        }
    }

    /// <summary>
    /// Must not be called on the UI thread, because the handlers enqueue their dialog there and
    /// Wait would block it. RunContinuationsAsynchronously stops TrySetResult from running
    /// continuations inline on the UI thread. After 10 minutes without an answer the result is
    /// null.
    /// </summary>
    static string? ShowDialogBlocking(Action<TaskCompletionSource<string?>> handlerInvoke) {
        var tcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        handlerInvoke(tcs);
        if (!tcs.Task.Wait(TimeSpan.FromMinutes(10))) return null;
        return tcs.Task.Result;
    }

    // ── Event polling (poll mode fallback) ──

    protected void StartPollTimer() {
        if (_pollTimer != null) return;
        _pollTimer = _dispatcherQueue!.CreateTimer();
        _pollTimer.Interval = TimeSpan.FromMilliseconds(50);
        // Each tick reads at most one event, so at 50 ms the queue drains at most 20 events per
        // second.
        _pollTimer.Tick += (s, e) => {
            if (_shuttingDown || !_initialized) return;
            try {
                string? json = ScorpioxInterop.Recv();
                if (!string.IsNullOrEmpty(json)) {
                    EngineLog($"[POLL] Received ({json.Length} chars)");
                    var evt = ParseEvent(json);
                    if (evt != null) ProcessAgentEvent(evt);
                }
            } catch (Exception ex) { EngineLog("[POLL] Error: " + ex.Message); }
        };
        _pollTimer.Start();
        EngineLog("[POLL] Poll timer started (50ms)");
    }

    // ── Shared event parsing ──

    protected AgentEventDto? ParseEvent(string? json) {
        // Null or empty input gives null. Missing "type" or "content" fields give null members.
        // Malformed JSON, a non-object root or a non-string field throws and is caught below, also
        // giving null.
        if (string.IsNullOrEmpty(json)) return null;
        try {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            var root = doc.RootElement;
            return new AgentEventDto {
                Type = root.TryGetProperty("type", out var t) ? t.GetString() : null,
                Content = root.TryGetProperty("content", out var c) ? c.GetString() : null
            };
        } catch (Exception ex) {
            // Only the first 100 characters of the bad JSON are logged.
            EngineLog("[PARSE] JSON parse failed: " + ex.Message + " for: " + json.Substring(0, Math.Min(100, json.Length)));
            return null;
        }
    }

    // ── Shared event dispatch ──

    private void ProcessAgentEvent(AgentEventDto evt) {
        _eventCount++;
        EngineLog($"[EVENT] #{_eventCount} type={evt.Type} content_len={evt.Content?.Length ?? 0}");

        // The content of a status event is itself JSON and must hold model, provider and a boolean
        // busy. Content {"model":"m","provider":"p","busy":false} sets StatusText to "m · p". If
        // any of the three fields is missing, nothing is updated.
        if (evt.Type == "status") {
            try {
                using var doc = System.Text.Json.JsonDocument.Parse(evt.Content!);
                var status = doc.RootElement;
                var model = status.GetProperty("model").GetString() ?? "?";
                var provider = status.GetProperty("provider").GetString() ?? "?";
                bool busy = status.GetProperty("busy").GetBoolean();
                CurrentModel = model;
                CurrentProvider = provider;
                StatusText = model + " · " + provider;
                OnStatusEvent(status);
            } catch (Exception ex) { EngineLog("[STATUS] Parse error: " + ex.Message); }
        } else if (evt.Type == "done") {
            // Ends the turn: clears the busy and thinking state and the interrupt suppression, so
            // later error events show again.
            EngineLog("[EVENT] Turn complete (done)");
            _wasBusy = false;
            IsBusy = false;
            IsThinking = false;
            _wasInterrupted = false;
            OnTurnComplete();
        } else if (evt.Type == "clear") {
            EngineLog("[EVENT] Clear event received");
            ChatMessages.Clear();
            IsThinking = false;
            IsBusy = false;
            OnClearEvent();
        } else {
            // Every other type, including "error", goes to the overridable per-event handler.
            OnAgentEvent(evt);
        }
    }

    // ── Virtual event hooks ──

    protected virtual void OnStatusEvent(System.Text.Json.JsonElement status) { }

    /// <summary>
    /// Bash events are dropped by default. Errors are hidden while an interrupt is pending, and
    /// each remaining type either updates state or adds a bubble.
    /// </summary>
    protected virtual void OnAgentEvent(AgentEventDto evt) {
        // Silently handle bash_start/bash_output/bash_done — subclasses can override to show stdout
        if (evt.Type == "bash_start" || evt.Type == "bash_output" || evt.Type == "bash_done") return;

        // Skip cancellation error artifacts from interrupted pipe read
        if (evt.Type == "error" && _wasInterrupted) return;

        // Add event as chat message
        if (evt.Type == "user") {
            // User voice callback — display as a callback message
            if (evt.Content != null && evt.Content != _lastSentText) {
                // Shown as a "Callback" only when it differs from the last sent text. Sending "hi"
                // and receiving a user event "hi" adds nothing.
                ChatMessages.Add(new PowerShellChatMessage {
                    Header = "Callback",
                    Content = evt.Content,
                    Icon = "\uE823",
                    IconColor = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 0xDD, 0x88, 0xFF)),
                    ContentColor = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 0xDD, 0x88, 0xFF)),
                    Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                    FontFamily = "Segoe UI",
                    FontSize = 14,
                    Role = "user"
                });
                ScrollToBottomCallback?.Invoke();
            }
        } else if (evt.Type == "thinking") {
            // The first thinking or assistant event of a turn ends the wait for a response and
            // raises IsBusy once, through _wasBusy.
            _awaitingFirstResponse = false;
            if (!_wasBusy) { _wasBusy = true; IsBusy = true; }
            IsThinking = true;
            ThinkingText = "Thinking...";
            // Don't add a "Thinking" message to chat — the ThinkingIndicatorBar handles it
        } else if (evt.Type == "assistant") {
            _awaitingFirstResponse = false;
            if (!_wasBusy) { _wasBusy = true; IsBusy = true; }
            // An assistant reply hides the thinking indicator before its bubble is added.
            IsThinking = false;
            var msg = CreateMessageBubble(evt);
            if (msg != null) { ChatMessages.Add(msg); ScrollToBottomCallback?.Invoke(); }
        } else {
            // Any other type is rendered by the factory. An override that returns null skips the
            // bubble.
            var msg = CreateMessageBubble(evt);
            if (msg != null) { ChatMessages.Add(msg); ScrollToBottomCallback?.Invoke(); }
        }
    }

    protected virtual void OnTurnComplete() { }

    protected virtual void OnClearEvent() { }

    // ── Message bubble factory ──

    protected virtual PowerShellChatMessage? CreateMessageBubble(AgentEventDto evt) {
        // Defaults cover unknown types. "tool_use" becomes header "Tool", an unmatched type such
        // as "foo" keeps the header "foo" with gray styling, and a null type shows "Event".
        string header = evt.Type ?? "Event";
        string icon = "\uE946";
        Microsoft.UI.Xaml.Media.Brush iconColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
        Microsoft.UI.Xaml.Media.Brush contentColor = new SolidColorBrush(Microsoft.UI.Colors.LightGray);
        string fontFamily = "Segoe UI";
        int fontSize = 14;

        switch (evt.Type) {
            case "assistant":
                header = "Assistant"; icon = "\uE8D4";
                iconColor = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 88, 166, 255));
                contentColor = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 88, 166, 255));
                break;
            case "tool_use":
                header = "Tool"; icon = "\uE90F";
                iconColor = new SolidColorBrush(Microsoft.UI.Colors.Orange);
                contentColor = new SolidColorBrush(Microsoft.UI.Colors.LightGray);
                fontFamily = "Cascadia Mono"; fontSize = 12;
                break;
            case "tool_result":
                header = "Result"; icon = "\uE8A7";
                iconColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
                contentColor = new SolidColorBrush(Microsoft.UI.Colors.LightGray);
                fontFamily = "Cascadia Mono"; fontSize = 12;
                break;
            case "error":
                header = "Error"; icon = "\uE783";
                iconColor = new SolidColorBrush(Microsoft.UI.Colors.Red);
                contentColor = new SolidColorBrush(Microsoft.UI.Colors.OrangeRed);
                break;
            case "info":
                header = "Info"; icon = "\uE946";
                iconColor = new SolidColorBrush(Microsoft.UI.Colors.CornflowerBlue);
                contentColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
                break;
        }

        // Role carries the raw event type, which may be null. Null content becomes an empty
        // string.
        return new PowerShellChatMessage {
            Header = header, Content = evt.Content ?? string.Empty, Icon = icon,
            IconColor = iconColor, ContentColor = contentColor,
            FontFamily = fontFamily, FontSize = fontSize,
            Timestamp = DateTime.Now.ToString("HH:mm:ss"), Role = evt.Type
        };
    }

    // ── Chat history ──
    public void AddInfoMessage(string text) {
        // Callers running on pool threads reach this method and AddErrorMessage through
        // IOC.RunAtUI, so the bound collection is changed on the UI thread.
        ChatMessages.Add(new PowerShellChatMessage {
            Header = "System", Content = text, Icon = "\uE946",
            IconColor = new SolidColorBrush(Microsoft.UI.Colors.CornflowerBlue),
            ContentColor = new SolidColorBrush(Microsoft.UI.Colors.Gray),
            Timestamp = DateTime.Now.ToString("HH:mm:ss"), Role = "info"
        });
        ScrollToBottomCallback?.Invoke();
    }

    public void AddErrorMessage(string text) {
        ChatMessages.Add(new PowerShellChatMessage {
            Header = "Error", Content = text, Icon = "\uE783",
            IconColor = new SolidColorBrush(Microsoft.UI.Colors.Red),
            ContentColor = new SolidColorBrush(Microsoft.UI.Colors.OrangeRed),
            Timestamp = DateTime.Now.ToString("HH:mm:ss"), Role = "error"
        });
        ScrollToBottomCallback?.Invoke();
    }

    // ══════════════════════════════════════════════════════════════
    // SHUTDOWN
    // ══════════════════════════════════════════════════════════════

    public virtual void Shutdown() {
        EngineLog("[SHUTDOWN] Shutdown called");
        // Set first so that callbacks and poll ticks arriving during shutdown return without
        // touching state.
        _shuttingDown = true;
        _debugTcpServer?.Stop();
        _debugTcpServer = null;
        IsThinking = false;
        // The poll timer is stopped before sx_shutdown, so Recv is not called on a stopped engine.
        if (_pollTimer != null) { _pollTimer.Stop(); _pollTimer = null; }
        if (_initialized) {
            try {
                EngineLog("[SHUTDOWN] Calling sx_shutdown");
                // Called only when init succeeded. An error is logged and the rest of the teardown
                // still runs.
                ScorpioxInterop.sx_shutdown();
            } catch (Exception ex) { EngineLog("[SHUTDOWN] sx_shutdown error: " + ex.Message); }
        }
        _initialized = false;
        IsAgentReady = false;
        StatusText = "Stopped.";
        // Clearing the instance makes any later native callback return at once, with zero for the
        // request bridges.
        _instance = null;
        EngineLog("[SHUTDOWN] Complete");
    }
}
}
