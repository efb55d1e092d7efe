/*
 * Runs a native face engine on a picked photo or video in five modes: swap, blend, enhance,
 * colorize and upscale. Swap and blend also take a source face. Picking files or changing the mode
 * updates the bound texts and visibilities and recomputes CanProcess. ProcessAsync initialises the
 * engine once and derives an output path beside the target. For images it calls one native
 * function on a worker thread; for videos ffmpeg splits the frames, the engine swaps the frame
 * folder while progress is polled, and ffmpeg re-encodes the result. ProgressVisibility serves as
 * the busy flag for CanProcess, the debug server and the status reply, and a line-based TCP debug
 * channel can set inputs, switch mode and trigger runs, answering with JSON events.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using System.IO;
using System.Text.RegularExpressions;

namespace WhisperUI
{
    [Singleton]
    public class AIFaceBlendPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Debug log file in the user's local application data folder; each Log call appends to it,
        /// so it keeps growing across runs.
        /// </summary>
        static readonly string _logPath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "aifaceblend-debug.log");
        /// <summary>
        /// Appends one line stamped with the time of day to milliseconds, such as "[14:03:07.512]
        /// ViewModel initialized"; any exception from the write is swallowed so a locked or
        /// unwritable log file cannot interrupt processing.
        /// </summary>
        static void Log(string msg)
        {
            try { System.IO.File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n"); }
            catch { }
        }

        /// <summary>
        /// Set only after facefusion_init returns 0; from then on InitEngineAsync returns true
        /// without calling the engine again, and the status reply reports it as "initialized".
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Latches a failed facefusion_init so that InitEngineAsync returns false on every later
        /// call without retrying, for the life of this instance.
        /// </summary>
        private bool _initFailed;

        /// <summary>
        /// Mode indices match SelectedModeIndex, the TCP mode names swap, blend, enhance, colorize
        /// and upscale in that order, and the modeNames array in the status reply, so all three
        /// must stay in step.
        /// </summary>
        public const int ModeSwap = 0;
        public const int ModeBlend = 1;
        public const int ModeEnhance = 2;
        public const int ModeColorize = 3;
        public const int ModeUpscale = 4;

        private int _selectedModeIndex = 0;
        /// <summary>
        /// The setter calls UpdateModeUI on every assignment, even when the value is unchanged, so
        /// texts, visibilities and CanProcess are refreshed each time.
        /// </summary>
        public int SelectedModeIndex
        {
            get => _selectedModeIndex;
            set
            {
                Set(ref _selectedModeIndex, value);
                UpdateModeUI();
            }
        }

        /// <summary>
        /// Swap and blend are the only modes that read a source face; UpdateCanProcess requires an
        /// existing source file only while this is true.
        /// </summary>
        private bool IsTwoImageMode => _selectedModeIndex == ModeSwap || _selectedModeIndex == ModeBlend;

        // Source section visibility
        private Visibility _sourceVisibility = Visibility.Visible;
        public Visibility SourceVisibility
        {
            get => _sourceVisibility;
            set => Set(ref _sourceVisibility, value);
        }

        // Target section header text — changes per mode
        private string _targetHeaderText = Extension.Translate("FaceBlend_TargetPhoto");
        public string TargetHeaderText
        {
            get => _targetHeaderText;
            set => Set(ref _targetHeaderText, value);
        }

        // Mode description text shown on Process card
        private string _modeDescription = "";
        public string ModeDescription
        {
            get => _modeDescription;
            set => Set(ref _modeDescription, value);
        }

        // Process button text
        private string _processButtonText = Extension.Translate("FaceBlend_BtnSwap");
        public string ProcessButtonText
        {
            get => _processButtonText;
            set => Set(ref _processButtonText, value);
        }

        // Enhancement settings
        private bool _enhanceAfterSwap = true;
        public bool EnhanceAfterSwap
        {
            get => _enhanceAfterSwap;
            set => Set(ref _enhanceAfterSwap, value);
        }

        // Video handling
        private bool _firstFrameOnly = false;
        public bool FirstFrameOnly
        {
            get => _firstFrameOnly;
            set => Set(ref _firstFrameOnly, value);
        }

        /// <summary>
        /// Made visible by SetTargetFile only when the target has a video extension, so the
        /// first-frame choice is offered just for videos.
        /// </summary>
        private Visibility _firstFrameToggleVisibility = Visibility.Collapsed;
        public Visibility FirstFrameToggleVisibility
        {
            get => _firstFrameToggleVisibility;
            set => Set(ref _firstFrameToggleVisibility, value);
        }

        // Blend level (0-100)
        private double _blendPercent = 100;
        public double BlendPercent
        {
            get => _blendPercent;
            set => Set(ref _blendPercent, value);
        }

        // Upscale factor: 0 = 2x, 1 = 4x
        private int _upscaleFactorIndex = 0;
        public int UpscaleFactorIndex
        {
            get => _upscaleFactorIndex;
            set => Set(ref _upscaleFactorIndex, value);
        }

        /// <summary>
        /// Visible only in upscale mode, while the blend slider shows in both colorize and upscale,
        /// the two modes that pass BlendPercent to the engine.
        /// </summary>
        private Visibility _upscaleSettingsVisibility = Visibility.Collapsed;
        public Visibility UpscaleSettingsVisibility
        {
            get => _upscaleSettingsVisibility;
            set => Set(ref _upscaleSettingsVisibility, value);
        }

        private Visibility _blendSettingVisibility = Visibility.Collapsed;
        public Visibility BlendSettingVisibility
        {
            get => _blendSettingVisibility;
            set => Set(ref _blendSettingVisibility, value);
        }

        /// <summary>
        /// The enhance-after toggle is shown for swap and blend only, the modes in which
        /// ProcessAsync reads EnhanceAfterSwap for images and video.
        /// </summary>
        private Visibility _enhanceToggleVisibility = Visibility.Visible;
        public Visibility EnhanceToggleVisibility
        {
            get => _enhanceToggleVisibility;
            set => Set(ref _enhanceToggleVisibility, value);
        }

        // Source image properties
        private string _sourcePath;
        public string SourcePath
        {
            get => _sourcePath;
            set => Set(ref _sourcePath, value);
        }

        private string _sourceFileName = "";
        public string SourceFileName
        {
            get => _sourceFileName;
            set => Set(ref _sourceFileName, value);
        }

        private Visibility _sourceImageVisibility = Visibility.Collapsed;
        public Visibility SourceImageVisibility
        {
            get => _sourceImageVisibility;
            set => Set(ref _sourceImageVisibility, value);
        }

        private Visibility _sourcePlaceholderVisibility = Visibility.Visible;
        public Visibility SourcePlaceholderVisibility
        {
            get => _sourcePlaceholderVisibility;
            set => Set(ref _sourcePlaceholderVisibility, value);
        }

        // Target image properties
        private string _targetPath;
        public string TargetPath
        {
            get => _targetPath;
            set => Set(ref _targetPath, value);
        }

        private string _targetFileName = "";
        public string TargetFileName
        {
            get => _targetFileName;
            set => Set(ref _targetFileName, value);
        }

        private Visibility _targetImageVisibility = Visibility.Collapsed;
        public Visibility TargetImageVisibility
        {
            get => _targetImageVisibility;
            set => Set(ref _targetImageVisibility, value);
        }

        private Visibility _targetPlaceholderVisibility = Visibility.Visible;
        public Visibility TargetPlaceholderVisibility
        {
            get => _targetPlaceholderVisibility;
            set => Set(ref _targetPlaceholderVisibility, value);
        }

        // Output image properties
        private string _outputFilePath;
        public string OutputFilePath
        {
            get => _outputFilePath;
            set => Set(ref _outputFilePath, value);
        }

        private Visibility _outputImageVisibility = Visibility.Collapsed;
        public Visibility OutputImageVisibility
        {
            get => _outputImageVisibility;
            set => Set(ref _outputImageVisibility, value);
        }

        private Visibility _outputPlaceholderVisibility = Visibility.Visible;
        public Visibility OutputPlaceholderVisibility
        {
            get => _outputPlaceholderVisibility;
            set => Set(ref _outputPlaceholderVisibility, value);
        }

        /// <summary>
        /// Set true after a successful run; the TCP process command clears it first and reads it
        /// afterwards to choose between reporting OutputFilePath and "failed".
        /// </summary>
        private bool _hasOutput;
        public bool HasOutput
        {
            get => _hasOutput;
            set => Set(ref _hasOutput, value);
        }

        // Process state
        private bool _canProcess;
        /// <summary>
        /// Recomputed by UpdateCanProcess; ProcessAsync also sets it false directly while running
        /// and returns at once when it is false.
        /// </summary>
        public bool CanProcess
        {
            get => _canProcess;
            set => Set(ref _canProcess, value);
        }

        // Optional reference photo for matching faces (empty = disabled)
        private string _referencePath;

        // Video progress
        private double _videoProgress;
        /// <summary>
        /// Percentage from 0 to 100 of frames processed, updated roughly every 500 ms by
        /// ProcessVideoAsync.
        /// </summary>
        public double VideoProgress { get => _videoProgress; set => Set(ref _videoProgress, value); }

        private Visibility _videoProgressVisibility = Visibility.Collapsed;
        public Visibility VideoProgressVisibility { get => _videoProgressVisibility; set => Set(ref _videoProgressVisibility, value); }

        /// <summary>
        /// Set to a JPEG of the first video frame by SetTargetFile's background task, so a video
        /// target can be previewed.
        /// </summary>
        private string _targetThumbnailPath;
        public string TargetThumbnailPath { get => _targetThumbnailPath; set => Set(ref _targetThumbnailPath, value); }

        private string _outputThumbnailPath;
        public string OutputThumbnailPath { get => _outputThumbnailPath; set => Set(ref _outputThumbnailPath, value); }

        /// <summary>
        /// Visible for the whole of ProcessAsync; it is the busy flag read by UpdateCanProcess,
        /// DebugTcpServer.GlobalIsBusy and the status reply.
        /// </summary>
        private Visibility _progressVisibility = Visibility.Collapsed;
        public Visibility ProgressVisibility
        {
            get => _progressVisibility;
            set => Set(ref _progressVisibility, value);
        }

        private Visibility _cancelVisibility = Visibility.Collapsed;
        public Visibility CancelVisibility { get => _cancelVisibility; set => Set(ref _cancelVisibility, value); }

        /// <summary>
        /// Asks the native engine to stop a running frame-folder swap; ProcessVideoAsync treats a
        /// swap result of 1 as cancellation rather than as an error.
        /// </summary>
        public SimpleCommand CancelVideoCommand { get; private set; }

        // Status
        private string _statusText = Extension.Translate("FaceBlend_StatusReady");
        public string StatusText
        {
            get => _statusText;
            set => Set(ref _statusText, value);
        }

        // Commands
        public SimpleCommand BrowseSourceCommand { get; }
        public SimpleCommand BrowseTargetCommand { get; }
        public SimpleCommand ProcessCommand { get; }
        public SimpleCommand SaveOutputCommand { get; }
        public SimpleCommand OpenOutputFolderCommand { get; }

        /// <summary>
        /// Builds every command, applies mode 0's texts through UpdateModeUI and connects the debug
        /// TCP server to this instance.
        /// </summary>
        public AIFaceBlendPageViewModel()
        {
            CancelVideoCommand = new SimpleCommand(_ => { FaceFusionInterop.face_swap_video_cancel(); Log("video cancel requested"); });
            BrowseSourceCommand = new SimpleCommand(async _ => await BrowseFileAsync(true));
            BrowseTargetCommand = new SimpleCommand(async _ => await BrowseFileAsync(false));
            ProcessCommand = new SimpleCommand(async _ => await ProcessAsync());
            DemoCommand = new SimpleCommand(_ => LoadDemoFiles());
            SaveOutputCommand = new SimpleCommand(async _ => await SaveOutputAsync());
            OpenOutputFolderCommand = new SimpleCommand(async _ =>
            {
                // The folder comes from the last output path; nothing opens if there is no output
                // yet or its folder no longer exists.
                var dir = string.IsNullOrEmpty(_outputFilePath) ? null : Path.GetDirectoryName(_outputFilePath);
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                    await Windows.System.Launcher.LaunchFolderPathAsync(dir);
            });
            // Needed so TargetHeaderText, ModeDescription, the visibilities and CanProcess match
            // mode 0 before the user changes anything.
            UpdateModeUI();
            Log("ViewModel initialized");
            DebugTcpServer.StartGlobal();
            // HandleTcpCommand receives each message; the calls in it that change bound state are
            // passed to IOC.RunAtUI.
            DebugTcpServer.OnMessageReceived += HandleTcpCommand;
            // The server reads the busy state through this delegate: 1 while ProgressVisibility is
            // Visible, otherwise 0.
            DebugTcpServer.GlobalIsBusy = () => ProgressVisibility == Visibility.Visible ? 1 : 0;
            Log("TCP debug server wired");
        }

        public SimpleCommand DemoCommand { get; }
        /// <summary>
        /// Fills source and target with the bundled demo assets when they exist on disk; a missing
        /// file is skipped and any exception is only logged.
        /// </summary>
        private void LoadDemoFiles()
        {
            try
            {
                if (File.Exists(NativeResource.FaceFusion_demo_jpg)) SetSourceFile(NativeResource.FaceFusion_demo_jpg);
                if (File.Exists(NativeResource.FaceFusion_demo_mp4)) SetTargetFile(NativeResource.FaceFusion_demo_mp4);
            }
            catch (Exception ex) { Log("LoadDemoFiles failed: " + ex.Message); }
        }

        /// <summary>
        /// Sets the header, description, button text and setting visibilities for the current mode.
        /// It then recomputes CanProcess, because moving between one-image and two-image modes
        /// changes whether a source is required. An index outside 0 to 4 matches no case and leaves
        /// the previous texts in place.
        /// </summary>
        private void UpdateModeUI()
        {
            switch (_selectedModeIndex)
            {
                case ModeSwap: // Face Swap
                    SourceVisibility = Visibility.Visible;
                    TargetHeaderText = Extension.Translate("FaceBlend_TargetPhoto");
                    ModeDescription = Extension.Translate("FaceBlend_DescSwap");
                    ProcessButtonText = Extension.Translate("FaceBlend_BtnSwap");
                    EnhanceToggleVisibility = Visibility.Visible;
                    BlendSettingVisibility = Visibility.Collapsed;
                    UpscaleSettingsVisibility = Visibility.Collapsed;
                    break;
                case ModeBlend: // Face Blend
                    SourceVisibility = Visibility.Visible;
                    TargetHeaderText = Extension.Translate("FaceBlend_TargetPhoto");
                    ModeDescription = Extension.Translate("FaceBlend_DescBlend");
                    ProcessButtonText = Extension.Translate("FaceBlend_BtnBlend");
                    EnhanceToggleVisibility = Visibility.Visible;
                    BlendSettingVisibility = Visibility.Collapsed;
                    UpscaleSettingsVisibility = Visibility.Collapsed;
                    break;
                case ModeEnhance: // Face Enhance
                    SourceVisibility = Visibility.Collapsed;
                    TargetHeaderText = Extension.Translate("FaceBlend_Photo");
                    ModeDescription = Extension.Translate("FaceBlend_DescEnhance");
                    ProcessButtonText = Extension.Translate("FaceBlend_BtnEnhance");
                    EnhanceToggleVisibility = Visibility.Collapsed;
                    BlendSettingVisibility = Visibility.Collapsed;
                    UpscaleSettingsVisibility = Visibility.Collapsed;
                    break;
                case ModeColorize: // Colorize Image
                    SourceVisibility = Visibility.Collapsed;
                    TargetHeaderText = Extension.Translate("FaceBlend_BWPhoto");
                    ModeDescription = Extension.Translate("FaceBlend_DescColorize");
                    ProcessButtonText = Extension.Translate("FaceBlend_BtnColorize");
                    EnhanceToggleVisibility = Visibility.Collapsed;
                    BlendSettingVisibility = Visibility.Visible;
                    UpscaleSettingsVisibility = Visibility.Collapsed;
                    break;
                case ModeUpscale: // Upscale
                    SourceVisibility = Visibility.Collapsed;
                    TargetHeaderText = Extension.Translate("FaceBlend_Photo");
                    ModeDescription = Extension.Translate("FaceBlend_DescUpscale");
                    ProcessButtonText = Extension.Translate("FaceBlend_BtnUpscale");
                    EnhanceToggleVisibility = Visibility.Collapsed;
                    BlendSettingVisibility = Visibility.Visible;
                    UpscaleSettingsVisibility = Visibility.Visible;
                    break;
            }
            UpdateCanProcess();
        }

        private void UpdateCanProcess()
        {
            // The target must be non-empty and exist on disk at the moment of the check; a file
            // deleted afterwards is only caught later, inside ProcessAsync.
            bool hasTarget = !string.IsNullOrEmpty(_targetPath) && System.IO.File.Exists(_targetPath);
            bool needsSource = IsTwoImageMode;
            // In enhance, colorize and upscale modes hasSource is true with no source at all; for
            // example, mode 2 with only a target file gives CanProcess true when idle.
            bool hasSource = !needsSource || (!string.IsNullOrEmpty(_sourcePath) && System.IO.File.Exists(_sourcePath));
            // The idle check keeps the button disabled during a run, even if files are picked
            // meanwhile.
            CanProcess = hasTarget && hasSource && ProgressVisibility == Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the path, the name, the visibilities and then CanProcess. The file is not
        /// checked here, so a path that does not exist still shows as set but leaves CanProcess
        /// false.
        /// </summary>
        public void SetSourceFile(string path)
        {
            Log("SetSourceFile: " + path);
            SourcePath = path;
            SourceFileName = System.IO.Path.GetFileName(path);
            SourceImageVisibility = Visibility.Visible;
            SourcePlaceholderVisibility = Visibility.Collapsed;
            UpdateCanProcess();
            StatusText = string.Format(Extension.Translate("FaceBlend_StatusSourceSet"), SourceFileName);
        }

        /// <summary>
        /// Works like SetSourceFile for the target, plus video handling: for a video extension it
        /// shows the first-frame toggle and makes a thumbnail in the background.
        /// </summary>
        public void SetTargetFile(string path)
        {
            Log("SetTargetFile: " + path);
            TargetPath = path;
            TargetFileName = System.IO.Path.GetFileName(path);
            TargetImageVisibility = Visibility.Visible;
            TargetPlaceholderVisibility = Visibility.Collapsed;
            UpdateCanProcess();
            StatusText = string.Format(Extension.Translate("FaceBlend_StatusPhotoSet"), TargetFileName);
            if (IsVideoFile(path))
            {
                FirstFrameToggleVisibility = Visibility.Visible;
                // Extract a thumbnail via ffmpeg
                _ = Task.Run(async () =>
                {
                    // Runs ffmpeg off the calling thread; a null result, from a failure or a quote
                    // in the path, leaves the previous TargetThumbnailPath unchanged. The
                    // assignment goes through IOC.RunAtUI rather than being made on the worker
                    // thread.
                    var thumb = await ExtractVideoThumbnailAsync(path);
                    if (thumb != null)
                        IOC.RunAtUI(() => TargetThumbnailPath = thumb);
                });
            }
            else
            {
                FirstFrameToggleVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens a single-file picker; the source accepts only still images, while the target also
        /// accepts video extensions. Cancelling the picker leaves the current selection untouched.
        /// </summary>
        public async Task BrowseFileAsync(bool isSource)
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            picker.FileTypeFilter.Add(".jpg");
            picker.FileTypeFilter.Add(".jpeg");
            picker.FileTypeFilter.Add(".png");
            picker.FileTypeFilter.Add(".bmp");
            picker.FileTypeFilter.Add(".webp");
            if (!isSource)
            {
                picker.FileTypeFilter.Add(".mp4");
                picker.FileTypeFilter.Add(".mov");
                picker.FileTypeFilter.Add(".avi");
                picker.FileTypeFilter.Add(".mkv");
            }

            // Pickers in a desktop WinUI app need an owner window handle before they can be shown;
            // without this initialisation the pick call fails.
            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

            var file = await picker.PickSingleFileAsync();
            if (file != null)
            {
                if (isSource)
                    SetSourceFile(file.Path);
                else
                    SetTargetFile(file.Path);
            }
        }

        /// <summary>
        /// Initialises the native engine at most once per instance, latching success or failure.
        /// The loading runs on a worker thread so the UI thread is not held while models are read
        /// from the "models" folder under the application directory.
        /// </summary>
        private async Task<bool> InitEngineAsync()
        {
            if (_initialized) return true;
            if (_initFailed) return false;

            Log("Initializing facefusion engine...");
            StatusText = Extension.Translate("FaceBlend_StatusLoadingModels");
            var rc = await Task.Run(() =>
            {
                var modelDir = Path.Combine(AppContext.BaseDirectory, "models");
                Log($"Model dir: {modelDir}, exists: {Directory.Exists(modelDir)}");
                // The detector kind and its minimum score are set in the same worker call, before
                // facefusion_init.
                FaceFusionInterop.facefusion_set_detector("yoloface");
                FaceFusionInterop.facefusion_set_detector_score(0.5f);
                return FaceFusionInterop.facefusion_init(modelDir);
            });
            // A return code of 0 means success; any other value marks the engine as failed, and
            // the message shown is the engine's last-error text.
            if (rc == 0)
            {
                _initialized = true;
                Log("facefusion_init OK");
                StatusText = Extension.Translate("FaceBlend_StatusModelsLoaded");
                return true;
            }

            _initFailed = true;
            string err = FaceFusionInterop.GetError();
            Log("facefusion_init failed: " + err);
            StatusText = string.Format(Extension.Translate("FaceBlend_StatusModelsFailed"), err);
            return false;
        }

        private static readonly string[] VideoExtensions = { ".mp4", ".mov", ".avi", ".mkv", ".webm" };
        /// <summary>
        /// Case-insensitive extension check: "clip.MP4" is lowered to ".mp4" and matches, while a
        /// null or empty path gives false. These five extensions decide video handling when
        /// processing and saving.
        /// </summary>
        public static bool IsVideoFile(string path) => !string.IsNullOrEmpty(path) &&
            Array.IndexOf(VideoExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0;

        /// <summary>
        /// Prefers ffmpeg.exe in an "ffmpeg" folder beside the application, and otherwise falls
        /// back to NativeResource.FFmpegExecutable.
        /// </summary>
        private static string GetFfmpegPath()
        {
            var bundled = Path.Combine(AppContext.BaseDirectory, "ffmpeg", "ffmpeg.exe");
            if (File.Exists(bundled)) return bundled;
            return NativeResource.FFmpegExecutable;
        }

        /// <summary>
        /// Writes the first frame of a video as a JPEG in local application data and returns its
        /// path, or null on any failure.
        /// </summary>
        public static async Task<string> ExtractVideoThumbnailAsync(string videoPath)
        {
            try
            {
                // The path is placed between double quotes in the ffmpeg argument string, so a
                // path that contains a quote is refused instead.
                if (videoPath.Contains('"')) return null;
                // The name comes from the absolute value of the path's string hash, so within one
                // process the same path reuses and overwrites one file ("-y"). .NET randomises
                // string hashes per process, so the name differs from run to run.
                var thumb = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                         "faceblend_thumb_" + Math.Abs(videoPath.GetHashCode()) + ".jpg");
                var rc = await RunFfmpegAsync($"-y -i \"{videoPath}\" -frames:v 1 -q:v 3 \"{thumb}\"");
                // Success needs both exit code 0 and the file present on disk; otherwise the
                // result is null.
                return rc == 0 && File.Exists(thumb) ? thumb : null;
            }
            catch { return null; }
        }

        /// <summary>Run ffmpeg with STDERR drained CONCURRENTLY — reading it only after
        /// WaitForExit can deadlock once ffmpeg's output exceeds the pipe buffer.</summary>
        private static async Task<int> RunFfmpegAsync(string args)
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = GetFfmpegPath(),
                Arguments = args,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using var p = System.Diagnostics.Process.Start(psi);
            var drain = p.StandardError.ReadToEndAsync();
            await p.WaitForExitAsync();
            var errOut = await drain;
            // On a nonzero exit only the last 400 characters of stderr are logged; for example,
            // 1,000 characters of output keep characters 600 to 999. The exit code is returned to
            // the caller unchanged.
            if (p.ExitCode != 0) Log($"ffmpeg exit={p.ExitCode}: {(errOut.Length > 400 ? errOut.Substring(errOut.Length - 400) : errOut)}");
            return p.ExitCode;
        }

        /// <summary>
        /// Swaps faces through a whole video in four stages. ffmpeg extracts every frame to PNG,
        /// the engine swaps the frame folder while progress is polled, ffmpeg re-encodes the
        /// swapped frames at the probed rate with the original audio, and the work folder is
        /// removed. Returns 0 on success, 1 on cancellation, the engine's code for engine errors,
        /// and -1 for ffmpeg failures or when no frames come out.
        /// </summary>
        private async Task<int> ProcessVideoAsync(string source, string target, string output, bool enhanceAfter)
        {
            // Each run gets its own work folder named by the current tick count, so back-to-back
            // runs do not share frame folders; the folder is deleted in finally.
            var tempRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                        "faceblend_video_" + DateTime.Now.Ticks);
            var framesIn = Path.Combine(tempRoot, "in");
            var framesOut = Path.Combine(tempRoot, "out");
            Directory.CreateDirectory(framesIn);
            Directory.CreateDirectory(framesOut);
            try
            {
                Log("video: extracting frames from " + target);
                StatusText = Extension.Translate("FaceBlend_StatusExtractingFrames");
                // "%08d.png" makes ffmpeg number the frames 00000001.png, 00000002.png and so on;
                // the merge below reads framesOut with the same pattern, so it expects the same
                // names there.
                int rc = await RunFfmpegAsync($"-y -i \"{target}\" -q:v 0 \"{Path.Combine(framesIn, "%08d.png")}\"");
                if (rc != 0) { Log($"ffmpeg extract failed: {rc}"); return -1; }
                int frames = Directory.GetFiles(framesIn, "*.png").Length;
                Log($"video: {frames} frames extracted");
                // A video that yields no PNG frames returns -1 before the engine is touched.
                if (frames == 0) return -1;

                // The frame rate is used only for the merge's -framerate, so the re-encoded clip
                // keeps the original's timing.
                double fps = await ProbeFpsAsync(target);
                Log($"video: fps={fps}");

                // Loads the source face for this run; a nonzero result is returned as is, and
                // ProcessAsync then shows the engine's error.
                int init = FaceFusionInterop.face_swap_video_init(source);
                if (init != 0) { Log("video_init failed"); return init; }

                // Lock onto a specific face from a reference photo when one is set.
                if (!string.IsNullOrEmpty(_referencePath) && File.Exists(_referencePath))
                {
                    // With a reference photo on disk, the engine is given face index 0 of that
                    // photo; the result is only logged, so a failed reference does not stop the
                    // run. Without a usable file, any earlier reference is cleared instead.
                    int refRc = FaceFusionInterop.face_swap_video_set_reference(_referencePath, 0);
                    Log($"video: reference set from {_referencePath} result={refRc}");
                }
                else FaceFusionInterop.face_swap_video_clear_reference();

                // Run dir swap with progress bar updates
                VideoProgressVisibility = Visibility.Visible;
                CancelVisibility = Visibility.Visible;
                // The blocking native call runs on a worker thread so this method can keep polling
                // progress; enhanceAfter is passed as 1 or 0.
                var swapTask = Task.Run(() => FaceFusionInterop.face_swap_video_dir(framesIn, framesOut, enhanceAfter ? 1 : 0));
                while (!swapTask.IsCompleted)
                {
                    await Task.Delay(500);
                    var done = FaceFusionInterop.face_swap_video_progress();
                    var total = FaceFusionInterop.face_swap_video_total();
                    // For example, done 150 of a total of 600 sets VideoProgress to 25 and formats
                    // both counts into the status text; while total is 0 nothing is updated.
                    if (total > 0) { VideoProgress = done * 100.0 / total; StatusText = string.Format(Extension.Translate("FaceBlend_StatusVideoFrames"), done, total); }
                }
                int swapped = await swapTask;
                // Cleanup runs once the swap task has finished, whether it succeeded, failed or
                // was cancelled, before the result is examined.
                FaceFusionInterop.face_swap_video_cleanup();
                if (swapped == 1) // cancelled mid-way
                {
                    Log("video cancelled by user");
                    StatusText = Extension.Translate("FaceBlend_StatusCancelled");
                    return 1;
                }
                // Any other nonzero engine code is returned for ProcessAsync to report with the
                // engine's error text.
                if (swapped != 0) { Log($"video_dir result={swapped}"); return swapped; }

                StatusText = Extension.Translate("FaceBlend_StatusEncodingVideo");
                Log("video: merging frames");
                // The frame rate is formatted with the invariant culture, so 29.97 is never
                // written as "29,97" under a comma-decimal locale. "-map 1:a:0?" takes the
                // original's first audio stream only if one exists, "-c:a copy" keeps that audio
                // unchanged, and "-shortest" ends the file at the shorter of video and audio.
                int merge = await RunFfmpegAsync($"-y -framerate {fps.ToString(System.Globalization.CultureInfo.InvariantCulture)} " +
                    $"-i \"{Path.Combine(framesOut, "%08d.png")}\" " +
                    $"-i \"{target}\" -map 0:v:0 -map 1:a:0? " +
                    $"-c:v libx264 -preset veryfast -crf 18 -pix_fmt yuv420p -c:a copy -shortest \"{output}\"");
                if (merge != 0) { Log($"ffmpeg merge failed: {merge}"); return -1; }
                return 0;
            }
            finally
            {
                // Runs on every exit path, early returns included: it hides the progress bar and
                // the cancel button and deletes the work folder, ignoring a failed delete.
                VideoProgressVisibility = Visibility.Collapsed;
                CancelVisibility = Visibility.Collapsed;
                try { Directory.Delete(tempRoot, true); } catch { }
            }
        }

        /// <summary>
        /// Returns the video's frame rate from ffprobe's r_frame_rate when that parses; otherwise
        /// from the "fps" figure in ffmpeg's stream info; otherwise 30.
        /// </summary>
        private async Task<double> ProbeFpsAsync(string video)
        {
            // Prefer ffprobe (r_frame_rate, fractional), fall back to parsing ffmpeg -i output
            try
            {
                var probe = Path.Combine(AppContext.BaseDirectory, "ffmpeg", "ffprobe.exe");
                // Falls back to NativeResource.FindTool when ffprobe.exe is not bundled beside the
                // application.
                if (!File.Exists(probe)) probe = NativeResource.FindTool("ffprobe");
                {
                    var pp = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = probe,
                        Arguments = "-v error -select_streams v:0 -show_entries stream=r_frame_rate -of default=noprint_wrappers=1:nokey=1 \"" + video + "\"",
                        UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true
                    };
                    using var pr = System.Diagnostics.Process.Start(pp);
                    var o = (await pr.StandardOutput.ReadToEndAsync()).Trim();
                    await pr.WaitForExitAsync();
                    // A fraction such as "30000/1001" gives 29.97. Both parts must parse under the
                    // invariant culture and be positive, or the ffmpeg fallback runs.
                    var fr = o.Split('/');   // e.g. "1881/100"
                    if (fr.Length == 2 && double.TryParse(fr[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var num)
                        && double.TryParse(fr[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var den) && den > 0 && num > 0)
                        return num / den;
                }
            }
            catch (Exception ex) { Log("ffprobe failed: " + ex.Message); }
            // The exit code is not checked here; only the stream details ffmpeg prints to stderr
            // are parsed.
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = GetFfmpegPath(),
                    Arguments = "-i \"" + video + "\" -hide_banner",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };
                using var p = System.Diagnostics.Process.Start(psi);
                var stderr = await p.StandardError.ReadToEndAsync();
                await p.WaitForExitAsync();
                // Takes the first number followed by "fps": "1920x1080, 25 fps, 25 tbr" gives 25,
                // and "23.98 fps" gives 23.98.
                var m = System.Text.RegularExpressions.Regex.Match(stderr, @"(\d+(?:\.\d+)?)\s*fps");
                if (m.Success && double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) && v > 0)
                    return v;
            }
            catch (Exception ex) { Log("probe fps failed: " + ex.Message); }
            // Default used when both probes fail or report nothing usable.
            return 30.0;
        }

        /// <summary>
        /// Runs one job for the current mode. It guards on CanProcess, marks the page busy,
        /// initialises the engine and derives the output path. Videos are sent either to a
        /// first-frame image job or to ProcessVideoAsync; otherwise one native function runs on a
        /// worker thread, and the result is shown in StatusText. The finally block clears the busy
        /// flag and recomputes CanProcess on every exit.
        /// </summary>
        private async Task ProcessAsync()
        {
            if (!CanProcess) return;

            // Marking busy first makes UpdateCanProcess keep CanProcess false, so a second click
            // during the awaits below cannot start another run.
            ProgressVisibility = Visibility.Visible;
            CanProcess = false;

            try
            {
                if (!await InitEngineAsync()) return;

                // Settings are copied into locals before any await, so UI changes made later
                // cannot alter a run already started.
                int mode = _selectedModeIndex;
                var target = _targetPath;
                var source = _sourcePath;
                var dir = Path.GetDirectoryName(target);
                var name = Path.GetFileNameWithoutExtension(target);

                string suffix = mode switch
                {
                    ModeSwap => "_swapped",
                    ModeBlend => "_blended",
                    ModeEnhance => "_enhanced",
                    ModeColorize => "_colorized",
                    ModeUpscale => "_upscaled",
                    _ => "_out"
                };
                // The output is a JPEG beside the target; for example, "C:\img\a.png" in blend
                // mode gives "C:\img\a_blended.jpg".
                string output = Path.Combine(dir, name + suffix + ".jpg");

                // BlendPercent is passed unscaled; for example, 100 stays 100.0f.
                float blend = (float)_blendPercent;
                // UpscaleFactorIndex 1 gives 4; 0, or any other value, gives 2.
                int scale = _upscaleFactorIndex == 1 ? 4 : 2;
                bool enhanceAfter = _enhanceAfterSwap;

                StatusText = mode == ModeUpscale
                    ? Extension.Translate("FaceBlend_StatusUpscaling")
                    : Extension.Translate("FaceBlend_StatusProcessing");

                // Video handling
                if (IsVideoFile(target) && (_firstFrameOnly || !(mode == ModeSwap || mode == ModeBlend)))
                {
                    // Extract first frame via ffmpeg
                    var frameJpg = Path.Combine(dir, name + "_frame1.jpg");
                    // Reached when the target is a video and either FirstFrameOnly is set or the
                    // mode is enhance, colorize or upscale. The first frame is saved beside the
                    // video, so "clip.mp4" gives "clip_frame1.jpg", overwriting any existing file
                    // ("-y").
                    var ext = await RunFfmpegAsync($"-y -i \"{target}\" -frames:v 1 -q:v 2 \"{frameJpg}\"");
                    if (ext != 0 || !File.Exists(frameJpg))
                    {
                        Log($"first-frame extract failed rc={ext}");
                        StatusText = string.Format(Extension.Translate("FaceBlend_StatusFailed"), "ffmpeg frame extract");
                        return;
                    }
                    // From here on the frame is the target, so the video branch below is skipped,
                    // and the output becomes, for example, "clip_frame1_colorized.jpg".
                    target = frameJpg;
                    output = Path.Combine(dir, name + "_frame1" + suffix + ".jpg");
                }

                if (IsVideoFile(target) && (mode == ModeSwap || mode == ModeBlend))
                {
                    // A full-video output keeps the video's own extension; for example, "clip.mov"
                    // in swap mode gives "clip_swapped.mov".
                    var frameJpg = Path.Combine(dir, name + suffix + Path.GetExtension(target));
                    var vrc = await ProcessVideoAsync(source, target, frameJpg, enhanceAfter);
                    Log($"video mode={mode} result={vrc} output={frameJpg}");
                    // Success needs code 0 and the file present on disk; the preview thumbnail is
                    // then taken from the new video.
                    if (vrc == 0 && File.Exists(frameJpg))
                    {
                        OutputFilePath = frameJpg;
                        HasOutput = true;
                        OutputImageVisibility = Visibility.Visible;
                        OutputPlaceholderVisibility = Visibility.Collapsed;
                        StatusText = string.Format(Extension.Translate("FaceBlend_StatusDone"), Path.GetFileName(frameJpg));
                        var t = await ExtractVideoThumbnailAsync(frameJpg);
                        if (t != null) OutputThumbnailPath = t;
                    }
                    else if (vrc != 1)
                    {
                        // Result 1 is a cancellation whose status ProcessVideoAsync has already
                        // set, so only other failures overwrite the status with the engine's error
                        // text.
                        var err = FaceFusionInterop.GetError();
                        Log("video process failed: " + err);
                        StatusText = string.Format(Extension.Translate("FaceBlend_StatusFailed"), err);
                    }
                    return;
                }

                // The native image calls block, so they run on a worker thread and use only the
                // locals captured above.
                int result = await Task.Run(() =>
                {
                    switch (mode)
                    {
                        case ModeSwap:
                            int swapResult = FaceFusionInterop.face_swap(source, target, output);
                            // Enhancement reads and writes the same output file and runs only if
                            // the swap returned 0; a failed enhancement makes the result nonzero
                            // even though a swapped image was written.
                            if (swapResult == 0 && enhanceAfter)
                            {
                                // Post-enhance with GFPGAN
                                swapResult = FaceFusionInterop.face_enhance(output, output);
                            }
                            return swapResult;

                        case ModeBlend:
                            int blendResult = FaceFusionInterop.face_blend(source, target, output);
                            if (blendResult == 0 && enhanceAfter)
                            {
                                blendResult = FaceFusionInterop.face_enhance(output, output);
                            }
                            return blendResult;

                        case ModeEnhance:
                            return FaceFusionInterop.face_enhance(target, output);

                        case ModeColorize:
                            return FaceFusionInterop.frame_colorize(target, output, blend);

                        case ModeUpscale:
                            // scale is 2 or 4 and blend is the raw slider value.
                            return FaceFusionInterop.frame_upscale(target, output, scale, blend);

                        default:
                            return -1;
                    }
                });

                Log($"mode={mode} result={result} output={output}");
                // A result of zero without the output file on disk is still reported as a failure.
                if (result == 0 && File.Exists(output))
                {
                    OutputFilePath = output;
                    OutputImageVisibility = Visibility.Visible;
                    OutputPlaceholderVisibility = Visibility.Collapsed;
                    HasOutput = true;

                    StatusText = string.Format(Extension.Translate("FaceBlend_StatusDone"), Path.GetFileName(output));
                }
                else
                {
                    string err = FaceFusionInterop.GetError();
                    Log("process failed: " + err);
                    StatusText = string.Format(Extension.Translate("FaceBlend_StatusFailed"), err);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, for example when the native library cannot be loaded or ffmpeg
                // cannot start, are logged in full and shown by their message.
                Log($"Exception: {ex}");
                StatusText = string.Format(Extension.Translate("FaceBlend_StatusFailed"), ex.Message);
            }
            finally
            {
                // Clearing the busy flag before UpdateCanProcess lets CanProcess become true again
                // while the inputs still exist.
                ProgressVisibility = Visibility.Collapsed;
                UpdateCanProcess();
            }
        }

        /// <summary>
        /// Copies the current output to a location the user chooses, offering the output's own
        /// extension for videos and ".jpg" otherwise; it does nothing when there is no output file
        /// on disk.
        /// </summary>
        private async Task SaveOutputAsync()
        {
            if (string.IsNullOrEmpty(_outputFilePath) || !System.IO.File.Exists(_outputFilePath))
                return;

            var picker = new Windows.Storage.Pickers.FileSavePicker();
            if (IsVideoFile(_outputFilePath))
                picker.FileTypeChoices.Add("Video", new List<string> { System.IO.Path.GetExtension(_outputFilePath) });
            else
                picker.FileTypeChoices.Add("JPEG image", new List<string> { ".jpg" });
            picker.SuggestedFileName = System.IO.Path.GetFileName(_outputFilePath);

            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

            var file = await picker.PickSaveFileAsync();
            if (file != null)
            {
                try
                {
                    // The copy runs off the UI thread and overwrites any file at the chosen path;
                    // only IO and access errors are caught, and their message becomes the status
                    // text.
                    await System.Threading.Tasks.Task.Run(() => System.IO.File.Copy(_outputFilePath, file.Path, true));
                    StatusText = string.Format(Extension.Translate("FaceBlend_StatusSavedTo"), file.Path);
                }
                catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException) { StatusText = ex.Message; }
            }
        }

        /// <summary>
        /// Parses one text command from the debug server and answers with a JSON event. "source",
        /// "target", "reference" and "mode" take an argument after a space, while "process" and
        /// "status" stand alone; anything else gets an error that lists the commands. Matching is
        /// case-insensitive after trimming.
        /// </summary>
        private async void HandleTcpCommand(string msg)
        {
            Log("TCP command: " + msg);
            string trimmed = msg.Trim();
            var broadcast = DebugTcpServer.Instance;

            if (trimmed.StartsWith("source ", StringComparison.OrdinalIgnoreCase))
            {
                // 7 is the length of "source " (and of "target " below), so "source C:\a.jpg"
                // yields "C:\a.jpg"; backslashes are doubled for the JSON reply.
                var path = trimmed.Substring(7).Trim();
                IOC.RunAtUI(() => SetSourceFile(path));
                broadcast?.BroadcastEvent($"{{\"type\":\"ok\",\"action\":\"source_set\",\"path\":\"{path.Replace("\\", "\\\\")}\"}}");
            }
            else if (trimmed.StartsWith("target ", StringComparison.OrdinalIgnoreCase))
            {
                var path = trimmed.Substring(7).Trim();
                IOC.RunAtUI(() => SetTargetFile(path));
                broadcast?.BroadcastEvent($"{{\"type\":\"ok\",\"action\":\"target_set\",\"path\":\"{path.Replace("\\", "\\\\")}\"}}");
            }
            else if (trimmed.StartsWith("reference ", StringComparison.OrdinalIgnoreCase))
            {
                var path = trimmed.Substring(10).Trim();
                // "reference clear" resets the reference to none. Any other text is stored as the
                // path, and only the next video swap uses it, after checking that the file exists.
                _referencePath = path.Equals("clear", StringComparison.OrdinalIgnoreCase) ? null : path;
                broadcast?.BroadcastEvent(string.Concat("{\"type\":\"ok\",\"action\":\"reference_set\"}"));
            }
            else if (trimmed.StartsWith("mode ", StringComparison.OrdinalIgnoreCase))
            {
                // Names map to the same indices as the Mode constants; for example, "Upscale"
                // becomes "upscale" and then 4.
                var modeName = trimmed.Substring(5).Trim().ToLower();
                int modeIdx = modeName switch
                {
                    "swap" => 0, "blend" => 1, "enhance" => 2, "colorize" => 3, "upscale" => 4, _ => -1
                };
                if (modeIdx >= 0)
                {
                    // Setting SelectedModeIndex runs UpdateModeUI, so texts and CanProcess follow
                    // the new mode.
                    IOC.RunAtUI(() => SelectedModeIndex = modeIdx);
                    broadcast?.BroadcastEvent($"{{\"type\":\"ok\",\"action\":\"mode_set\",\"mode\":\"{modeName}\"}}");
                }
                else
                {
                    broadcast?.BroadcastEvent($"{{\"type\":\"error\",\"content\":\"unknown mode: {System.Text.Json.JsonEncodedText.Encode(modeName)}\"}}");
                }
            }
            else if (trimmed.Equals("process", StringComparison.OrdinalIgnoreCase))
            {
                broadcast?.BroadcastEvent("{\"type\":\"info\",\"content\":\"processing started\"}");
                // The whole run is handed to IOC.RunAtUI, and the "done" event is sent only after
                // ProcessAsync completes.
                IOC.RunAtUI(async () =>
                {
                    try
                    {
                        // Cleared first so that a run returning early, such as when CanProcess is
                        // false, reports "failed" rather than an older output.
                        HasOutput = false;
                        await ProcessAsync();
                        var result = HasOutput ? OutputFilePath : "failed";
                        broadcast?.BroadcastEvent($"{{\"type\":\"done\",\"output\":\"{(result ?? "null").Replace("\\", "\\\\")}\"}}");
                    }
                    catch (Exception ex)
                    {
                        broadcast?.BroadcastEvent($"{{\"type\":\"error\",\"content\":\"{System.Text.Json.JsonEncodedText.Encode(ex.Message)}\"}}");
                    }
                });
            }
            else if (trimmed.Equals("status", StringComparison.OrdinalIgnoreCase))
            {
                // Indexed by _selectedModeIndex, so this array must follow the order of the Mode
                // constants.
                string[] modeNames = { "swap", "blend", "enhance", "colorize", "upscale" };
                // In this raw string, {{...}} marks interpolation holes and single braces are
                // literal JSON. Paths get their backslashes doubled, missing paths become empty
                // strings, and "busy" mirrors ProgressVisibility.
                string json = $$"""
                    {"type":"status","mode":"{{modeNames[_selectedModeIndex]}}","source":"{{(_sourcePath ?? "").Replace("\\", "\\\\")}}","target":"{{(_targetPath ?? "").Replace("\\", "\\\\")}}","output":"{{(_outputFilePath ?? "").Replace("\\", "\\\\")}}","initialized":{{(_initialized ? "true" : "false")}},"busy":{{(ProgressVisibility == Visibility.Visible ? "true" : "false")}}}
                    """;
                broadcast?.BroadcastEvent(json);
            }
            else
            {
                broadcast?.BroadcastEvent($"{{\"type\":\"error\",\"content\":\"unknown command. use: source <path>, target <path>, mode <name>, process, status\"}}");
            }
        }
    }
}
