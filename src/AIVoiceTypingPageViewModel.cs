/*
 * Drives the voice-typing page. A toggle command starts the record client, and its callback passes
 * each WAV path to the listen client for transcription. The text is trimmed, optionally sent to
 * the correction service, then either appended to or replaces the shown text, and may be copied to
 * the clipboard. Other commands clear, copy, save or export the current text through a file
 * picker. Settings live partly in SettingService and partly in AppGlobalSettings; LoadAsync
 * restores both, then starts the hotkey server, whose signal runs the same toggle command as the
 * button.
 */
using Apps.ChatGPT.Services;
using bosxixi.Toolkit14;
using Microsoft.UI.Dispatching;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Whisper.net;
using Whisper.net.Ggml;
using WhisperUI.HttpStartServers;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Core;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace WhisperUI
{
    /// <summary>
    /// Every bindable property goes through the base Set helper with its own name, and derived or
    /// restored values are announced with RaisePropertyChanged.
    /// </summary>
    public class AIVoiceTypingPageViewModel : ViewModelBase
    {
        // ── Singleton ──────────────────────────────────────────────
        public static AIVoiceTypingPageViewModel Instance;

        // ── WinUI3 Helpers ─────────────────────────────────────────
        [DllImport("user32.dll")]
        private static extern nint GetForegroundWindow();
        public IRelativeProgressBar RelativeProgress { get; set; }
        // ── Services ───────────────────────────────────────────────
        private readonly ICustomEvent customEvent;
        private readonly IMediaPlayerInstance mediaPlayerInstance;
        /// <summary>
        /// Starts and stops audio capture and passes a WAV file path to the callback given in
        /// StartRecordingAsync.
        /// </summary>
        private readonly IRecordClient recordClient;
        /// <summary>
        /// Turns an audio file path into text; TranscribeAudioWithWhisperAsync is its only caller
        /// here.
        /// </summary>
        private readonly IListenClient listenClient;

        // ── Navigation & UI ────────────────────────────────────────
        public INavigation Navigation { get; }
        public IWindowAccessor WindowAccessor { get; }
        public SimpleCommand ToggleRecordingCommand { get; private set; }
        public SimpleCommand ClearTextCommand { get; private set; }
        public SimpleCommand CopyToClipboardCommand { get; private set; }
        public SimpleCommand SaveToFileCommand { get; private set; }
        public SimpleCommand ExportCommand { get; private set; }
        public SimpleCommand CorrectTextCommand { get; private set; }

        // ── State ──────────────────────────────────────────────────
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null whenever no hotkey server exists; StartHotkeyServerAsync uses that as its guard,
        /// and StopHotkeyServer sets it back to null after disposing.
        /// </summary>
        private HotKeyHttpStartServerMini _hotkeyServer;

        // ── Transcribed Text ────────────────────────────────────────
        private string _transcribedText = string.Empty;
        /// <summary>
        /// Holds the whole visible transcript; ClearOnNewRecording decides whether a new
        /// transcription replaces it or is appended after a blank line.
        /// </summary>
        public string TranscribedText
        {
            get => _transcribedText;
            set => Set(nameof(TranscribedText), ref _transcribedText, value);
        }

        // ── Recording State ─────────────────────────────────────────
        private bool _isRecording;
        /// <summary>
        /// True only while TranscribeAudioFileAsync runs, including any auto-correct step, and
        /// reset in its finally block.
        /// </summary>
        private bool _isProcessing;

        public bool IsRecording
        {
            get => _isRecording;
            set => Set(nameof(IsRecording), ref _isRecording, value);
        }

        public bool IsProcessing
        {
            get => _isProcessing;
            set => Set(nameof(IsProcessing), ref _isProcessing, value);
        }

        // ── Settings (Persisted) ───────────────────────────────────
        private bool _autoPunctuation = true;
        /// <summary>
        /// These three settings are written to SettingService by their setters and read back in
        /// LoadAsync, so the values here apply only until LoadAsync runs.
        /// </summary>
        private bool _autoCorrect = false;
        private bool _clearOnNewRecording = false;
        private bool _autoCopyToClipboard = false;
        /// <summary>
        /// Not persisted; CorrectTextAsync sets it around each request, and the correct command
        /// checks it to refuse a second request while one is running.
        /// </summary>
        private bool _isCorrecting = false;

        /// <summary>
        /// Kept only in memory, so it starts as true on every new instance.
        /// </summary>
        public bool AutoPunctuation
        {
            get => _autoPunctuation;
            set => Set(nameof(AutoPunctuation), ref _autoPunctuation, value);
        }

        /// <summary>
        /// The persist call sits outside Set, so every assignment writes to SettingService, even
        /// one that leaves the value unchanged.
        /// </summary>
        public bool AutoCorrect
        {
            get => _autoCorrect;
            set
            {
                Set(nameof(AutoCorrect), ref _autoCorrect, value);
                SettingService.Set(nameof(AutoCorrect), value);
            }
        }

        public bool ClearOnNewRecording
        {
            get => _clearOnNewRecording;
            set
            {
                Set(nameof(ClearOnNewRecording), ref _clearOnNewRecording, value);
                SettingService.Set(nameof(ClearOnNewRecording), value);
            }
        }

        public bool AutoCopyToClipboard
        {
            get => _autoCopyToClipboard;
            set
            {
                Set(nameof(AutoCopyToClipboard), ref _autoCopyToClipboard, value);
                SettingService.Set(nameof(AutoCopyToClipboard), value);
            }
        }

        /// <summary>
        /// CorrectButtonText has no backing field, so this setter announces it whenever the
        /// correcting state is assigned.
        /// </summary>
        public bool IsCorrecting
        {
            get => _isCorrecting;
            set
            {
                Set(nameof(IsCorrecting), ref _isCorrecting, value);
                RaisePropertyChanged(nameof(CorrectButtonText));
            }
        }

        public string CorrectButtonText => IsCorrecting
            ? LocalizationUI.AIVoiceTyping_Correcting.DisplayName
            : LocalizationUI.AIVoiceTyping_Correct.DisplayName;

        // Feature flag: auto-type is disabled.
        private const bool FEATURE_AUTO_TYPE_ENABLED = false;

        /// <summary>
        /// Exposes the compile-time constant to bindings; it is always false while
        /// FEATURE_AUTO_TYPE_ENABLED is false, whatever AutoTypeEnabled holds.
        /// </summary>
        public bool IsAutoTypeFeatureEnabled => FEATURE_AUTO_TYPE_ENABLED;

        private bool _autoTypeEnabled = false;
        /// <summary>
        /// Persisted through AppGlobalSettings like the hotkey options, not through SettingService.
        /// </summary>
        public bool AutoTypeEnabled
        {
            get => _autoTypeEnabled;
            set
            {
                Set(nameof(AutoTypeEnabled), ref _autoTypeEnabled, value);
                AppGlobalSettings.AIVoiceTypingAutoTypeEnabled = value;                
            }
        }

        // Track where recording was triggered from
        private bool _recordingTriggeredByHotkey = false;
        /// <summary>
        /// Foreground window captured when a hotkey starts a recording; TranscribeAudioFileAsync
        /// resets this and the trigger flag to their defaults as its first step.
        /// </summary>
        private IntPtr _targetWindow = IntPtr.Zero;

        // ── Hotkey Settings ────────────────────────────────────────
        private bool _hotkeyEnabled;
        /// <summary>
        /// These defaults give Ctrl + Alt + A (index 0 is A in AvailableKeys) until LoadAsync
        /// overwrites them from AppGlobalSettings.
        /// </summary>
        private bool _hotkeyCtrl = true;
        private bool _hotkeyShift = false;
        private bool _hotkeyAlt = true;
        private int _selectedKeyIndex = 0;

        public bool HotkeyEnabled
        {
            get => _hotkeyEnabled;
            set
            {
                Set(nameof(HotkeyEnabled), ref _hotkeyEnabled, value);
                AppGlobalSettings.AIVoiceTypingHotkeyEnabled = value;
                // Enabling starts the server without awaiting it, so startup errors reach only
                // TrackError inside StartHotkeyServerAsync; disabling disposes the server
                // synchronously.
                if (value)
                    _ = StartHotkeyServerAsync();
                else
                    StopHotkeyServer();
            }
        }

        public bool HotkeyCtrl
        {
            get => _hotkeyCtrl;
            set
            {
                Set(nameof(HotkeyCtrl), ref _hotkeyCtrl, value);
                AppGlobalSettings.AIVoiceTypingHotkeyCtrl = value;
                // Each modifier change rebuilds the server so the new combination is registered,
                // and refreshes HotkeyDisplayText even when the hotkey is off.
                RestartHotkeyServerIfEnabled();
            }
        }

        public bool HotkeyShift
        {
            get => _hotkeyShift;
            set
            {
                Set(nameof(HotkeyShift), ref _hotkeyShift, value);
                AppGlobalSettings.AIVoiceTypingHotkeyShift = value;
                RestartHotkeyServerIfEnabled();
            }
        }

        public bool HotkeyAlt
        {
            get => _hotkeyAlt;
            set
            {
                Set(nameof(HotkeyAlt), ref _hotkeyAlt, value);
                AppGlobalSettings.AIVoiceTypingHotkeyAlt = value;
                RestartHotkeyServerIfEnabled();
            }
        }

        public int SelectedKeyIndex
        {
            get => _selectedKeyIndex;
            set
            {
                Set(nameof(SelectedKeyIndex), ref _selectedKeyIndex, value);
                // Stores the virtual-key code rather than the index, so LoadAsync has to map it
                // back with GetIndexFromKeyCode.
                AppGlobalSettings.AIVoiceTypingHotkeyKey = GetKeyCodeFromIndex(value);
                RestartHotkeyServerIfEnabled();
            }
        }

        /// <summary>
        /// Order must match both switch tables, which assume index 0 is A through index 16 is F12;
        /// GetHotkeyDisplayText also indexes this list directly.
        /// </summary>
        public List<string> AvailableKeys { get; } = new()
        {
            "A", "V", "R", "T", "Space", "F1", "F2", "F3", "F4", "F5", "F6",
            "F7", "F8", "F9", "F10", "F11", "F12"
        };

        /// <summary>
        /// Computed on each read; the modifier setters, the key setter and LoadAsync raise its
        /// change notification.
        /// </summary>
        public string HotkeyDisplayText => GetHotkeyDisplayText();

        // ── Constructor ────────────────────────────────────────────
        public AIVoiceTypingPageViewModel(
            INavigation navigation,
            ICustomEvent customEvent,
            IWindowAccessor windowAccessor,
            IMediaPlayerInstance mediaPlayerInstance,
            global::Apps.ChatGPT.Services.IRecordClient recordClient,
            global::Apps.ChatGPT.Services.IListenClient listenClient)
        {
            // Each new instance overwrites this static field, so Instance refers to the most
            // recently constructed page model.
            Instance = this;
            Navigation = navigation;
            this.customEvent = customEvent;
            WindowAccessor = windowAccessor;
            this.mediaPlayerInstance = mediaPlayerInstance;
            // Only the record and listen clients are null-checked; the other services are stored
            // as given.
            this.recordClient = recordClient ?? throw new ArgumentNullException(nameof(recordClient));
            this.listenClient = listenClient ?? throw new ArgumentNullException(nameof(listenClient));
            UseLocalDispather = true;

            // Commands are created last, so their lambdas capture services that are already
            // assigned.
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            // IsRecording changes only after the record client call succeeds, so after a failed
            // start the next press tries to start again.
            ToggleRecordingCommand = new SimpleCommand(async (_) =>
            {
                using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_ToggleRecordingCommand");
                if (IsRecording)
                    await StopRecordingAsync();
                else
                    await StartRecordingAsync();
            });

            ClearTextCommand = new SimpleCommand((_) =>
            {
                using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_ClearTextCommand");
                TranscribedText = string.Empty;
            });

            CopyToClipboardCommand = new SimpleCommand(async (_) =>
            {
                using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_CopyToClipboardCommand");
                // Empty or whitespace text is ignored without any dialog.
                if (!string.IsNullOrWhiteSpace(TranscribedText))
                {
                    var dataPackage = new DataPackage();
                    dataPackage.SetText(TranscribedText);
                    Clipboard.SetContent(dataPackage);
                    // ShowDialogAsync does nothing when no XamlRoot is available, so the copy then
                    // happens silently.
                    await ShowDialogAsync("Text copied to clipboard", null);
                }
            });

            SaveToFileCommand = new SimpleCommand(async (_) =>
            {
                using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_SaveToFileCommand");
                if (string.IsNullOrWhiteSpace(TranscribedText)) return;

                // The suggested name carries the local time stamp in yyyyMMdd_HHmmss form, so two
                // saves get the same default name only within the same second.
                var savePicker = new Windows.Storage.Pickers.FileSavePicker
                {
                    SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                    SuggestedFileName = $"Transcription_{DateTime.Now:yyyyMMdd_HHmmss}"
                };

                GlobalApp.Initialize(savePicker);

                // The chosen extension only names the file; both choices receive the same plain
                // text.
                savePicker.FileTypeChoices.Add("Text File", new List<string>() { ".txt" });
                savePicker.FileTypeChoices.Add("Markdown", new List<string>() { ".md" });

                var file = await savePicker.PickSaveFileAsync();
                // A cancelled picker returns null, and then nothing is written and no dialog
                // appears.
                if (file != null)
                {
                    await File.WriteAllTextAsync(file.Path, TranscribedText);
                    await ShowDialogAsync($"Saved to {file.Name}", null);
                }
            });

            // Uses the same picker flow as saving, but writes through ExportTranscriptionAsync,
            // whose exceptions are tracked and then propagate out of this command.
            ExportCommand = new SimpleCommand(async (_) =>
            {
                using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_ExportCommand");
                if (string.IsNullOrWhiteSpace(TranscribedText)) return;

                var savePicker = new Windows.Storage.Pickers.FileSavePicker
                {
                    SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                    SuggestedFileName = $"Transcription_{DateTime.Now:yyyyMMdd_HHmmss}"
                };

                GlobalApp.Initialize(savePicker);
                savePicker.FileTypeChoices.Add("PDF Document", new List<string>() { ".pdf" });
                savePicker.FileTypeChoices.Add("Word Document", new List<string>() { ".docx" });

                var file = await savePicker.PickSaveFileAsync();
                if (file != null)
                {
                    await ExportTranscriptionAsync(file.Path, file.FileType);
                    await ShowDialogAsync($"Exported to {file.Name}", null);
                }
            });

            CorrectTextCommand = new SimpleCommand(async (_) =>
            {
                using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_CorrectTextCommand");
                // The IsCorrecting check stops a second press from sending another request while
                // one is pending.
                if (string.IsNullOrWhiteSpace(TranscribedText) || IsCorrecting)
                    return;

                // CorrectTextAsync returns its input on any failure, and here the input is never
                // blank, so the assignment below never empties the text.
                var originalText = TranscribedText;
                var correctedText = await CorrectTextAsync(originalText);
                IOC.RunAtUI(() =>
                {
                    if (TranscribedText?.StartsWith(originalText, StringComparison.Ordinal) != true)
                        return;
                    correctedText += TranscribedText.Substring(originalText.Length);
                    TranscribedText = correctedText;
                    // With auto-copy on, the clipboard receives the result even when the
                    // correction failed and the text is unchanged.
                    if (AutoCopyToClipboard)
                    {
                        var dataPackage = new DataPackage();
                        dataPackage.SetText(correctedText);
                        Clipboard.SetContent(dataPackage);
                    }
                });
            });
        }

        private async Task StartRecordingAsync()
        {
            using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_StartRecordingAsync");
            try
            {
                // A new token source is created for each start; StopRecordingAsync cancels it
                // after the record client has stopped.
                _cancellationTokenSource = new CancellationTokenSource();

                // The callback receives a WAV file path and queues its transcription on the UI
                // thread, where TranscribeAudioFileAsync updates the bound properties.
                await recordClient.StartRecordingAsync(async (wavFile) =>
                {
                    IOC.RunAtUI(async()=>
                    {
                        await TranscribeAudioFileAsync(wavFile);

                    });
                }, _cancellationTokenSource.Token);

                // Set only after the record client accepts the start; if that call throws, the
                // flag stays false and an error dialog is shown.
                IsRecording = true;
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                await ShowDialogAsync("Error", $"Failed to start recording: {ex.Message}");
            }
        }

        private async Task StopRecordingAsync()
        {
            using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_StopRecordingAsync");
            try
            {
                await recordClient.StopRecordingAsync();

                // IsRecording is cleared and the token cancelled only when the stop call returns
                // normally; if it throws, IsRecording stays true.
                IsRecording = false;
                _cancellationTokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                await ShowDialogAsync("Error", $"Failed to stop recording: {ex.Message}");
            }
        }

        private async Task TranscribeAudioFileAsync(string audioFilePath)
        {
            using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_TranscribeAudioFileAsync");
            try
            {
                // Reset tracking flags IMMEDIATELY to prevent issues with
                // concurrent recordings or exceptions
                _recordingTriggeredByHotkey = false;
                _targetWindow = IntPtr.Zero;

                IsProcessing = true;

                // Transcribe with Whisper
                var result = await TranscribeAudioWithWhisperAsync(audioFilePath);

                // An empty or whitespace result leaves TranscribedText untouched.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    string processedText = result.Trim();

                    // Apply auto-correct if enabled
                    if (AutoCorrect)
                    {
                        // Correction runs before the display text is built, so only the new
                        // segment is sent, and IsCorrecting toggles during it just as with the
                        // button.
                        processedText = await CorrectTextAsync(processedText);
                    }

                    // Determine final display text based on settings
                    string finalDisplayText = processedText;
                    // Example: with TranscribedText "Hello", ClearOnNewRecording off and a result
                    // " world ", the trimmed "world" gives "Hello\n\nworld"; with
                    // ClearOnNewRecording on, the text becomes just "world".
                    if (!ClearOnNewRecording && !string.IsNullOrEmpty(TranscribedText))
                    {
                        // Only add spacing if not clearing on new recording AND there's existing text
                        finalDisplayText = TranscribedText + "\n\n" + processedText;
                    }

                    // Update UI on UI thread
                    IOC.RunAtUI(() =>
                    {
                        TranscribedText = finalDisplayText;

                        // Copies the full display text, earlier segments included, not only the
                        // new one.
                        if (AutoCopyToClipboard)
                        {
                            var dataPackage = new DataPackage();
                            dataPackage.SetText(finalDisplayText);
                            Clipboard.SetContent(dataPackage);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                await ShowDialogAsync("Error", $"Transcription failed: {ex.Message}");
            }
            finally
            {
                IsProcessing = false;
                // Note: _recordingTriggeredByHotkey and _targetWindow already reset
                // at the start of this method to avoid issues with concurrent recordings
            }
        }

        private async Task<string> TranscribeAudioWithWhisperAsync(string audioFilePath)
        {
            try
            {
                // A null transcript becomes an empty string. On an exception, the error is tracked
                // and rethrown, so the caller's error handling shows it.
                return await listenClient.TranscribeAsync(audioFilePath) ?? string.Empty;
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                throw;
            }
        }

        private async Task ExportTranscriptionAsync(string filePath, string fileType)
        {
            using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_ExportTranscriptionAsync");
            try
            {
                if (fileType == ".pdf")
                {
                    await File.WriteAllTextAsync(filePath.Replace(".pdf", ".txt"), TranscribedText);
                    return;
                }
                else if (fileType == ".docx")
                {
                    await File.WriteAllTextAsync(filePath.Replace(".docx", ".txt"), TranscribedText);
                    return;
                }

                await File.WriteAllTextAsync(filePath, TranscribedText);
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                // Rethrowing means the export command skips its confirmation dialog when a write
                // fails.
                throw;
            }
        }

        /// <summary>
        /// Set by the view; until it returns a XamlRoot, every dialog request is dropped without
        /// notice.
        /// </summary>
        public Func<Microsoft.UI.Xaml.XamlRoot> GetXamlRootCallback { get; set; }

        private async Task ShowDialogAsync(string title, string content)
        {
            var xamlRoot = GetXamlRootCallback?.Invoke();
            if (xamlRoot is not null)
            {
                await WinUI3Helper.DisplayDialogAsync(xamlRoot, title, content);
            }
        }

        /// <summary>
        /// Returns the corrected text only when the service reports success and gives a nested,
        /// non-blank result. Every other path, including network, timeout and parse failures,
        /// returns the input unchanged.
        /// </summary>
        private async Task<string> CorrectTextAsync(string textToCorrect)
        {
            using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_CorrectTextAsync");

            // Blank input returns before IsCorrecting is set, so the busy state is never raised
            // for it.
            if (string.IsNullOrWhiteSpace(textToCorrect))
                return textToCorrect;

            try
            {
                IsCorrecting = true;

                // A fresh client is created per call and disposed by the using; hitting the
                // 60-second timeout throws, and the catch turns that into an error dialog.
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(60);

                // The text goes inside square brackets in the input, and the prompt asks the
                // service to return only the corrected sentence without them.
                var request = new
                {
                    input = $"The sentence for you to fix is: [{textToCorrect}]",
                    model = "opus",
                    outputFormat = "json",
                    prompt = "You are a text correction tool. The user will provide a sentence inside brackets. Fix any errors, grammar, and formatting issues. Preserve the original wording as closely as possible. Output only the corrected sentence without brackets. No explanations."
                 };

                var content = new StringContent(
                    System.Text.Json.JsonSerializer.Serialize(request),
                    Encoding.UTF8,
                    "application/json");

                var response = await httpClient.PostAsync(
                    AppGlobalSettings.TextCorrectionServiceUrl,
                    content);

                // A non-success status is tracked as an error but shows no dialog, unlike an
                // exception.
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    // The outer object's result property is itself a JSON string, which is parsed
                    // a second time; for example, an outer result whose string value is
                    // {"result":"Fixed."} yields Fixed.
                    var apiResponse = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(responseBody);

                    if (apiResponse.TryGetProperty("result", out var resultElement))
                    {
                        var resultString = resultElement.GetString();
                        if (!string.IsNullOrEmpty(resultString))
                        {
                            // Parse the inner result which contains the actual chat response
                            var innerResult = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(resultString);
                            if (innerResult.TryGetProperty("result", out var chatResultElement))
                            {
                                var correctedText = chatResultElement.GetString();
                                // A blank inner result falls through to return the original text.
                                if (!string.IsNullOrWhiteSpace(correctedText))
                                {
                                    return correctedText;
                                }
                            }
                        }
                    }
                }
                else
                {
                    customEvent.TrackError(new Exception($"Text correction API returned status {response.StatusCode}"));
                }
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                await ShowDialogAsync("Error", $"Text correction failed: {ex.Message}");
            }
            finally
            {
                // Runs on every exit from the try, including the successful return above.
                IsCorrecting = false;
            }

            return textToCorrect;
        }

        private async Task StartHotkeyServerAsync()
        {
            // Returns at once when a server already exists, which is why a restart must call
            // StopHotkeyServer first.
            if (_hotkeyServer != null) return;

            try
            {
                _hotkeyServer = new HotKeyHttpStartServerMini();
                _hotkeyServer.SignalReceived += OnHotkeySignalReceived;

                // Configure hotkey with user's settings
                var customConfig = GetCustomHotkeyConfigs();
                // Registers exactly one hotkey, built from the current modifier and key
                // properties.
                _hotkeyServer.SetCustomConfigs(customConfig);

                // If starting throws, the catch disposes the server and clears _hotkeyServer, so
                // a later start call can try again.
                await _hotkeyServer.StartServerAsync();
                customEvent.TrackEvent("HotkeyServer_Started", new() { });
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                StopHotkeyServer();
            }
        }

        private void StopHotkeyServer()
        {
            if (_hotkeyServer != null)
            {
                // Unsubscribing before disposal means the old server's signals no longer reach
                // this handler.
                _hotkeyServer.SignalReceived -= OnHotkeySignalReceived;
                _hotkeyServer.Dispose();
                _hotkeyServer = null;
                customEvent.TrackEvent("HotkeyServer_Stopped", new() { });
            }
        }

        private void RestartHotkeyServerIfEnabled()
        {
            if (HotkeyEnabled)
            {
                StopHotkeyServer();
                _ = StartHotkeyServerAsync();
            }
            RaisePropertyChanged(nameof(HotkeyDisplayText));
        }

        /// <summary>
        /// Every signal toggles recording; the signal text is not inspected.
        /// </summary>
        private void OnHotkeySignalReceived(object sender, string signal)
        {
            // Capture the foreground window when the hotkey is pressed
            IntPtr capturedWindow = IntPtr.Zero;
            // The foreground window is read on the signal's own thread before the UI dispatch, and
            // only when a recording is about to start, and only on Windows (user32); a stop press
            // and other systems leave it as IntPtr.Zero.
            if (!IsRecording && OperatingSystem.IsWindows())
            {
                capturedWindow = GetForegroundWindow();
            }

            IOC.RunAtUI(() =>
            {
                // IsRecording is checked again on the UI thread because it may change between the
                // signal and the dispatched work.
                if (!IsRecording)
                {
                    // Starting new recording - remember where to type
                    _recordingTriggeredByHotkey = true;
                    _targetWindow = capturedWindow;
                    customEvent.TrackEvent("AutoType_TargetWindowCaptured", new Dictionary<string, string>
                    {
                        { "WindowHandle", _targetWindow.ToString() }
                    });
                }

                // Runs the same command as the toggle button, so hotkey and button share one start
                // and stop path.
                ToggleRecordingCommand?.Execute(null);
            });
        }

        /// <summary>
        /// Example: Ctrl and Alt checked with index 5 gives ModifierKeys [2, 1] and the VK_F1 key
        /// code, with beeping off and the toggle_recording signal.
        /// </summary>
        private HttpStartServers.HotKeyHttpStartServerMini.HotkeyConfig[] GetCustomHotkeyConfigs()
        {
            var modifierKeys = new List<int>();
            if (HotkeyCtrl) modifierKeys.Add(2); // MOD_CONTROL
            if (HotkeyShift) modifierKeys.Add(4); // MOD_SHIFT
            if (HotkeyAlt) modifierKeys.Add(1); // MOD_ALT

            var keyCode = GetKeyCodeFromIndex(SelectedKeyIndex);

            return new[]
            {
                new HotKeyHttpStartServerMini.HotkeyConfig
                {
                    Key = keyCode,
                    ModifierKeys = modifierKeys.ToArray(),
                    Beep = false,
                    Signal = "toggle_recording"
                }
            };
        }

        private string GetHotkeyDisplayText()
        {
            var parts = new List<string>();
            if (HotkeyCtrl) parts.Add("Ctrl");
            if (HotkeyShift) parts.Add("Shift");
            if (HotkeyAlt) parts.Add("Alt");
            // An index outside AvailableKeys throws here; indexes restored by LoadAsync always
            // fall in 0 to 16. Example: Ctrl and Alt with index 5 gives "Ctrl + Alt + F1".
            parts.Add(AvailableKeys[SelectedKeyIndex]);
            return string.Join(" + ", parts);
        }

        /// <summary>
        /// Any index outside 0 to 16 falls back to VK_A, the same as index 0.
        /// </summary>
        private int GetKeyCodeFromIndex(int index)
        {
            return index switch
            {
                0 => (int)VK.VK_A,
                1 => (int)VK.VK_V,
                2 => (int)VK.VK_R,
                3 => (int)VK.VK_T,
                4 => (int)VK.VK_SPACE,
                5 => (int)VK.VK_F1,
                6 => (int)VK.VK_F2,
                7 => (int)VK.VK_F3,
                8 => (int)VK.VK_F4,
                9 => (int)VK.VK_F5,
                10 => (int)VK.VK_F6,
                11 => (int)VK.VK_F7,
                12 => (int)VK.VK_F8,
                13 => (int)VK.VK_F9,
                14 => (int)VK.VK_F10,
                15 => (int)VK.VK_F11,
                16 => (int)VK.VK_F12,
                _ => (int)VK.VK_A,
            };
        }

        /// <summary>
        /// Inverse of GetKeyCodeFromIndex; an unknown stored code maps to 0, so the hotkey then
        /// shows and registers as A.
        /// </summary>
        private int GetIndexFromKeyCode(int keyCode)
        {
            return keyCode switch
            {
                (int)VK.VK_A => 0,
                (int)VK.VK_V => 1,
                (int)VK.VK_R => 2,
                (int)VK.VK_T => 3,
                (int)VK.VK_SPACE => 4,
                (int)VK.VK_F1 => 5,
                (int)VK.VK_F2 => 6,
                (int)VK.VK_F3 => 7,
                (int)VK.VK_F4 => 8,
                (int)VK.VK_F5 => 9,
                (int)VK.VK_F6 => 10,
                (int)VK.VK_F7 => 11,
                (int)VK.VK_F8 => 12,
                (int)VK.VK_F9 => 13,
                (int)VK.VK_F10 => 14,
                (int)VK.VK_F11 => 15,
                (int)VK.VK_F12 => 16,
                _ => 0,
            };
        }

        public override async Task LoadAsync()
        {
            // Stays busy for the whole load, including the awaited hotkey server start.
            using var busy = MakeBusy();
            using var op = customEvent.StartOp("AIVoiceTypingPageViewModel_LoadAsync");

            // Backing fields are assigned directly so the setters neither write values back to
            // storage nor start or restart the hotkey server during loading; each change is
            // announced by hand instead.
            _autoCorrect = SettingService.Get<bool>(nameof(AutoCorrect), false);
            RaisePropertyChanged(nameof(AutoCorrect));

            _clearOnNewRecording = SettingService.Get<bool>(nameof(ClearOnNewRecording), false);
            RaisePropertyChanged(nameof(ClearOnNewRecording));

            _autoCopyToClipboard = SettingService.Get<bool>(nameof(AutoCopyToClipboard), false);
            RaisePropertyChanged(nameof(AutoCopyToClipboard));

            // Initialize hotkey settings from AppGlobalSettings
            _hotkeyEnabled = AppGlobalSettings.AIVoiceTypingHotkeyEnabled;
            RaisePropertyChanged(nameof(HotkeyEnabled));

            _hotkeyCtrl = AppGlobalSettings.AIVoiceTypingHotkeyCtrl;
            RaisePropertyChanged(nameof(HotkeyCtrl));

            _hotkeyShift = AppGlobalSettings.AIVoiceTypingHotkeyShift;
            RaisePropertyChanged(nameof(HotkeyShift));

            _hotkeyAlt = AppGlobalSettings.AIVoiceTypingHotkeyAlt;
            RaisePropertyChanged(nameof(HotkeyAlt));

            // The stored value is a key code and is converted back to a list index.
            _selectedKeyIndex = GetIndexFromKeyCode(AppGlobalSettings.AIVoiceTypingHotkeyKey);
            RaisePropertyChanged(nameof(SelectedKeyIndex));

            // Announced after all modifiers and the key are loaded, so the text shows the final
            // combination.
            RaisePropertyChanged(nameof(HotkeyDisplayText));

            _autoTypeEnabled = AppGlobalSettings.AIVoiceTypingAutoTypeEnabled;
            RaisePropertyChanged(nameof(AutoTypeEnabled));

            // Start hotkey server if enabled
            if (HotkeyEnabled)
            {
                // The server starts once, here, after all hotkey settings are loaded; the call
                // returns at once if a server from an earlier enable still exists.
                await StartHotkeyServerAsync();
            }

            await Task.CompletedTask;
        }
    }
}
