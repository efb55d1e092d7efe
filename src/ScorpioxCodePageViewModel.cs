/*
 * Drives a chat page over a native agent engine reached through ScorpioxInterop. The native
 * libraries are loaded and sx_init runs off the UI thread; the engine then delivers events through
 * a registered callback or, if registering throws, through a 50 ms poll timer. Each event is
 * parsed into a type and content and handled on the dispatcher queue: status events refresh the
 * info box and the token, rate-limit and cache dashboards, and other types become chat bubbles or
 * switch the busy and thinking state. Sends go to sx_send or sx_send_image on a worker task, and
 * slash commands go to sx_slashcmd_exec. The native side also asks for tool permissions and user
 * answers, blocking its thread until a dialog supplied by the page replies. SetDispatcherQueue
 * must run before events arrive, and Shutdown ends the session.
 */
using bosxixi.Toolkit14;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace WhisperUI
{
    public class ScorpioxCodePageViewModel : ViewModelBase
    {
        readonly bosxixi.Toolkit14.ICustomEvent customEvent = null;
        private bool _shuttingDown;
        private bool _initialized;
        private int _messageSequence; // Counter for unique message order
        private static ScorpioxInterop.SxEventCallback _nativeCallback; // prevent GC
        private static ScorpioxInterop.SxRequestCallback _permissionCallback; // prevent GC
        private static ScorpioxInterop.SxRequestCallback _askUserCallback; // prevent GC
        /// <summary>
        /// The native callbacks are static, so they reach the view model through this field. The
        /// constructor sets it and Shutdown clears it, so the most recently constructed instance
        /// gets every event.
        /// </summary>
        private static ScorpioxCodePageViewModel _instance; // for static callback
        private bool _useCallbackMode; // true = callbacks, false = polling
        private DebugTcpServer _debugTcpServer;
        private Microsoft.UI.Dispatching.DispatcherQueueTimer _pollTimer;
        private DateTime _lastSendTime; // when we sent the message
        private bool _awaitingFirstResponse; // true until first event received
        private int _eventCount;
        private bool _wasInterrupted; // true after user presses stop
        private bool _wasBusy; // true while the engine is working on a turn
        // Elapsed timer state
        private bool _elapsedTimerRunning;
        /// <summary>
        /// All event handling and the poll timer run on this queue. It is supplied by the page, and
        /// events that arrive while it is null are dropped.
        /// </summary>
        private Microsoft.UI.Dispatching.DispatcherQueue _dispatcherQueue;

        // --- Model setting (persisted) ---
        private const string SETTING_MODEL = "ScorpioxModel";
        /// <summary>
        /// The positions 0 to 2 are the indexes that ModelIndex, the settings store and the model
        /// sync in the status handler use. The name at an index is what sx_init and sx_set_model
        /// receive.
        /// </summary>
        private static readonly string[] ModelNames = new[] { "opus", "sonnet", "haiku" };
        private int _modelIndex;

        public SimpleCommand SetModelCommand;
        public SimpleCommand ToggleInfoBoxCommand; // toggle Scorpiox info box

        // --- Info box state ---
        private bool _isInfoBoxVisible = true;
        /// <summary>
        /// Placeholder texts shown in the info box until the first status event replaces them.
        /// </summary>
        private string _currentCwd = "";
        private string _sessionName = "";
        private string _safeModeIcon = "⚡";
        private string _infoMemLine = "MEM: — MB  CPU: —%";
        private string _infoProcLine = "PRC: —  FDs: —";
        private string _gitBranch = "";

        // --- Config state (shared with dashboard) ---
        private string _configProvider = ""; // "" = anthropic
        private bool _configTools = true;
        private bool _configThinking = true;

        public SimpleCommand ChangeCwdCommand;
        /// <summary>
        /// The last non-zero token total seen. Rows rotate only when a new non-zero total differs
        /// from it.
        /// </summary>
        private int _lastTotal; // for row rotation tracking

        // --- Dashboard token state (two-row display) ---
        private string _tokTotal = "";
        private string _tokIn = "";
        private string _tokOut = "";
        private string _tokCacheR = "";
        private string _tokCacheW = "";
        private string _tokCurrentLine = "";
        private string _tokRow1 = ""; // line above current
        private string _tokRow0 = ""; // oldest line

        // --- Dashboard rate limit state ---
        private string _rlLine = "";
        /// <summary>
        /// Both rate-limit brushes start with the same green used for usage under 50%.
        /// </summary>
        private SolidColorBrush _rl5hBrush = new(ColorHelper.FromArgb(255, 68, 204, 68));
        private string _rl5hText = "";
        private string _rl7dText = "";
        private SolidColorBrush _rl7dBrush = new(ColorHelper.FromArgb(255, 68, 204, 68));
        private string _contextLine = "";
        private string _cbLine = ""; // compressor line
        private string _cacheTimer = ""; // countdown timer
        /// <summary>
        /// Starts with the same bright green as a cache timer above three minutes.
        /// </summary>
        private SolidColorBrush _cacheTimerBrush = new(ColorHelper.FromArgb(255, 0, 255, 0));

        // --- Profile state ---
        private string _activeProfile = "";
        /// <summary>
        /// Filled in place by RefreshProfileList, so bindings keep the same collection instance.
        /// </summary>
        private ObservableCollection<string> _profileNames = new();
        public SimpleCommand SetProfileCommand;

        // --- Image attachment state ---
        private string _pendingImagePath;

        // --- Slash command state ---
        private ObservableCollection<SlashCommandItem> _slashCommands = new();
        private bool _isSlashMenuOpen;

        public SimpleCommand SendMessageCommand;
        public SimpleCommand InterruptCommand;
        public SimpleCommand ClearHistoryCommand;
        public SimpleCommand ClearImageCommand;
        public System.Action ScrollToBottomCallback; // set from Page.xaml.cs
        public System.Action ShowResumePickerCallback; // set from Page.xaml.cs
        public INavigation Navigation { get; }

        // Delegates set from Page.xaml.cs — called when native code requests permission/askuser
        public Func<string, string, Task<string>> ShowPermissionDialogHandler { get; set; }
        public Func<string, Task<string>> ShowAskUserDialogHandler { get; set; }

        // --- Observable collections ---
        private ObservableCollection<PowerShellChatMessage> _chatMessages;
        private bool _isThinking;
        private Microsoft.UI.Xaml.Visibility _loadingOverlayVisibility;
        private bool _isAgentReady;
        private bool _isBusy;
        private string _lastSentText = "";

        [DllImport("kernel32.dll", SetLastError = false)]
        private static extern uint GetEnvironmentVariableA(string name, StringBuilder buffer, uint size);

        /// <summary>
        /// The model index is loaded before InitCommands, and the command fields stay null until
        /// this constructor has finished.
        /// </summary>
        public ScorpioxCodePageViewModel(INavigation navigation, bosxixi.Toolkit14.ICustomEvent customEvent)
        {
            Navigation = navigation;
            this.customEvent = customEvent;
            this.UseLocalDispather = false;
            ChatMessages = new ObservableCollection<PowerShellChatMessage>();
            // Set before anything else that could trigger a native callback, which needs this
            // reference.
            _instance = this;

            _modelIndex = LoadModelSetting();
            SxDebugLog.Log("INIT", "ScorpioxCodePageViewModel created");
            SxDebugLog.Log("INIT", "Log file: " + SxDebugLog.GetLogPath());
            InitCommands();
        }

        #region Model Settings Property

        /// <summary>
        /// Values outside 0 to 2, or equal to the current index, are ignored. An accepted value is
        /// saved, sent to the engine once it is initialized, and the name and flag properties are
        /// raised.
        /// </summary>
        public int ModelIndex
        {
            get => _modelIndex;
            set
            {
                if (value >= 0 && value <= 2 && value != _modelIndex)
                {
                    _modelIndex = value;
                    SaveModelSetting(value);
                    RaisePropertyChanged(nameof(ModelIndex));
                    SxDebugLog.Log("SETTINGS", $"Model changed to: {ModelNames[value]}");

                    // Before sx_init has succeeded, the engine is not told. The saved index is
                    // what sx_init receives later.
                    if (_initialized)
                    {
                        try { ScorpioxInterop.sx_set_model(ModelNames[value]); }
                        catch { }
                    }

                    RaisePropertyChanged(nameof(CurrentModelName));
                    RaisePropertyChanged(nameof(ConfigLine));
                    RaisePropertyChanged(nameof(IsOpus));
                    RaisePropertyChanged(nameof(IsSonnet));
                    RaisePropertyChanged(nameof(IsHaiku));
                }
            }
        }

        /// <summary>
        /// Capitalises the first letter of the stored name, so index 1 gives "Sonnet".
        /// </summary>
        public string CurrentModelName => ModelNames[_modelIndex].Substring(0, 1).ToUpper() + ModelNames[_modelIndex].Substring(1);

        public bool IsOpus => _modelIndex == 0;
        public bool IsSonnet => _modelIndex == 1;
        public bool IsHaiku => _modelIndex == 2;

        #endregion

        #region Info Box Properties

        public bool IsInfoBoxVisible
        {
            get => _isInfoBoxVisible;
            set => Set(nameof(IsInfoBoxVisible), ref _isInfoBoxVisible, value);
        }

        public string CurrentCwd
        {
            get => _currentCwd;
            set => Set(nameof(CurrentCwd), ref _currentCwd, value);
        }

        public string SessionName
        {
            get => _sessionName;
            set => Set(nameof(SessionName), ref _sessionName, value);
        }

        public string SafeModeIcon
        {
            get => _safeModeIcon;
            set => Set(nameof(SafeModeIcon), ref _safeModeIcon, value);
        }

        public string InfoMemLine
        {
            get => _infoMemLine;
            set => Set(nameof(InfoMemLine), ref _infoMemLine, value);
        }

        public string InfoProcLine
        {
            get => _infoProcLine;
            set => Set(nameof(InfoProcLine), ref _infoProcLine, value);
        }

        public string GitBranch
        {
            get => _gitBranch;
            // GitBranchDisplay is computed from the branch, so it is raised here as well.
            set { Set(nameof(GitBranch), ref _gitBranch, value); RaisePropertyChanged(nameof(GitBranchDisplay)); }
        }

        /// <summary>
        /// A prefix is added only when a branch is known, so an empty branch shows nothing.
        /// </summary>
        public string GitBranchDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(_gitBranch))
                    return "🌿 " + _gitBranch;
                return "";
            }
        }

        /// <summary>
        /// With index 1, no provider and both flags on, this reads "Sonnet · — · tools:on ·
        /// thinking:on".
        /// </summary>
        public string ConfigLine => $"{CurrentModelName} · {(!string.IsNullOrEmpty(_configProvider) ? _configProvider : "—")} · tools:{(_configTools ? "on" : "off")} · thinking:{(_configThinking ? "on" : "off")}";

        // --- Dashboard token properties ---
        public string TokTotal { get => _tokTotal; set => Set(ref _tokTotal, value); }
        public string TokIn { get => _tokIn; set => Set(ref _tokIn, value); }
        public string TokOut { get => _tokOut; set => Set(ref _tokOut, value); }
        public string TokCacheR { get => _tokCacheR; set => Set(ref _tokCacheR, value); }
        public string TokCacheW { get => _tokCacheW; set => Set(ref _tokCacheW, value); }
        public string TokCurrentLine { get => _tokCurrentLine; set => Set(ref _tokCurrentLine, value); }
        public string TokRow1 { get => _tokRow1; set => Set(ref _tokRow1, value); }
        public string TokRow0 { get => _tokRow0; set => Set(ref _tokRow0, value); }
        public string RlLine { get => _rlLine; set => Set(ref _rlLine, value); }
        public SolidColorBrush Rl5hBrush { get => _rl5hBrush; set => Set(ref _rl5hBrush, value); }
        public string Rl5hText { get => _rl5hText; set => Set(ref _rl5hText, value); }
        public string Rl7dText { get => _rl7dText; set => Set(ref _rl7dText, value); }
        public SolidColorBrush Rl7dBrush { get => _rl7dBrush; set => Set(ref _rl7dBrush, value); }
        public string ContextLine { get => _contextLine; set => Set(ref _contextLine, value); }
        public string CbLine { get => _cbLine; set => Set(ref _cbLine, value); }
        public string CacheTimer { get => _cacheTimer; set => Set(ref _cacheTimer, value); }
        public SolidColorBrush CacheTimerBrush { get => _cacheTimerBrush; set => Set(ref _cacheTimerBrush, value); }

        #endregion

        #region Profile Properties

        public string ActiveProfile
        {
            get => _activeProfile;
            set
            {
                // ProfileBadge and HasActiveProfile are computed from the name and are raised with
                // it.
                Set(ref _activeProfile, value);
                RaisePropertyChanged(nameof(ProfileBadge));
                RaisePropertyChanged(nameof(HasActiveProfile));
            }
        }

        public string ProfileBadge
        {
            get
            {
                if (!string.IsNullOrEmpty(_activeProfile))
                    return _activeProfile;
                return "";
            }
        }

        public bool HasActiveProfile => !string.IsNullOrEmpty(_activeProfile);

        public ObservableCollection<string> ProfileNames => _profileNames;

        /// <summary>
        /// Expects a JSON array of objects with a "name", such as [{"name":"local"}]. Entries with
        /// an empty name are skipped.
        /// </summary>
        public void RefreshProfileList()
        {
            try
            {
                var ptr = ScorpioxInterop.sx_profile_list();
                if (ptr == IntPtr.Zero)
                {
                    return;
                }
                // The text is copied into a managed string before sx_free releases the native
                // buffer.
                var json = ScorpioxInterop.PtrToStringUtf8(ptr);
                ScorpioxInterop.sx_free(ptr);
                if (string.IsNullOrEmpty(json)) return;

                using var doc = JsonDocument.Parse(json);
                // Names are gathered first and the collection is rebuilt only after the whole
                // array parsed. An item without "name" throws, and the old list stays as it was.
                var names = new List<string>();
                foreach (var item in doc.RootElement.EnumerateArray())
                {
                    var name = item.GetProperty("name").GetString();
                    if (!string.IsNullOrEmpty(name)) names.Add(name);
                }
                _profileNames.Clear();
                foreach (var n in names) _profileNames.Add(n);
            }
            catch { }
        }

        /// <summary>
        /// A null pointer or any failure leaves the active profile empty, which hides the badge.
        /// </summary>
        public void RefreshActiveProfile()
        {
            try
            {
                var ptr = ScorpioxInterop.sx_profile_active();
                if (ptr == IntPtr.Zero) { ActiveProfile = ""; return; }
                var name = ScorpioxInterop.PtrToStringUtf8(ptr);
                ScorpioxInterop.sx_free(ptr);
                ActiveProfile = name ?? "";
            }
            catch
            {
                ActiveProfile = "";
            }
        }

        #endregion

        #region Slash Command Properties

        public ObservableCollection<SlashCommandItem> SlashCommands { get => _slashCommands; set => Set(ref _slashCommands, value); }
        public bool IsSlashMenuOpen
        {
            get => _isSlashMenuOpen;
            set { Set(ref _isSlashMenuOpen, value); RaisePropertyChanged(nameof(SlashMenuVisibility)); }
        }
        public Microsoft.UI.Xaml.Visibility SlashMenuVisibility => _isSlashMenuOpen ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Only text starting with "/" opens the menu. "/co" looks up suggestions for "co".
        /// </summary>
        public void OnUserInputChanged(string text)
        {
            if (text != null && text.StartsWith("/"))
            {
                var prefix = text.Substring(1);
                UpdateSlashSuggestions(prefix);
                // The menu opens only when there is at least one suggestion.
                IsSlashMenuOpen = SlashCommands.Count > 0;
            }
            else
            {
                IsSlashMenuOpen = false;
            }
        }

        private void UpdateSlashSuggestions(string prefix)
        {
            try
            {
                // A bare "/" asks for the full command list. Any other prefix asks for
                // suggestions.
                var ptr = string.IsNullOrEmpty(prefix) ? ScorpioxInterop.sx_slashcmd_list() : ScorpioxInterop.sx_slashcmd_suggest(prefix);
                // With no pointer or an empty reply, the previous SlashCommands stay, and the
                // caller decides the menu state from them.
                if (ptr == IntPtr.Zero) { return; }

                var json = ScorpioxInterop.PtrToStringUtf8(ptr);
                ScorpioxInterop.sx_free(ptr);
                if (string.IsNullOrEmpty(json)) { return; }

                var items = new ObservableCollection<SlashCommandItem>();
                using var doc = JsonDocument.Parse(json);
                foreach (var el in doc.RootElement.EnumerateArray())
                {
                    // A missing name or description becomes "".
                    var name = el.TryGetProperty("name", out var n) ? n.GetString() : "";
                    var desc = el.TryGetProperty("description", out var d) ? d.GetString() : "";
                    items.Add(new SlashCommandItem { Name = name, Description = desc });
                }
                // The whole collection is replaced, and the setter raises the property so the list
                // rebinds.
                SlashCommands = items;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("SLASH", "Error: " + ex.Message);
            }
        }

        /// <summary>
        /// The menu is closed and the input cleared before the engine runs the command. The return
        /// code is only logged.
        /// </summary>
        public void ExecuteSlashCommand(string command)
        {
            SxDebugLog.Log("SLASH", "Executing: " + command);
            IsSlashMenuOpen = false;
            UserInput = string.Empty;
            try
            {
                var rc = ScorpioxInterop.sx_slashcmd_exec(command);
                SxDebugLog.Log("SLASH", $"sx_slashcmd_exec returned: {rc}");
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("SLASH", "Exec error: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the first suggestion and adds a space, so arguments can be typed straight after
        /// it.
        /// </summary>
        public void ExecuteSlashAutocomplete()
        {
            if (SlashCommands.Count > 0)
            {
                UserInput = SlashCommands[0].Name + " ";
                IsSlashMenuOpen = false;
                SxDebugLog.Log("SLASH", "Autocomplete: " + UserInput);
            }
        }

        #endregion

        #region Image Attachment

        /// <summary>Attached image path for next message (null = no image).</summary>
        public string PendingImagePath
        {
            get => _pendingImagePath;
            set
            {
                // HasPendingImage, PendingImageName, ImagePreviewVisibility and
                // PendingImagePreview are all derived from the path, so each is raised when it
                // changes.
                Set(ref _pendingImagePath, value);
                RaisePropertyChanged(nameof(HasPendingImage));
                RaisePropertyChanged(nameof(PendingImageName));
                RaisePropertyChanged(nameof(ImagePreviewVisibility));
                RaisePropertyChanged(nameof(PendingImagePreview));
            }
        }

        public bool HasPendingImage => !string.IsNullOrEmpty(_pendingImagePath);
        public string PendingImageName => HasPendingImage ? System.IO.Path.GetFileName(_pendingImagePath) : "";
        public Microsoft.UI.Xaml.Visibility ImagePreviewVisibility =>
            HasPendingImage ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// A new bitmap is built on every read. A path that cannot be made into a Uri gives null,
        /// so no preview is shown.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage PendingImagePreview
        {
            get
            {
                if (string.IsNullOrEmpty(_pendingImagePath)) { return null; }
                try { return new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new System.Uri(_pendingImagePath)); }
                catch { return null; }
            }
        }

        /// <summary>Set pending image path (called from UI file picker).</summary>
        public void AttachImage(string path)
        {
            PendingImagePath = path;
            SxDebugLog.Log("IMAGE", "Image attached: " + path);
        }

        /// <summary>Clear pending image.</summary>
        public void ClearImage()
        {
            // Logs only when an image was attached, but always clears the path.
            if (_pendingImagePath != null) SxDebugLog.Log("IMAGE", "Image cleared: " + _pendingImagePath);
            PendingImagePath = null;
        }

        public string DebugLogPath => SxDebugLog.GetLogPath();

        #endregion

        #region Model Setting Persistence

        /// <summary>
        /// Returns the saved index only if it is an int from 0 to 2. A missing, mistyped or failing
        /// setting gives 0.
        /// </summary>
        private int LoadModelSetting()
        {
            try
            {
                var localSettings = Windows.Storage.ApplicationData.Current.LocalSettings;
                if (localSettings.Values.TryGetValue(SETTING_MODEL, out object value) && value is int savedIndex)
                {
                    if (savedIndex >= 0 && savedIndex <= 2)
                        return savedIndex;
                }
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("SETTINGS", $"Failed to load model: {ex.Message}");
            }
            return 0;
        }

        private void SaveModelSetting(int index)
        {
            try
            {
                var localSettings = Windows.Storage.ApplicationData.Current.LocalSettings;
                localSettings.Values[SETTING_MODEL] = index;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("SETTINGS", $"Failed to save model: {ex.Message}");
            }
        }

        #endregion

        #region Init Commands

        private void InitCommands()
        {
            // Takes the index as text, such as "1". The ModelIndex setter then rejects values
            // outside 0 to 2.
            SetModelCommand = new SimpleCommand((p) =>
            {
                var name = p as string;
                if (name != null && int.TryParse(name, out int idx))
                    ModelIndex = idx;
            });

            // "off" becomes "profile off" and any other name "profile <name>". The badge is
            // refreshed afterwards, and failures are ignored.
            SetProfileCommand = new SimpleCommand((p) =>
            {
                var name = p as string;
                if (name != null)
                {
                    try { ScorpioxInterop.sx_slashcmd_exec(name == "off" ? "profile off" : $"profile {name}"); RefreshActiveProfile(); }
                    catch { }
                }
            });

            ToggleInfoBoxCommand = new SimpleCommand((_) =>
            {
                IsInfoBoxVisible = !IsInfoBoxVisible;
            });

            // The picker is tied to the main window handle, as desktop pickers require. CurrentCwd
            // changes only when sx_chdir returns 0.
            ChangeCwdCommand = new SimpleCommand(async (_) =>
            {
                try
                {
                    var folderPicker = new Windows.Storage.Pickers.FolderPicker();
                    folderPicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
                    folderPicker.FileTypeFilter.Add("*");
                    var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                    WinRT.Interop.InitializeWithWindow.Initialize(folderPicker, hwnd);
                    var folder = await folderPicker.PickSingleFolderAsync();
                    if (folder != null)
                    {
                        int rc = ScorpioxInterop.sx_chdir(folder.Path);
                        SxDebugLog.Log("CWD", $"sx_chdir({folder.Path}) = {rc}");
                        if (rc == 0)
                        {
                            CurrentCwd = folder.Path;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SxDebugLog.Log("CWD", $"Folder picker failed: {ex.Message}");
                }
            });

            // Steps in order: leave on empty input, hand off slash commands, check that the engine
            // is ready, show the user's bubble, then send on a worker task.
            SendMessageCommand = new SimpleCommand(async (_) =>
            {
                SxDebugLog.Log("SEND", $"SendMessage called, UserInput='{UserInput}', initialized={_initialized}");

                // Returns only when there is no text and no image. Whitespace-only text passes, is
                // trimmed to "", and is sent as an empty message.
                if (string.IsNullOrEmpty(UserInput) && !HasPendingImage)
                {
                    return;
                }

                var trimmed = UserInput.Trim();

                // Intercept slash commands before passing to native agent
                if (trimmed.StartsWith("/"))
                {
                    SxDebugLog.Log("SLASH", "Intercepted slash command: " + trimmed);
                    UserInput = string.Empty;
                    IsSlashMenuOpen = false;
                    // Slash commands are handled before the _initialized check, so they reach the
                    // resume picker or sx_slashcmd_exec even while the engine is not ready.
                    if (trimmed == "/resume" || trimmed == "/r")
                    {
                        SxDebugLog.Log("SLASH", "Opening resume session picker");
                        ShowResumePickerCallback?.Invoke();
                    }
                    else
                    {
                        try { var rc = ScorpioxInterop.sx_slashcmd_exec(trimmed); SxDebugLog.Log("SLASH", $"sx_slashcmd_exec returned: {rc}"); }
                        catch (Exception ex2) { SxDebugLog.Log("SLASH", "Exec error: " + ex2.Message); }
                    }
                    return;
                }

                if (!_initialized)
                {
                    AddInfoMessage(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_NotInitialized));
                    return;
                }

                var text = UserInput.Trim();
                // Kept so that a later "user" event echoing the same text is not shown a second
                // time.
                _lastSentText = text;
                // The path is captured before ClearImage, so the picture goes with this message
                // and not with the next one.
                var imagePath = HasPendingImage ? PendingImagePath : null;

                // Clear image state after capturing
                if (imagePath != null)
                {
                    SxDebugLog.Log("SEND", "Image attached to message: " + imagePath);
                    ClearImage();
                }

                UserInput = string.Empty;

                ChatMessages.Add(new PowerShellChatMessage
                {
                    Header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderYou),
                    Content = text,
                    Icon = "\uE77B",
                    IconColor = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 255, 0)),
                    ContentColor = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 255, 0)),
                    Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                    FontFamily = "Segoe UI",
                    FontSize = 14,
                    Role = "user",
                    ImagePath = imagePath
                });

                ScrollToBottomCallback?.Invoke();

                IsThinking = true;
                ThinkingText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Thinking);
                // This start time is used both for the first-response delay and for the seconds
                // shown by the elapsed timer.
                _lastSendTime = DateTime.UtcNow;
                _awaitingFirstResponse = true;

                // The native send runs on a worker thread. UI changes from inside go through
                // IOC.RunAtUI.
                await Task.Run(() =>
                {
                    try
                    {
                        SxDebugLog.Log("SEND", $"Calling sx_send: '{text}' image={imagePath ?? "none"}");
                        int rc;
                        if (imagePath != null)
                        {
                            rc = ScorpioxInterop.sx_send_image(text, imagePath);
                            SxDebugLog.Log("SEND", $"sx_send_image returned: {rc}");
                        }
                        else
                        {
                            rc = ScorpioxInterop.sx_send(text);
                            SxDebugLog.Log("SEND", $"sx_send returned: {rc}");
                        }
                        SxDebugLog.Log("SEND", $"sx_send returned: {rc}");
                        // Only a failure resets IsThinking here. On success, incoming events drive
                        // the busy and thinking state.
                        if (rc != 0)
                        {
                            IOC.RunAtUI(() =>
                            {
                                AddErrorMessage(string.Format(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_SendFailed), rc));
                                IsThinking = false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        SxDebugLog.Log("SEND", $"sx_send exception: {ex.GetType().Name}: {ex.Message}");
                        IOC.RunAtUI(() =>
                        {
                            AddErrorMessage(string.Format(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_SendFailed), ex.Message));
                            IsThinking = false;
                        });
                    }
                });
            });

            // Does nothing before initialization. The interrupted flag stays set until the next
            // "done" event clears it.
            InterruptCommand = new SimpleCommand((_) =>
            {
                if (_initialized)
                {
                    SxDebugLog.Log("INTERRUPT", "User requested interrupt");
                    _wasInterrupted = true; // suppress subsequent error/result events
                    try
                    {
                        ScorpioxInterop.sx_interrupt();
                        // Optimistically reset UI; backend will send actual state
                        IsBusy = false;
                        IsThinking = false;
                        ThinkingText = string.Empty;
                        AddInfoMessage(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Interrupted));
                    }
                    catch (Exception ex)
                    {
                        SxDebugLog.Log("INTERRUPT", $"Failed: {ex.Message}");
                    }
                }
            });

            // Clears only the local bubbles and the sequence count. The engine is not told.
            ClearHistoryCommand = new SimpleCommand((_) =>
            {
                ChatMessages.Clear();
                _messageSequence = 0;
                StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_ChatCleared);
            });

            ClearImageCommand = new SimpleCommand((_) =>
            {
                ClearImage();
            });
        }

        #endregion

        #region Properties

        public string UserInput
        {
            get => _userInput;
            set => Set(nameof(UserInput), ref _userInput, value);
        }

        public ObservableCollection<PowerShellChatMessage> ChatMessages
        {
            get => _chatMessages;
            set => Set(nameof(ChatMessages), ref _chatMessages, value);
        }

        public bool IsThinking
        {
            get => _isThinking;
            set
            {
                Set(nameof(IsThinking), ref _isThinking, value);
                RaisePropertyChanged(nameof(IsNotThinking));
                RaisePropertyChanged(nameof(ThinkingOpacity));
            }
        }
        public bool IsNotThinking => !_isThinking;
        public double ThinkingOpacity => _isThinking ? 1.0 : 0.0;

        public string ThinkingText
        {
            get => _thinkingText;
            set => Set(nameof(ThinkingText), ref _thinkingText, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => Set(nameof(StatusText), ref _statusText, value);
        }

        public string LoadingStatusText
        {
            get => _loadingStatusText;
            set => Set(nameof(LoadingStatusText), ref _loadingStatusText, value);
        }

        public Microsoft.UI.Xaml.Visibility LoadingOverlayVisibility
        {
            get => _loadingOverlayVisibility;
            set => Set(nameof(LoadingOverlayVisibility), ref _loadingOverlayVisibility, value);
        }

        private string _userInput = string.Empty;
        private string _thinkingText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Thinking);
        private string _statusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Starting);
        /// <summary>
        /// Unlike the other texts, this first loading status is not translated.
        /// </summary>
        private string _loadingStatusText = "Starting engine...";
        private bool _isLoading = true;

        /// <summary>
        /// LoadingStatusText is set on the calling thread, while the overlay visibility is always
        /// switched on the UI thread.
        /// </summary>
        public void SetLoading(bool loading, string status = null)
        {
            _isLoading = loading;
            if (status != null)
            {
                LoadingStatusText = status;
            }
            IOC.RunAtUI(() =>
            {
                LoadingOverlayVisibility = loading ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            });
        }

        public bool IsAgentReady
        {
            get => _isAgentReady;
            // Every assignment is logged, including repeats of the same value.
            set { SxDebugLog.Log("STATE", $"IsAgentReady = {value}"); Set(nameof(IsAgentReady), ref _isAgentReady, value); }
        }

        /// <summary>
        /// The input also stays disabled until initialization. This is raised when IsBusy changes
        /// and once after init succeeds.
        /// </summary>
        public bool IsNotBusy => !IsBusy && _initialized;

        public bool IsBusy
        {
            get => _isBusy;
            set { Set(nameof(IsBusy), ref _isBusy, value); RaisePropertyChanged(nameof(IsNotBusy)); RaisePropertyChanged(nameof(StopButtonVisibility)); }
        }

        public Microsoft.UI.Xaml.Visibility StopButtonVisibility => _isBusy
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;

        #endregion

        #region Agent Initialization

        /// <summary>Set the DispatcherQueue (from Page code-behind, which has XamlRoot access).</summary>
        public void SetDispatcherQueue(Microsoft.UI.Dispatching.DispatcherQueue dq)
        {
            _dispatcherQueue = dq;
            SxDebugLog.Log("INIT", $"DispatcherQueue set: {dq != null}");
        }

        /// <summary>
        /// Completes only after the whole initialization, success or failure, has finished on its
        /// worker task.
        /// </summary>
        public async Task LoadAsync()
        {
            SxDebugLog.Log("LOAD", "LoadAsync called");
            await InitializeAgentAsync();
        }

        private async Task InitializeAgentAsync()
        {
            SxDebugLog.Log("INIT", "InitializeAgentAsync started");

            string appDir;
            // Resolve app directory
            try
            {
                // Package.Current throws when the app runs unpackaged, and then the base directory
                // of the running app is used.
                appDir = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
            }
            catch
            {
                appDir = AppContext.BaseDirectory;
            }
            SxDebugLog.Log("INIT", "App directory: " + appDir);

            StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_LoadingEngine);

            await Task.Run(async () =>
            {
                // Pre-load DLLs with full path in correct dependency order
                string[] deps = OperatingSystem.IsWindows() ? ["libssp-0.dll", "libwinpthread-1.dll", "libcurl-x64.dll", "libsx.dll"] : [];
                // Libraries are loaded from the app directory in the listed order, each before the
                // ones that depend on it. On other systems the list is empty and nothing is
                // preloaded.
                for (int i = 0; i < deps.Length; i++)
                {
                    var dep = deps[i];
                    try
                    {
                        System.Runtime.InteropServices.NativeLibrary.Load(System.IO.Path.Combine(appDir, dep));
                        SxDebugLog.Log("INIT", $"NativeLibrary.Load OK: {dep}");
                    }
                    catch (Exception ex)
                    {
                        SxDebugLog.Log("INIT", $"NativeLibrary.Load FAILED: {dep} — {ex.Message}");
                        // Only a failure of libsx.dll stops initialization. Failures of the other
                        // libraries are logged and loading goes on.
                        if (dep == "libsx.dll")
                        {
                            IOC.RunAtUI(() =>
                            {
                                AddErrorMessage(string.Format(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_FailedToLoad), dep, ex.Message));
                                StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_LoadFailed);
                                SetLoading(false);
                            });
                            // Leaves the worker lambda, so LoadAsync completes with the engine
                            // uninitialized.
                            return;
                        }
                    }
                }

                try
                {
                    // Start local llama-server only if "local" profile is selected
                    var activeProfile = ScorpioxProfileHelper.GetActiveProfile();
                    SxDebugLog.Log("INIT", $"[PROVIDER] Active profile: {activeProfile ?? "(none)"}");
                    string provider = "";

                    // The local model server starts only for the "local" profile. Its address is
                    // written into that profile before sx_init reads it.
                    if (activeProfile == "local")
                    {
                        SetLoading(true, "Loading AI model...");
                        SxDebugLog.Log("INIT", "[LLAMA] Starting llama-server...");
                        try
                        {
                            var httpServer = IOC.Container.GetInstance<IHttpStartServer>();
                            SxDebugLog.Log("INIT", $"[LLAMA] HttpStartServer type: {httpServer?.GetType().Name ?? "null"}");
                            // A container result of NoOpHttpStartServer means no local server is
                            // available, so it is skipped.
                            if (httpServer != null && !(httpServer is NoOpHttpStartServer))
                            {
                                await httpServer.StartServerAsync();
                                SxDebugLog.Log("INIT", $"[LLAMA] GlobalApp.Host={GlobalApp.Host ?? "null"}");
                                // The profile is rewritten only when the server reported a host.
                                // It then points the engine at that address through the PROVIDER,
                                // OPENAI_BASE_URL and OPENAI_API_KEY variables.
                                if (!string.IsNullOrEmpty(GlobalApp.Host))
                                {
                                    // Update local profile with actual port
                                    var envVars = new Dictionary<string, string>
                                    {
                                        ["PROVIDER"] = "openai",
                                        ["OPENAI_BASE_URL"] = GlobalApp.Host,
                                        ["OPENAI_API_KEY"] = "local",
                                    };
                                    ScorpioxProfileHelper.WriteProfile("local", envVars);
                                    SxDebugLog.Log("INIT", $"[LLAMA] Profile 'local' updated. OPENAI_BASE_URL={GlobalApp.Host}");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            SxDebugLog.Log("INIT", $"[LLAMA] Exception: {ex.Message}");
                        }
                    }

                    // Configure environment from active profile (before sx_init reads env vars)
                    var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                    // Log active profile for provider adapter resolution
                    SxDebugLog.Log("INIT", $"[ENV-CHECK] Active profile: {activeProfile ?? "(none)"}");
                    SetLoading(true, "Initializing engine...");
                    // provider stays "" on every path here, so the engine picks its provider from
                    // the environment and the profile.
                    SxDebugLog.Log("INIT", $"Calling sx_init(repo={userProfile}, model={ModelNames[_modelIndex]}, provider={provider})");

                    int result = -999;
                    try
                    {
                        // sx_init runs on its own task and races a 60-second delay. On timeout
                        // this method reports the error and returns without awaiting that task
                        // further.
                        var initTask = Task.Run(() =>
                        {
                            return ScorpioxInterop.sx_init(userProfile, ModelNames[_modelIndex], provider);
                        });
                        var timeout = Task.Delay(60000);
                        var winner = await Task.WhenAny(initTask, timeout);
                        if (winner == initTask)
                        {
                            result = await initTask;
                        }
                        else
                        {
                            SxDebugLog.Log("INIT", "[TIMEOUT] sx_init did not return within 60s");
                            IOC.RunAtUI(() =>
                            {
                                AddErrorMessage("Engine initialization timed out (60s). Check your endpoint settings.");
                                StatusText = "Init timed out";
                                SetLoading(false);
                            });
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        SxDebugLog.Log("INIT", $"[INIT-CRASH] sx_init threw: {ex.Message}");
                        IOC.RunAtUI(() =>
                        {
                            AddErrorMessage($"Engine failed to start: {ex.Message}");
                            StatusText = "Init failed";
                            SetLoading(false);
                        });
                        return;
                    }
                    SxDebugLog.Log("INIT", $"sx_init returned: {result}");

                    // A non-zero result is shown as an error with its code, and the engine stays
                    // uninitialized.
                    if (result != 0)
                    {
                        IOC.RunAtUI(() =>
                        {
                            AddErrorMessage(string.Format(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_InitFailedCode), result));
                            StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_InitFailed);
                        });
                        return;
                    }

                    // Set on the worker thread before the UI step, so SendMessage and ModelIndex
                    // treat the engine as ready from here on.
                    _initialized = true;
                    _initialized = true;
                    // Callback registration, the poll fallback, profile loading and the ready
                    // state all run on the UI thread.
                    IOC.RunAtUI(() =>
                    {
                        IsAgentReady = true;
                        RaisePropertyChanged(nameof(IsNotBusy));
                        var cwd = ScorpioxInterop.GetCwd();
                        SxDebugLog.Log("INIT", "Agent CWD: " + cwd);
                        // Try callback mode first, fall back to poll mode
                        try
                        {
                            // The delegate is put in a static field before it is handed to native
                            // code, so it stays reachable for as long as the engine may call it.
                            _nativeCallback = OnNativeEvent;
                            ScorpioxInterop.sx_set_callback(_nativeCallback);
                            _useCallbackMode = true;
                            SxDebugLog.Log("INIT", "Callback mode enabled");

                            // Register permission/askuser callbacks (optional)
                            try
                            {
                                // Both request callbacks are optional. If registering them throws,
                                // the event callback remains in use.
                                _permissionCallback = OnNativePermissionRequest;
                                _askUserCallback = OnNativeAskUserRequest;
                                ScorpioxInterop.sx_set_permission_callback(_permissionCallback);
                                ScorpioxInterop.sx_set_askuser_callback(_askUserCallback);
                                SxDebugLog.Log("INIT", "Permission/AskUser callbacks registered");
                            }
                            catch (Exception permEx)
                            {
                                SxDebugLog.Log("INIT", $"Permission/AskUser callbacks unavailable: {permEx.Message}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // If the event callback cannot be registered, events are fetched by
                            // the poll timer instead and the user is told.
                            SxDebugLog.Log("INIT", $"Callback mode failed: {ex.Message}, using poll mode");
                            _useCallbackMode = false;
                            StartPollTimer();
                            AddInfoMessage(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_PollingMode));
                        }
                        StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Ready);
                        SxDebugLog.Log("INIT", "Init complete");
                        SetLoading(false);

                        // Start TCP debug server for headless testing
                        if (AppGlobalSettings.IsDebuggerTcpEnabled)
                        {
                            // Port 19222. The server gets sx_send and sx_is_busy to drive the
                            // engine, and OnNativeEvent sends it every raw event.
                            _debugTcpServer = new DebugTcpServer(19222, ScorpioxInterop.sx_send, ScorpioxInterop.sx_is_busy);
                            _debugTcpServer.Start();
                        }
                        SxDebugLog.Log("INIT", "TCP debug server started on port 19222");

                        // Load saved profiles and refresh list
                        RefreshProfileList();
                        // The profile list and the active profile are first read here, after the
                        // engine is up.
                        RefreshActiveProfile();
                        SxDebugLog.Log("INIT", $"Active profile: {ActiveProfile}, profiles: {_profileNames.Count}");
                    });
                }
                catch (Exception ex)
                {
                    // Any other failure during initialization is shown as an error and the loading
                    // overlay is hidden.
                    SxDebugLog.Log("INIT", "Exception: " + ex.GetType().Name + ": " + ex.Message);
                    IOC.RunAtUI(() =>
                    {
                        AddErrorMessage(string.Format(XamarinExtension.Translate(LocalizationUI.ScorpioxCode_InitFailedEx), ex.Message));
                        StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_InitFailed);
                        SetLoading(false);
                    });
                }
            });
        }

        #endregion

        #region Event Handling (Callback)

        /// <summary>
        /// Runs on the engine's thread. The JSON is read from the pointer at once, and only the
        /// copied string goes to the dispatcher.
        /// </summary>
        private static void OnNativeEvent(nint jsonPtr)
        {
            if (_instance == null || _instance._shuttingDown)
            {
                return;
            }
            var json = ScorpioxInterop.PtrToStringUtf8(jsonPtr);
            SxDebugLog.Log("CALLBACK", $"Event received ({json?.Length ?? 0} chars)");
            if (json != null)
            {
                // Debug clients get the raw JSON before it is parsed, including events the UI
                // drops.
                _instance?._debugTcpServer?.BroadcastEvent(json);
            }
            // The instance is captured, so work already queued still runs if Shutdown later clears
            // _instance.
            var inst = _instance;
            inst?._dispatcherQueue?.TryEnqueue(() =>
            {
                // Parsed on the UI thread. JSON that cannot be parsed gives null and is skipped.
                var evt = inst.ParseEvent(json);
                if (evt != null)
                {
                    inst.HandleAgentEvent(evt);
                }
            });
        }

        /// <summary>
        /// Called by native agent when it needs user permission for a tool.
        /// Blocks until user responds or timeout. Returns a pointer to the response string, or zero to deny.
        /// </summary>
        private static nint OnNativePermissionRequest(nint requestPtr)
        {
            // Returning zero denies the tool, and that is the answer while the view model is
            // absent or shutting down.
            try
            {
                if (_instance == null || _instance._shuttingDown)
                    return IntPtr.Zero;

                var reqJson = ScorpioxInterop.PtrToStringUtf8(requestPtr);
                SxDebugLog.Log("PERMISSION", "Request: " + reqJson);

                // Parse request to extract tool name and command
                string command = "";
                // Defaults used when the request has no tool or command field, or is not valid
                // JSON.
                string tool = "Bash";
                try
                {
                    using var doc = JsonDocument.Parse(reqJson ?? "{}");
                    if (doc.RootElement.TryGetProperty("command", out var cmd))
                        command = cmd.GetString() ?? "";
                    if (doc.RootElement.TryGetProperty("tool", out var t))
                        tool = t.GetString() ?? "Bash";
                }
                catch { }

                // The page's handler is queued on the dispatcher and its answer completes the
                // wait. With no handler set, the answer is null at once.
                var resp = ShowDialogBlocking(tcs =>
                {
                    var handler = _instance.ShowPermissionDialogHandler;
                    if (handler == null)
                    {
                        tcs.TrySetResult(null); // null = deny
                        return;
                    }
                    _instance._dispatcherQueue?.TryEnqueue(async () =>
                    {
                        try { tcs.TrySetResult(await handler(command, tool)); }
                        catch (Exception ex) { SxDebugLog.Log("PERMISSION", "Dialog failed: " + ex.Message); tcs.TrySetResult(null); }
                    });
                });

                SxDebugLog.Log("PERMISSION", "Response: " + (resp ?? "(null=deny)"));
                // A null or empty answer becomes zero, meaning deny. Any other answer is returned
                // as a native copy made by HostStrdup.
                return string.IsNullOrEmpty(resp) ? IntPtr.Zero : ScorpioxInterop.HostStrdup(resp);
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("PERMISSION", "Bridge crashed: " + ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>Called by native agent when it needs user input via ask_user tool.</summary>
        private static nint OnNativeAskUserRequest(nint requestPtr)
        {
            try
            {
                if (_instance == null || _instance._shuttingDown)
                    return IntPtr.Zero;

                // The whole request JSON goes to the page handler unparsed.
                var json = ScorpioxInterop.PtrToStringUtf8(requestPtr);
                SxDebugLog.Log("ASKUSER", $"Request ({json?.Length ?? 0} chars)");
                var answer = ShowDialogBlocking(tcs =>
                {
                    var handler = _instance.ShowAskUserDialogHandler;
                    if (handler == null)
                    {
                        tcs.TrySetResult(null); // null = cancelled
                        return;
                    }
                    _instance._dispatcherQueue?.TryEnqueue(async () =>
                    {
                        try { tcs.TrySetResult(await handler(json)); }
                        catch (Exception ex) { SxDebugLog.Log("ASKUSER", "Dialog failed: " + ex.Message); tcs.TrySetResult(null); }
                    });
                });

                SxDebugLog.Log("ASKUSER", "Response: " + (answer ?? "(null=cancelled)"));
                // As with permissions, an empty or missing answer becomes zero, meaning cancelled.
                return string.IsNullOrEmpty(answer) ? IntPtr.Zero : ScorpioxInterop.HostStrdup(answer);
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("ASKUSER", "Bridge crashed: " + ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>Block the native thread until the async dialog handler completes.</summary>
        private static string ShowDialogBlocking(Action<TaskCompletionSource<string>> handlerInvoke)
        {
            // RunContinuationsAsynchronously keeps the dispatcher code that sets the result from
            // running continuations inline.
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            handlerInvoke(tcs);
            // Wait up to 10 minutes for user to respond
            if (!tcs.Task.Wait(TimeSpan.FromMinutes(10)))
            {
                return null;
            }
            return tcs.Task.Result;
        }

        #endregion

        #region Event Handling (Poll fallback)

        /// <summary>
        /// A second call while the timer exists does nothing. _dispatcherQueue must already be set,
        /// because the timer is created from it.
        /// </summary>
        private void StartPollTimer()
        {
            if (_pollTimer != null) return;
            _pollTimer = _dispatcherQueue.CreateTimer();
            _pollTimer.Interval = TimeSpan.FromMilliseconds(50);
            // Each tick reads at most one event, so at 50 ms the poll handles up to 20 events a
            // second.
            _pollTimer.Tick += (s, e) =>
            {
                if (_shuttingDown || !_initialized) return;
                try
                {
                    var json = ScorpioxInterop.Recv();
                    if (!string.IsNullOrEmpty(json))
                    {
                        SxDebugLog.Log("POLL", $"Received ({json.Length} chars)");
                        var evt = ParseEvent(json);
                        if (evt != null)
                        {
                            HandleAgentEvent(evt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SxDebugLog.Log("POLL", $"Error: {ex.Message}");
                }
            };
            _pollTimer.Start();
            SxDebugLog.Log("POLL", "Poll timer started (50ms)");
        }

        #endregion

        #region Token Formatting

        /// <summary>
        /// Below 1000, positive counts print as they are and 0 or less prints "". From 1000 up the
        /// thousands are truncated: 1500 gives "1K" and 12345 gives "12K".
        /// </summary>
        private static string FormatK(int n)
        {
            if (n < 1000) return n > 0 ? n.ToString() : "";
            return $"{n / 1000}K";
        }

        #endregion

        #region Event Handling Core

        /// <summary>
        /// Only "type" and "content" are read, so {"type":"assistant","content":"hi"} is the
        /// expected shape. A content that is not a string fails, and the event becomes null.
        /// </summary>
        private AgentEventDto ParseEvent(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                return new AgentEventDto
                {
                    Type = root.TryGetProperty("type", out var t) ? t.GetString() : null,
                    Content = root.TryGetProperty("content", out var c) ? c.GetString() : null
                };
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("PARSE", $"JSON parse failed: {ex.Message} for: {json.Substring(0, Math.Min(100, json.Length))}");
                return null;
            }
        }

        /// <summary>
        /// Branches on event type in order: status, done, clear, resume_picker, usage, user, bash,
        /// stale error, think-tag split, and finally a plain bubble. Every branch but the last
        /// returns early.
        /// </summary>
        private void HandleAgentEvent(AgentEventDto evt)
        {
            _eventCount++;
            var ts = $"EVENT";
            SxDebugLog.Log(ts, $"#{_eventCount} type={evt.Type} content_len={evt.Content?.Length ?? 0}");

            // Handle dedicated status event from sx_get_status()
            if (evt.Type == "status")
            {
                // Parse JSON status blob
                SxDebugLog.Log("STATUS", $"Parsing status event: {evt.Content?.Substring(0, Math.Min(200, evt.Content?.Length ?? 0))}");
                // The content of a status event is itself a JSON object, parsed separately here.
                try
                {
                    using var doc = JsonDocument.Parse(evt.Content);
                    var s = doc.RootElement;
                    // These fields are required. If one is missing, the outer catch is reached and
                    // nothing after that point is updated.
                    var model = s.GetProperty("model").GetString() ?? "?";
                    var provider = s.GetProperty("provider").GetString() ?? "?";
                    var session = s.GetProperty("session").GetString() ?? "";
                    var memMb = s.GetProperty("mem_mb").GetDouble();
                    var cpuPct = s.GetProperty("cpu_pct").GetDouble();
                    var forks = s.GetProperty("forks").GetInt32();
                    var fds = s.GetProperty("fds").GetInt32();
                    var busy = s.GetProperty("busy").GetBoolean();
                    var cwd = s.TryGetProperty("cwd", out var cv) ? cv.GetString() ?? "" : "";

                    // Abbreviate session name to its last two underscore-separated parts
                    var parts = session.Split('_');
                    // A session such as "a_b_2024_x" shows as "2024 x". A name without an
                    // underscore is shown whole.
                    var shortSession = parts.Length >= 2 ? $"{parts[parts.Length - 2]} {parts[parts.Length - 1]}" : session;

                    StatusText = $"{model} · {provider} · MEM: {memMb:F0} MB · CPU: {cpuPct:F0}%";
                    SessionName = shortSession;
                    // Update safe mode / permanent mode icon based on PERMISSIONS_BASH
                    try
                    {
                        // "1" for PERMISSIONS_BASH selects one icon, any other value the other. A
                        // failed lookup leaves the icon as it was.
                        SafeModeIcon = ScorpioxInterop.ConfigGet("PERMISSIONS_BASH") == "1" ? "🔒" : "⚡";
                    }
                    catch { }
                    CurrentCwd = cwd;
                    InfoMemLine = $"MEM: {memMb:F1} MB  CPU: {cpuPct:F1}%";
                    InfoProcLine = $"PRC: {forks}  FDs: {fds}";
                    // Update config dashboard
                    var tools = s.TryGetProperty("tools", out var tn) && tn.GetBoolean();
                    // A missing tools or thinking field counts as off.
                    var thinking = s.TryGetProperty("thinking", out var tr) && tr.GetBoolean();
                    _configProvider = provider;
                    _configTools = tools;
                    _configThinking = thinking;
                    RaisePropertyChanged(nameof(ConfigLine));
                    var branch = s.TryGetProperty("branch", out var br) ? br.GetString() ?? "" : "";
                    GitBranch = branch;
                    SxDebugLog.Log("STATUS", $"branch=[{branch}] cwd=[{cwd}]");

                    // Dashboard: tokens (two-row current accumulates, two rows rotate)
                    var @in = s.TryGetProperty("in", out var lin) ? lin.GetInt32() : 0;
                    // The token and context fields are optional and default to 0.
                    var @out = s.TryGetProperty("out", out var lout) ? lout.GetInt32() : 0;
                    var cacheR = s.TryGetProperty("cache_r", out var lcr) ? lcr.GetInt32() : 0;
                    var cacheW = s.TryGetProperty("cache_w", out var lcw) ? lcw.GetInt32() : 0;
                    var total = s.TryGetProperty("total", out var ltot) ? ltot.GetInt32() : 0;
                    var ctx = s.TryGetProperty("ctx", out var lctx) ? lctx.GetInt32() : 0;
                    SxDebugLog.Log("STATUS", $"tokens: total={total} in={@in} out={@out} R={cacheR} W={cacheW} ctx={ctx}");
                    // A zero total leaves the token lines as they were.
                    if (total > 0)
                    {
                        // Rotate rows so current accumulates before wrapping
                        if (total != _lastTotal && _lastTotal > 0)
                        {
                            // Example: the first total 500 causes no rotation, because _lastTotal
                            // is 0. A later total of 1200 moves the previous current line to row 1
                            // and the old row 1 to row 0. A repeat of 1200 only refreshes the
                            // current line.
                            TokRow0 = TokRow1;
                            TokRow1 = TokCurrentLine;
                        }
                        _lastTotal = total;
                        // Individual sets for granular binding updates
                        TokTotal = total > 0 ? $"T:{FormatK(total)}" : "";
                        // Each piece carries its own leading space, so empty pieces leave no gaps
                        // in the joined text.
                        TokIn = @in > 0 ? $" in:{FormatK(@in)}" : "";
                        TokOut = @out > 0 ? $" out:{FormatK(@out)}" : "";
                        TokCacheR = cacheR > 0 ? $" R:{FormatK(cacheR)}" : "";
                        TokCacheW = cacheW > 0 ? $" W:{FormatK(cacheW)}" : "";
                        // With total 1500, in 800, cache read 0, cache write 2500 and out 200,
                        // this reads "T:1K in:800 R: W:2K out:200".
                        TokCurrentLine = $"T:{FormatK(total)} in:{FormatK(@in)} R:{FormatK(cacheR)} W:{FormatK(cacheW)} out:{FormatK(@out)}";
                    }
                    ContextLine = ctx > 0 ? $"CTX:{FormatK(ctx)}" : "";
                    // Rate limits
                    var rl5h = s.TryGetProperty("rl_5h", out var l5h) ? l5h.GetDouble() : 0.0;
                    // Rate limits arrive as fractions. Values up to 0.001 hide the text.
                    var rl7d = s.TryGetProperty("rl_7d", out var l7d) ? l7d.GetDouble() : 0.0;
                    // Format as integer percentage: 0.39→39%, 1->100%
                    if (rl5h > 0.001) { int pct5 = (int)(rl5h * 100.0 + 0.5); Rl5hText = $"5h:{pct5}%"; Rl5hBrush = rl5h < 0.5 ? new SolidColorBrush(ColorHelper.FromArgb(255, 68, 204, 68)) : rl5h < 0.8 ? new SolidColorBrush(ColorHelper.FromArgb(255, 255, 204, 0)) : new SolidColorBrush(ColorHelper.FromArgb(255, 255, 68, 68)); }
                    else Rl5hText = "";
                    // 0.394 gives (int)(39.4 + 0.5) = 39, so the text is "7d:39%". The brush is
                    // green below 0.5, yellow below 0.8 and red from 0.8 up.
                    if (rl7d > 0.001) { int pct7 = (int)(rl7d * 100.0 + 0.5); Rl7dText = $"7d:{pct7}%"; Rl7dBrush = rl7d < 0.5 ? new SolidColorBrush(ColorHelper.FromArgb(255, 68, 204, 68)) : rl7d < 0.8 ? new SolidColorBrush(ColorHelper.FromArgb(255, 255, 204, 0)) : new SolidColorBrush(ColorHelper.FromArgb(255, 255, 68, 68)); }
                    else Rl7dText = "";
                    // Compactions
                    var cbActive = s.TryGetProperty("cb_active", out var lcb) ? lcb.GetInt32() : 0;
                    // A missing next time is -1 and shows the count alone.
                    var cbNext = s.TryGetProperty("cb_next_sec", out var lcbn) ? lcbn.GetInt64() : -1L;
                    if (cbActive > 0)
                        if (cbNext > 0)
                        {
                            // 125 seconds gives 2 and 5, shown as "⏱2:05". 45 seconds has no
                            // minutes and is shown as "⏱45s".
                            long m2 = cbNext / 60, sx2 = cbNext % 60;
                            CbLine = m2 > 0 ? $"CB:{cbActive} ⏱{m2}:{sx2:D2}" : $"CB:{cbActive} ⏱{sx2}s";
                        }
                        else CbLine = $"CB:{cbActive}";
                    else CbLine = "";
                    // Cache timer
                    var cacheSec = s.TryGetProperty("cache_sec", out var lcs) ? lcs.GetInt32() : -1;
                    // -1 or a missing field hides the timer. 200 seconds shows "⏱ 3:20".
                    if (cacheSec >= 0)
                    {
                        var m = cacheSec / 60;
                        var sx = cacheSec % 60;
                        CacheTimer = $"⏱ {m}:{sx:D2}";
                        // The timer is green above three minutes, yellow above one minute, and
                        // orange-red for the last minute.
                        if (cacheSec > 180) CacheTimerBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 255, 0));
                        else if (cacheSec > 60) CacheTimerBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 255, 200, 0));
                        else CacheTimerBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 255, 69, 0));
                    }
                    else CacheTimer = "";
                    // Sync ModelIndex combobox with actual model (no recursive UpdateStatus)
                    var actualModelIdx = Array.IndexOf(ModelNames, model);
                    // The engine's model wins over the combobox. The field is set directly,
                    // bypassing the ModelIndex setter, so sx_set_model is not sent back. A name
                    // not in ModelNames is ignored.
                    if (actualModelIdx >= 0 && actualModelIdx != _modelIndex)
                    {
                        _modelIndex = actualModelIdx;
                        SaveModelSetting(actualModelIdx);
                        RaisePropertyChanged(nameof(ModelIndex));
                        RaisePropertyChanged(nameof(CurrentModelName));
                        RaisePropertyChanged(nameof(IsOpus));
                        RaisePropertyChanged(nameof(IsSonnet));
                        RaisePropertyChanged(nameof(IsHaiku));
                    }

                    // Sync active profile (catches mid-session profile switches)
                    try
                    {
                        // The active profile is read again on every status event, and
                        // ActiveProfile is set only when it differs.
                        var rptr = ScorpioxInterop.sx_profile_active();
                        var rname = rptr != IntPtr.Zero ? ScorpioxInterop.PtrToStringUtf8(rptr) : "";
                        if (rptr != IntPtr.Zero) ScorpioxInterop.sx_free(rptr);
                        if (rname != _activeProfile) ActiveProfile = rname ?? "";
                    }
                    catch { }
                }
                catch { }
                // Status events never touch the busy state or the chat.
                return;
            }

            // Clear awaiting flag on first response
            if (_awaitingFirstResponse)
            {
                // The delay is measured from the last send to the first non-status event.
                _awaitingFirstResponse = false;
                var elapsed = (int)(DateTime.UtcNow - _lastSendTime).TotalMilliseconds;
                SxDebugLog.Log("EVENT", "First response after " + elapsed + "ms");
            }

            // Track when engine becomes busy
            if (evt.Type != "done" && evt.Type != "user" && evt.Type != "info" && evt.Type != "usage" && !_wasBusy)
            {
                // The first event of another type after idle marks the turn as busy and starts the
                // elapsed counter. Done, user, info and usage events never start it.
                _wasBusy = true;
                IsBusy = true;
                IsThinking = true;
                StartElapsedTimer();
            }

            if (evt.Type == "done")
            {
                // Ends the turn and clears the interrupted flag, so later errors are shown again.
                SxDebugLog.Log("EVENT", "Turn complete (done)");
                _wasBusy = false;
                IsBusy = false;
                IsThinking = false;
                StopElapsedTimer();
                _wasInterrupted = false;
                return;
            }

            if (evt.Type == "clear")
            {
                SxDebugLog.Log("EVENT", "Clear event received — resetting UI");
                // Empties the chat and resets the token, context and rate-limit texts. The cache
                // timer, the CB line and _lastTotal are left as they were.
                ChatMessages.Clear();
                // Reset dashboard tokens and rate limit displays
                TokTotal = ""; TokIn = ""; TokOut = ""; TokCacheR = ""; TokCacheW = "";
                TokCurrentLine = ""; TokRow0 = ""; TokRow1 = ""; ContextLine = "";
                Rl5hText = ""; Rl7dText = "";
                IsThinking = false; IsBusy = false;
                return;
            }

            if (evt.Type == "resume_picker")
            {
                // The engine can open the same resume picker that the "/resume" command opens.
                SxDebugLog.Log("EVENT", "resume_picker event received");
                ShowResumePickerCallback?.Invoke();
                return;
            }

            if (evt.Type == "usage")
            {
                SxDebugLog.Log("EVENT", "usage event received");
                // Usage text is shown in a monospaced bubble. An empty usage event adds nothing.
                if (!string.IsNullOrEmpty(evt.Content))
                {
                    ChatMessages.Add(new PowerShellChatMessage
                    {
                        Header = "Usage",
                        Content = evt.Content,
                        Icon = "\uE9D9",
                        IconColor = new SolidColorBrush(ColorHelper.FromArgb(255, 0, 170, 255)),
                        ContentColor = new SolidColorBrush(ColorHelper.FromArgb(255, 204, 204, 204)),
                        Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                        FontFamily = "Consolas",
                        FontSize = 13,
                        Role = "assistant"
                    });
                    ScrollToBottomCallback?.Invoke();
                }
                return;
            }

            if (evt.Type == "user")
            {
                // Only display if content differs from what we sent (callback events)
                if (evt.Content != null && evt.Content != _lastSentText)
                {
                    // Only user text that differs from the last message sent here is shown, such
                    // as input that arrived through another channel.
                    ChatMessages.Add(new PowerShellChatMessage
                    {
                        Header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderCallback),
                        Content = evt.Content,
                        Icon = "\uE823",
                        IconColor = new SolidColorBrush(ColorHelper.FromArgb(255, 221, 136, 255)),
                        ContentColor = new SolidColorBrush(ColorHelper.FromArgb(255, 221, 136, 255)),
                        Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                        FontFamily = "Segoe UI",
                        FontSize = 14,
                        Role = "user"
                    });
                    ScrollToBottomCallback?.Invoke();
                }
                return;
            }

            // Skip bash events — they're visible in the terminal
            if (evt.Type == "bash_start" || evt.Type == "bash_output" || evt.Type == "bash_done")
            {
                return;
            }

            // Skip stale error events after user interrupted
            if (evt.Type == "error" && _wasInterrupted)
            {
                // Errors between an interrupt and the following "done" are dropped.
                return;
            }

            // Parse <think> tags from assistant content
            if (evt.Type == "assistant" && evt.Content != null && evt.Content.Contains("<think>"))
            {
                // For "<think>plan</think>answer" this yields a thinking bubble "plan" and an
                // assistant bubble "answer". Text before the opening tag is in neither group.
                // Without a closing tag the match fails, and the raw content becomes one assistant
                // bubble below.
                var match = System.Text.RegularExpressions.Regex.Match(evt.Content, @"<think>(.*?)</think>(.*)", System.Text.RegularExpressions.RegexOptions.Singleline);
                if (match.Success)
                {
                    var thinkPart = match.Groups[1].Value.Trim();
                    var textPart = match.Groups[2].Value.Trim();
                    // Empty parts are skipped, so a message with only a think block adds one
                    // bubble.
                    if (!string.IsNullOrEmpty(thinkPart))
                    {
                        _messageSequence++;
                        var thinkEvt = new AgentEventDto { Type = "thinking", Content = thinkPart };
                        ChatMessages.Add(CreateChatMessage(thinkEvt));
                    }
                    if (!string.IsNullOrEmpty(textPart))
                    {
                        _messageSequence++;
                        var textEvt = new AgentEventDto { Type = "assistant", Content = textPart };
                        ChatMessages.Add(CreateChatMessage(textEvt));
                    }
                    ScrollToBottomCallback?.Invoke();
                    return;
                }
            }

            // Any other type, including tool calls, tool results, errors and unknown types,
            // becomes a bubble styled by CreateChatMessage.
            _messageSequence++;
            var cm = CreateChatMessage(evt);
            ChatMessages.Add(cm);
            ScrollToBottomCallback?.Invoke();
        }

        /// <summary>
        /// Chooses header, icon, colours and font from the event type. Role is the raw type, so the
        /// page can style by it.
        /// </summary>
        private PowerShellChatMessage CreateChatMessage(AgentEventDto evt)
        {
            string header, icon;
            SolidColorBrush iconColor, contentColor;
            string fontFamily = "Segoe UI";
            double fontSize = 14;

            switch (evt.Type)
            {
                case "assistant":
                    header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderAssistant);
                    icon = "\uE8BD"; // Chat bubble
                    iconColor = new SolidColorBrush(ColorHelper.FromArgb(255, 88, 166, 255));
                    contentColor = new SolidColorBrush(ColorHelper.FromArgb(255, 88, 166, 255));
                    break;
                case "thinking":
                    header = "💭 " + XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderThinking);
                    icon = "\uE945";
                    iconColor = new SolidColorBrush(ColorHelper.FromArgb(255, 255, 215, 0));
                    contentColor = new SolidColorBrush(ColorHelper.FromArgb(255, 204, 170, 0));
                    fontSize = 12;
                    break;
                case "tool_call":
                    header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderToolCall);
                    icon = "\uE713"; // Build
                    iconColor = new SolidColorBrush(Microsoft.UI.Colors.Orange);
                    contentColor = new SolidColorBrush(Microsoft.UI.Colors.LightGray);
                    fontFamily = "Cascadia Mono";
                    fontSize = 12;
                    break;
                case "tool_result":
                    header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderToolResult);
                    icon = "\uE8A7"; // Check
                    iconColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
                    contentColor = new SolidColorBrush(Microsoft.UI.Colors.LightGray);
                    fontFamily = "Cascadia Mono";
                    fontSize = 12;
                    break;
                case "error":
                    header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderError);
                    icon = "\uE783"; // Error
                    iconColor = new SolidColorBrush(Microsoft.UI.Colors.Red);
                    contentColor = new SolidColorBrush(Microsoft.UI.Colors.OrangeRed);
                    break;
                case "info":
                    header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderInfo);
                    icon = "\uE946"; // info
                    iconColor = new SolidColorBrush(Microsoft.UI.Colors.CornflowerBlue);
                    contentColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
                    break;
                default:
                    // An unknown type is shown under its own name. A missing type falls back to
                    // the translated event header.
                    header = evt.Type ?? XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderEvent);
                    icon = "\uE946";
                    iconColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);
                    contentColor = new SolidColorBrush(Microsoft.UI.Colors.LightGray);
                    break;
            }

            return new PowerShellChatMessage
            {
                Header = header,
                Content = evt.Content ?? string.Empty,
                Icon = icon,
                IconColor = iconColor,
                ContentColor = contentColor,
                FontFamily = fontFamily,
                FontSize = fontSize,
                Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                Role = evt.Type
            };
        }

        /// <summary>
        /// Adds a local system bubble that the engine never sees.
        /// </summary>
        private void AddInfoMessage(string text)
        {
            ChatMessages.Add(new PowerShellChatMessage
            {
                Header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderSystem),
                Content = text,
                Icon = "\uE946",
                IconColor = new SolidColorBrush(Microsoft.UI.Colors.CornflowerBlue),
                ContentColor = new SolidColorBrush(Microsoft.UI.Colors.Gray),
                Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                Role = "info"
            });
            ScrollToBottomCallback?.Invoke();
        }

        /// <summary>
        /// Styled like an error event from the engine, with the role "error".
        /// </summary>
        private void AddErrorMessage(string text)
        {
            ChatMessages.Add(new PowerShellChatMessage
            {
                Header = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_HeaderError),
                Content = text,
                Icon = "\uE783",
                IconColor = new SolidColorBrush(Microsoft.UI.Colors.Red),
                ContentColor = new SolidColorBrush(Microsoft.UI.Colors.OrangeRed),
                Timestamp = DateTime.Now.ToString("HH:mm:ss"),
                Role = "error"
            });
            ScrollToBottomCallback?.Invoke();
        }

        #endregion

        #region Elapsed Timer

        /// <summary>
        /// Any earlier counter is stopped first. A background loop then updates the thinking text
        /// each second until StopElapsedTimer or Shutdown.
        /// </summary>
        private void StartElapsedTimer()
        {
            StopElapsedTimer();
            _elapsedTimerRunning = true;
            ThinkingText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Thinking);
            Task.Run(async () =>
            {
                while (_elapsedTimerRunning && !_shuttingDown)
                {
                    await Task.Delay(1000);
                    if (!_elapsedTimerRunning)
                    {
                        break;
                    }
                    // Counts from the last send, not from when the busy state began.
                    var elapsed = (int)(DateTime.UtcNow - _lastSendTime).TotalSeconds;
                    IOC.RunAtUI(() => { ThinkingText = $"{XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Thinking)} {elapsed}s"; });
                }
            });
        }

        private void StopElapsedTimer()
        {
            // Resetting the text right away removes the seconds suffix, even before the loop
            // notices the flag.
            _elapsedTimerRunning = false;
            ThinkingText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Thinking);
        }

        #endregion

        #region Shutdown

        /// <summary>
        /// _shuttingDown is set first, so native callbacks arriving during teardown return early.
        /// The debug server and timers stop before sx_shutdown, and _instance is cleared last.
        /// </summary>
        public void Shutdown()
        {
            SxDebugLog.Log("SHUTDOWN", "Shutdown called");
            _shuttingDown = true;
            _debugTcpServer?.Stop();
            _debugTcpServer = null;
            IsThinking = false;
            StopElapsedTimer();
            if (_pollTimer != null)
            {
                _pollTimer.Stop();
                _pollTimer = null;
            }
            // sx_shutdown is called only if sx_init had succeeded. Its failure is logged, and
            // teardown continues.
            if (_initialized)
            {
                try
                {
                    SxDebugLog.Log("SHUTDOWN", "Calling sx_shutdown");
                    ScorpioxInterop.sx_shutdown();
                }
                catch (Exception ex)
                {
                    SxDebugLog.Log("SHUTDOWN", $"sx_shutdown error: {ex.Message}");
                }
            }
            _initialized = false;
            IsAgentReady = false;
            StatusText = XamarinExtension.Translate(LocalizationUI.ScorpioxCode_Stopped);
            _instance = null;
            SxDebugLog.Log("SHUTDOWN", "Complete");
        }

        #endregion
    }
}
