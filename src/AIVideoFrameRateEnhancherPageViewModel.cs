/*
 * Lets the user pick a video, uploads it, asks a remote service to raise its frame rate, and
 * previews the original and the result in two media players before the result is saved to disk or
 * copied to the clipboard. Picking a file sets the video path and a new session id and attaches
 * the original player. Enhancing then writes the video bytes and a metadata record to two
 * key-value stores, under keys built from that session id. Next it posts only the session id and
 * options to the endpoint, and the returned video is written to a temp file. That temp file backs
 * the second player and the save and copy commands, and Reset drops all this state and starts a
 * fresh session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using MoviesFinder;
using SCORPIOXINC.Toolkit.Std;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using DataPackage = Windows.ApplicationModel.DataTransfer.DataPackage;
using HttpClient = System.Net.Http.HttpClient;
using MediaPlayer = Windows.Media.Playback.MediaPlayer;
namespace WhisperUI
{
    /// <summary>
    /// One instance holds the paths, players, session id and cancellation source that all the
    /// commands share, so every command works on the most recently loaded video.
    /// </summary>
    [Singleton]
    public class AIVideoFrameRateEnhancherPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The query string already has one parameter, which is why the timeout is later appended
        /// with an ampersand rather than a question mark.
        /// </summary>
        private static string API_ENDPOINT => AppGlobalSettings.AIVideoServiceUrl.TrimEnd('/') + "/api/AIVideo/Generate?app=enhanceframerate";
        private const int DEFAULT_TIMEOUT_SECONDS = 1200; // 20 minutes for frame rate enhancement

        /// <summary>
        /// Every command wraps its work in an operation scope from this object and reports errors
        /// and the per-run telemetry dictionary through it.
        /// </summary>
        private readonly ICustomEvent customEvent;
        /// <summary>
        /// Replaced at the start of each enhancement run, so Cancel always targets the latest run;
        /// it is null until the first run, and then cancelling does nothing.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// Points at the temp file written by the last successful run; save and copy read it, and
        /// Reset clears it.
        /// </summary>
        private string? _enhancedVideoPath;
        private string? _originalVideoPath;

        // MediaPlayer instances for dual preview
        private MediaPlayer? _originalMediaPlayer;
        private MediaPlayer? _enhancedMediaPlayer;

        // Session ID for cache identification
        private string _sessionId;
        /// <summary>
        /// The enhancement run builds both store keys and the request body from this value, so it
        /// must not change between the uploads and the POST; it is regenerated on load, reset and
        /// page load.
        /// </summary>
        public string SessionId
        {
            get => _sessionId;
            set => Set(nameof(SessionId), ref _sessionId, value);
        }

        // Progress tracking
        public IRelativeProgressBar RelativeProgress {  get; set; }
        /// <summary>
        /// Exposed for binding only; nothing in this class reads or sets it.
        /// </summary>
        public ReportAIControl ReportAI { get; set; }

        // Callback to set media player in the View
        public Action<MediaPlayer?, bool>? SetMediaPlayerCallback { get; set; } // true for original, false for enhanced

        // MVVM Commands
        public SimpleCommand BrowseVideoCommand;
        /// <summary>
        /// While a run is busy, invoking this again cancels that run instead of starting a second
        /// one.
        /// </summary>
        public SimpleCommand EnhanceCommand;
        public SimpleCommand CancelCommand;
        public SimpleCommand SaveVideoCommand;
        public SimpleCommand CopyVideoCommand;
        public SimpleCommand ResetCommand;

        /// <summary>
        /// Set from the picker and read by the enhancement run both to read the bytes and to name
        /// the uploaded file.
        /// </summary>
        private string _videoPath;
        public string VideoPath
        {
            get => _videoPath;
            set => Set(nameof(VideoPath), ref _videoPath, value);
        }

        private int _selectedFPSIndex = 1; // Default: 60 FPS
        /// <summary>
        /// Index into the FPS table in the enhancement run: 0 gives 30, 1 gives 60, 2 gives 120 and
        /// 3 gives 144.
        /// </summary>
        public int SelectedFPSIndex
        {
            get => _selectedFPSIndex;
            set => Set(nameof(SelectedFPSIndex), ref _selectedFPSIndex, value);
        }

        private int _selectedQualityIndex = 1; // Default: Balanced
        /// <summary>
        /// Index into the quality table: 0 gives fast, 1 gives balanced and 2 gives high.
        /// </summary>
        public int SelectedQualityIndex
        {
            get => _selectedQualityIndex;
            set => Set(nameof(SelectedQualityIndex), ref _selectedQualityIndex, value);
        }

        private bool _hasOriginalVideo;
        public bool HasOriginalVideo
        {
            get => _hasOriginalVideo;
            set => Set(nameof(HasOriginalVideo), ref _hasOriginalVideo, value);
        }

        private bool _hasEnhancedVideo;
        public bool HasEnhancedVideo
        {
            get => _hasEnhancedVideo;
            set => Set(nameof(HasEnhancedVideo), ref _hasEnhancedVideo, value);
        }

        /// <summary>
        /// Computed rather than stored, so the constructor's handler raises a change for it
        /// whenever VideoPath or IsBusy changes; a file deleted after picking is only noticed when
        /// one of those properties changes again.
        /// </summary>
        public bool CanEnhance => !IsBusy && !string.IsNullOrWhiteSpace(VideoPath) && System.IO.File.Exists(VideoPath);

        // Status property
        private string _statusText = (Extension.Translate("AIVideoFrameRateEnhancher_Ready")).IfEmptyUse("Ready to enhance video frame rate");
        public string StatusText
        {
            get => _statusText;
            set => Set(nameof(StatusText), ref _statusText, value);
        }

        // Function to get XamlRoot
        public Func<Microsoft.UI.Xaml.XamlRoot> GetXamlRootCallback;

        /// <summary>
        /// The XamlRoot and media-player callbacks are not set here, so the view must assign them
        /// before any command shows a dialog or a preview.
        /// </summary>
        public AIVideoFrameRateEnhancherPageViewModel(ICustomEvent customEvent)
        {
            this.customEvent = customEvent;
            this.UseLocalDispather = true;

            // Generate initial session ID
            SessionId = Guid.NewGuid().ToString();

            InitCommands();

            // Subscribe to property changes
            PropertyChanged += (s, e) =>
            {
                // CanEnhance has no setter of its own, so without this forwarding the bound UI
                // would never see it change.
                if (e.PropertyName == nameof(VideoPath) || e.PropertyName == nameof(IsBusy))
                {
                    RaisePropertyChanged(nameof(CanEnhance));
                }
            };
        }

        /// <summary>
        /// Each command records one named operation; Browse, Save and Load show errors in a dialog,
        /// while Copy only tracks them.
        /// </summary>
        private void InitCommands()
        {
            BrowseVideoCommand = new SimpleCommand(async (browser) =>
            {
                using (customEvent.StartOp(nameof(AIVideoFrameRateEnhancherPageViewModel) + "_" + nameof(BrowseVideoCommand)))
                {
                    try
                    {
                        var picker = new FileOpenPicker
                        {
                            SuggestedStartLocation = PickerLocationId.VideosLibrary,
                            FileTypeFilter = { ".mp4", ".avi", ".mov", ".mkv", ".wmv" }
                        };

                        // The picker is passed to this helper before it is shown; in a WinUI 3
                        // desktop app a picker has to be tied to a window before it can open.
                        GlobalApp.Initialize(picker);
                        var file = await picker.PickSingleFileAsync();

                        // A dismissed picker returns null, which leaves the current video and
                        // session unchanged.
                        if (file != null)
                        {
                            await LoadVideoFile(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        customEvent.TrackError(ex);
                        await WinUI3Helper.DisplayDialogAsync(
                            GetXamlRootCallback.Invoke(),
                            Extension.Translate("AIVideoFrameRateEnhancher_ErrorTitle"),
                            ex.Message
                        );
                    }
                }
            });

            EnhanceCommand = new SimpleCommand(async (browser) =>
            {
                using (customEvent.StartOp(nameof(AIVideoFrameRateEnhancherPageViewModel) + "_" + nameof(EnhanceCommand)))
                {
                    if (IsBusy)
                    {
                        // A second press during a run is routed to Cancel, and the running task
                        // ends through its cancellation catch.
                        CancelCommand?.Execute(null);
                        return;
                    }

                    // Checked again here because the command can run even when CanEnhance is
                    // false, for example when the file has been deleted since picking.
                    if (string.IsNullOrWhiteSpace(VideoPath) || !System.IO.File.Exists(VideoPath))
                    {
                        await WinUI3Helper.DisplayDialogAsync(
                            GetXamlRootCallback.Invoke(),
                            Extension.Translate("AIVideoFrameRateEnhancher_ErrorTitle"),
                            Extension.Translate("AIVideoFrameRateEnhancher_NoVideo")
                        );
                        return;
                    }

                    await EnhanceVideoFrameRateAsync();
                }
            });

            CancelCommand = new SimpleCommand((browser) =>
            {
                // Cancelling the token aborts whichever of the file read, temp-file write or POST
                // is pending; the progress bar is stopped right away instead of waiting for the
                // run's finally block.
                _cancellationTokenSource?.Cancel();
                RelativeProgress?.Stop();
                return;
            });

            SaveVideoCommand = new SimpleCommand(async (_) =>
            {
                using (customEvent.StartOp(nameof(AIVideoFrameRateEnhancherPageViewModel) + "_" + nameof(SaveVideoCommand)))
                {
                    await SaveEnhancedVideoAsync();
                }
            });

            CopyVideoCommand = new SimpleCommand(async (_) =>
            {
                using (customEvent.StartOp(nameof(AIVideoFrameRateEnhancherPageViewModel) + "_" + nameof(CopyVideoCommand)))
                {
                    await CopyEnhancedVideoAsync();
                }
            });

            ResetCommand = new SimpleCommand((_) =>
            {
                using (customEvent.StartOp(nameof(AIVideoFrameRateEnhancherPageViewModel) + "_" + nameof(ResetCommand)))
                {
                    Reset();
                }
            });
        }

        /// <summary>
        /// Each new pick gets a new session id, so a later run uploads under keys that do not
        /// collide with earlier videos.
        /// </summary>
        private async Task LoadVideoFile(StorageFile file)
        {
            try
            {
                using (MakeBusy())
                {
                    VideoPath = file.Path;
                    _originalVideoPath = file.Path;

                    // Generate new session ID for new video
                    SessionId = Guid.NewGuid().ToString();

                    // Create media player for original video
                    var mediaSource = Windows.Media.Core.MediaSource.CreateFromUri(new Uri(file.Path));
                    // The original player is created once and reused, and only its Source is
                    // swapped for each new file.
                    if (_originalMediaPlayer == null)
                    {
                        _originalMediaPlayer = new MediaPlayer();
                    }
                    _originalMediaPlayer.Source = mediaSource;
                    SetMediaPlayerCallback?.Invoke(_originalMediaPlayer, true);

                    HasOriginalVideo = true;
                    // A newly picked video hides the previous result, but the old enhanced path is
                    // kept until the next run or a reset.
                    HasEnhancedVideo = false;
                    StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_VideoLoaded")).IfEmptyUse("Video loaded. Ready to enhance frame rate.");
                }
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                // On failure the path and flag are cleared so CanEnhance turns false, and the
                // error is shown in a dialog.
                VideoPath = string.Empty;
                HasOriginalVideo = false;
                await WinUI3Helper.DisplayDialogAsync(
                    GetXamlRootCallback.Invoke(),
                    Extension.Translate("AIVideoFrameRateEnhancher_ErrorTitle"),
                    ex.Message
                );
            }
        }

        private async Task EnhanceVideoFrameRateAsync()
        {
            // FPS options array: 30, 60, 120, 144
            string[] fpsOptions = { "30", "60", "120", "144" };
            // Both lookups run before the try block, so an index outside the table throws straight
            // out of the method without a status update or telemetry.
            string targetFPS = fpsOptions[SelectedFPSIndex];

            // Quality options array: fast, balanced, high
            string[] qualityOptions = { "fast", "balanced", "high" };
            string quality = qualityOptions[SelectedQualityIndex];

            // This dictionary collects telemetry for the run and is sent once in the finally
            // block, carrying Success, Cancelled or Error keys depending on how the run ended.
            var dict = new Dictionary<string, string>
            {
                ["VideoPath"] = VideoPath,
                ["TargetFPS"] = targetFPS,
                ["Quality"] = quality,
                ["SessionId"] = SessionId
            };

            using (MakeBusy())
            {
                try
                {
                    // The previous result is hidden as soon as a new run starts, so a failed run
                    // does not leave the old result shown as current.
                    HasEnhancedVideo = false;
                    // Start progress bar
                    RelativeProgress?.Start();
                    StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_Enhancing")).IfEmptyUse($"Enhancing video to {targetFPS} FPS...");

                    _cancellationTokenSource = new CancellationTokenSource();

                    // Get API token
                    var apiToken = await Services.ScorpioXApiTokenService.GetApiTokenAsync();

                    // An empty token stops the run before any upload; the error is handled by the
                    // general catch, which shows a dialog.
                    if (string.IsNullOrEmpty(apiToken))
                    {
                        throw new InvalidOperationException("Failed to obtain API token");
                    }

                    using (var httpClient = new HttpClient())
                    {
                        // The client timeout matches the timeoutSeconds value sent in the query.
                        // When it expires, HttpClient throws TaskCanceledException, which is an
                        // OperationCanceledException, so a timeout is reported as a cancellation
                        // rather than an error.
                        httpClient.Timeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SECONDS);
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiToken);

                        var cache = new GCPGlobalCache();
                        var MODIFIED_INDEX_API = FinderServiceX.Create("");

                        // Read video file
                        var videoFileBytes = await File.ReadAllBytesAsync(VideoPath, _cancellationTokenSource.Token);
                        // The file key holds the session id plus a fresh GUID in N format (32 hex
                        // digits, no hyphens), so repeated runs in one session upload under
                        // distinct keys.
                        var videoCacheKey = $"SCORPIOX_AIVideoEnhanceFrameRate_FILE_{SessionId}_{Guid.NewGuid():N}";

                        // The uploaded bytes expire after one day; the whole file is read into
                        // memory first, so memory use grows with the video's size.
                        await cache.SetValueAsync(videoCacheKey, videoFileBytes, TimeSpan.FromDays(1));

                        // Set metadata
                        var imageInputs = new[] {
                            new
                            {
                                Key = videoCacheKey,
                                Value = Path.GetFileName(VideoPath)
                            }
                        };
                        // The metadata is an imageInputs array with a single entry that pairs the
                        // upload key with the file name, for example the key and "clip.mp4".
                        var imageGenMediaInputs = new
                        {
                            imageInputs = imageInputs
                        };

                        // Unlike the file key, this key carries only the session id, so a second
                        // run in the same session overwrites the metadata and points it at the
                        // newest upload.
                        var metaCacheKey = "SCORPIOX_AIVideoEnhanceFrameRate_MetadataINPUT_" + SessionId;

                        // Both writes are awaited before the POST, because the request body
                        // carries only the session id, and the uploaded data is stored under keys
                        // built from that id.
                        await MODIFIED_INDEX_API.SetValueAsync(
                            metaCacheKey,
                            imageGenMediaInputs.ToJSONString()
                        );

                        // Prepare request JSON
                        var requestJson = System.Text.Json.JsonSerializer.Serialize(new
                        {
                            sessionId = SessionId,
                            options = $"targetFPS={targetFPS};quality={quality}"
                        });
                        // With the defaults this sends options "targetFPS=60;quality=balanced"
                        // along with the session id.
                        var content = new StringContent(requestJson, System.Text.Encoding.UTF8, "application/json");

                        // Call API
                        var response = await httpClient.PostAsync($"{API_ENDPOINT}&timeoutSeconds={DEFAULT_TIMEOUT_SECONDS}", content, _cancellationTokenSource.Token);

                        // The error body is folded into the exception message, and that message
                        // becomes the status text and the dialog text.
                        if (!response.IsSuccessStatusCode)
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            throw new Exception($"API returned {response.StatusCode}: {errorContent}");
                        }

                        var contentType = response.Content.Headers.ContentType?.MediaType;
                        if (contentType != null && contentType.StartsWith("video/"))
                        {
                            // Download enhanced video
                            var enhancedVideoBytes = await response.Content.ReadAsByteArrayAsync();
                            // Each run writes to a new, uniquely named temp file, so players or
                            // clipboard items that still hold an earlier result are not
                            // overwritten.
                            var tempVideoPath = Path.Combine(Path.GetTempPath(), $"aivideoframerate_{Guid.NewGuid()}_enhanced.mp4");
                            await File.WriteAllBytesAsync(tempVideoPath, enhancedVideoBytes, _cancellationTokenSource.Token);

                            // Set only after the write finishes, so save and copy never see a
                            // partly written file.
                            _enhancedVideoPath = tempVideoPath;

                            // Create media player for enhanced video preview
                            IOC.RunAtUI(async () =>
                            {
                                // This UI-thread work is queued without being awaited, so
                                // HasEnhancedVideo and the status below can change before the
                                // enhanced player is attached.
                                var mediaSource = Windows.Media.Core.MediaSource.CreateFromUri(new Uri(tempVideoPath));
                                if (_enhancedMediaPlayer == null)
                                {
                                    _enhancedMediaPlayer = new MediaPlayer();
                                }
                                _enhancedMediaPlayer.Source = mediaSource;
                                SetMediaPlayerCallback?.Invoke(_enhancedMediaPlayer, false);
                            });

                            HasEnhancedVideo = true;
                            StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_CompletedSuccessfully")).IfEmptyUse($"Frame rate enhanced to {targetFPS} FPS successfully");

                            // Only reached on success; the run's outcome is read later from these
                            // keys in the telemetry event.
                            dict["Success"] = "true";
                            dict["EnhancedVideoSize"] = enhancedVideoBytes.Length.ToString();
                            dict["TargetFPS"] = targetFPS;
                            dict["Quality"] = quality;
                        }
                        else
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            throw new Exception($"Unexpected response type: {contentType}. Response: {errorContent}");
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Reached both on a user cancel and on the client timeout; neither one is
                    // reported as an error.
                    StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_Cancelled")).IfEmptyUse("Enhancement cancelled");
                    dict["Cancelled"] = "true";
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    // The raw exception message is shown as it is, without translation, unlike the
                    // other status texts.
                    StatusText = $"Error: {ex.Message}";
                    dict["Error"] = ex.Message;

                    // The error dialog is sent to the UI thread because this catch may run after
                    // awaits that did not return to it.
                    IOC.RunAtUI(async () =>
                    {
                        await WinUI3Helper.DisplayDialogAsync(
                            GetXamlRootCallback.Invoke(),
                            Extension.Translate("AIVideoFrameRateEnhancher_ErrorTitle"),
                            ex.Message
                        );
                    });
                }
                finally
                {
                    // Runs on every path, including cancel and error, so the progress bar always
                    // stops and exactly one telemetry event is sent for each run that reached the
                    // try block.
                    RelativeProgress?.Stop();
                    customEvent.TrackEvent("AIVideoFrameRateEnhancher_Enhance", dict);
                }
            }
        }

        private async Task SaveEnhancedVideoAsync()
        {
            // Does nothing if no run has succeeded yet or the temp file has since been removed.
            if (string.IsNullOrEmpty(_enhancedVideoPath) || !System.IO.File.Exists(_enhancedVideoPath))
                return;

            try
            {
                // The suggested name uses local time in the yyyyMMdd_HHmmss format.
                var savePicker = new FileSavePicker
                {
                    SuggestedFileName = $"AIVideoFrameRateEnhancher_{DateTime.Now:yyyyMMdd_HHmmss}.mp4"
                };
                savePicker.FileTypeChoices.Add("MP4 Video", new List<string> { ".mp4" });

                GlobalApp.Initialize(savePicker);
                var file = await savePicker.PickSaveFileAsync();

                if (file != null)
                {
                    var sourceFile = await StorageFile.GetFileFromPathAsync(_enhancedVideoPath);
                    // Overwrites the target the user chose, because the save picker has already
                    // asked whether to replace an existing file.
                    await sourceFile.CopyAndReplaceAsync(file);

                    StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_VideoSaved")).IfEmptyUse("Enhanced video saved successfully");
                    await WinUI3Helper.DisplayDialogAsync(
                        GetXamlRootCallback.Invoke(),
                        Extension.Translate("AIVideoFrameRateEnhancher_TaskCompleted"),
                        file.Name
                    );
                }
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
                await WinUI3Helper.DisplayDialogAsync(
                    GetXamlRootCallback.Invoke(),
                    Extension.Translate("AIVideoFrameRateEnhancher_ErrorTitle"),
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Puts the temp file on the clipboard as a storage item rather than as bytes, so the file
        /// must still exist when it is pasted.
        /// </summary>
        private async Task CopyEnhancedVideoAsync()
        {
            if (string.IsNullOrEmpty(_enhancedVideoPath) || !System.IO.File.Exists(_enhancedVideoPath))
                return;

            try
            {
                var dataPackage = new DataPackage();

                var storageFile = await StorageFile.GetFileFromPathAsync(_enhancedVideoPath);
                dataPackage.SetStorageItems(new List<StorageFile> { storageFile });

                Clipboard.SetContent(dataPackage);

                await WinUI3Helper.DisplayDialogAsync(
                    GetXamlRootCallback.Invoke(),
                    Extension.Translate("AIVideoFrameRateEnhancher_TaskCompleted"),
                    Extension.Translate("AIVideoFrameRateEnhancher_Copied")
                );
            }
            catch (Exception ex)
            {
                // Copy failures are only tracked, and the user sees no dialog.
                customEvent.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns the page to its initial state; a run that is in progress is not cancelled here.
        /// </summary>
        private void Reset()
        {
            VideoPath = string.Empty;
            _originalVideoPath = null;
            _enhancedVideoPath = null;
            HasOriginalVideo = false;
            HasEnhancedVideo = false;
            // Generate new session ID
            SessionId = Guid.NewGuid().ToString();
            StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_Ready")).IfEmptyUse("Ready to enhance video frame rate");
            // Each player has its source cleared before it is dropped, and the view gets null
            // through the callback so it can detach that preview.
            if (_originalMediaPlayer != null)
            {
                _originalMediaPlayer.Source = null;
                SetMediaPlayerCallback?.Invoke(null, true);
                _originalMediaPlayer.Dispose();
                _originalMediaPlayer = null;
            }
            if (_enhancedMediaPlayer != null)
            {
                _enhancedMediaPlayer.Source = null;
                SetMediaPlayerCallback?.Invoke(null, false);
                _enhancedMediaPlayer.Dispose();
                _enhancedMediaPlayer = null;
            }
        }

        /// <summary>
        /// Runs when the page loads and gives it a new session id and the ready status; on error it
        /// tracks the exception and returns early.
        /// </summary>
        public async override Task LoadAsync()
        {
            using (MakeBusy())
            {
                try
                {
                    // Generate initial session ID
                    SessionId = Guid.NewGuid().ToString();
                    StatusText = (Extension.Translate("AIVideoFrameRateEnhancher_Ready")).IfEmptyUse("Ready to enhance video frame rate");
                }
                catch (Exception y)
                {
                    customEvent.TrackError(y);
                    return;
                }
            }

            return;
        }
    }
}
