/*
 * Queues image files, removes their backgrounds with a native engine, and reports the results to
 * the page. Paths enter through SetInputFile, called by the file picker or by other code, and
 * collect in InputFiles. ProcessAllAsync loads the engine once, converts formats the engine does
 * not read into temporary PNGs with ffmpeg, and writes a "_nobg.png" next to each original. It
 * then drops the processed paths from the queue. The last successful output is kept so
 * SaveOutputAsync can copy it and OpenOutputFolderCommand can open its folder, and diagnostic
 * lines go to a log file in local app data.
 */
using Microsoft.UI.Xaml;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using WinRT.Interop;

namespace WhisperUI
{
    [Singleton]
    public class AISmartBackgroundRemovePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only after bgrm_init returns 0, so a failed load leaves it false and the next
        /// processing run tries again.
        /// </summary>
        private bool _initialized;
        private string _currentInputPath;
        /// <summary>
        /// Last successful output of the most recent batch that had one. A batch where every file
        /// fails leaves the previous value in place, and SaveOutputAsync copies from this path.
        /// </summary>
        private string _outputFilePath;
        /// <summary>
        /// Diagnostic log under the user's local application data folder, appended to by Log and
        /// never truncated here.
        /// </summary>
        private static readonly string _logPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "aismartbgremove-debug.log");

        /// <summary>
        /// Extensions handed to the engine unchanged; ConvertToSupportedFormatAsync compares them
        /// with the lower-cased extension, so ".PNG" also matches while ".webp" is converted first.
        /// </summary>
        private static readonly string[] _nativeFormats = { ".png", ".jpg", ".jpeg", ".bmp", ".tga", ".psd", ".gif" };

        private static void Log(string msg)
        {
            // Exceptions are swallowed so that a failure to write the log never interrupts loading
            // or processing.
            try { System.IO.File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n"); } catch { }
        }
        private Visibility _outputPlaceholderVisibility;
        private bool _hasOutput;
        private bool _canProcess;
        /// <summary>
        /// Folder of the last output; OpenOutputFolderCommand also checks that it still exists
        /// before launching it.
        /// </summary>
        private string _outputFolderPath;

        public SimpleCommand BrowseInputCommand { get; }
        public SimpleCommand RemoveBackgroundCommand { get; }
        public SimpleCommand SaveOutputCommand { get; }

        public string InputFileName { get => _inputFileName; set => Set("InputFileName", ref _inputFileName, value); }
        private string _inputFileName = "";

        public Visibility InputImageVisibility { get => _inputImageVisibility; set => Set("InputImageVisibility", ref _inputImageVisibility, value); }
        private Visibility _inputImageVisibility = Visibility.Collapsed;

        public string OutputFileName { get => _outputFileName; set => Set("OutputFileName", ref _outputFileName, value); }
        private string _outputFileName = "";

        public Visibility OutputImageVisibility { get => _outputImageVisibility; set => Set("OutputImageVisibility", ref _outputImageVisibility, value); }
        private Visibility _outputImageVisibility = Visibility.Collapsed;

        public Visibility OutputPlaceholderVisibility { get => _outputPlaceholderVisibility; set => Set("OutputPlaceholderVisibility", ref _outputPlaceholderVisibility, value); }

        public bool HasOutput { get => _hasOutput; set => Set("HasOutput", ref _hasOutput, value); }

        public bool CanProcess { get => _canProcess; set => Set("CanProcess", ref _canProcess, value); }

        public Visibility ProgressVisibility { get => _progressVisibility; set => Set("ProgressVisibility", ref _progressVisibility, value); }
        private Visibility _progressVisibility = Visibility.Collapsed;

        public string StatusText { get => _statusText; set => Set("StatusText", ref _statusText, value); }
        private string _statusText = "Drop an image or click Browse to get started.";

        public ObservableCollection<string> InputFiles { get; } = new ObservableCollection<string>();

        public string QueueCountText { get => _queueCountText; set => Set("QueueCountText", ref _queueCountText, value); }
        private string _queueCountText = "";

        public ObservableCollection<string> ResultFiles { get; } = new ObservableCollection<string>();

        public string ResultsText { get => _resultsText; set => Set("ResultsText", ref _resultsText, value); }
        private string _resultsText = "";

        public Visibility SingleResultVisibility { get => _singleResultVisibility; set => Set("SingleResultVisibility", ref _singleResultVisibility, value); }
        private Visibility _singleResultVisibility = Visibility.Collapsed;

        public Visibility MultiResultVisibility { get => _multiResultVisibility; set => Set("MultiResultVisibility", ref _multiResultVisibility, value); }
        private Visibility _multiResultVisibility = Visibility.Collapsed;

        public SimpleCommand AddMoreCommand { get; }
        public SimpleCommand OpenOutputFolderCommand { get; }

        public AISmartBackgroundRemovePageViewModel()
        {
            BrowseInputCommand = new SimpleCommand(async _ => await BrowseInputAsync());
            RemoveBackgroundCommand = new SimpleCommand(async _ => await ProcessAllAsync());
            SaveOutputCommand = new SimpleCommand(async _ => await SaveOutputAsync());
            // Shares the Browse handler, so picked files are appended to the current queue rather
            // than replacing it.
            AddMoreCommand = new SimpleCommand(async _ => await BrowseInputAsync());
            OpenOutputFolderCommand = new SimpleCommand(async _ =>
            {
                if (!string.IsNullOrEmpty(_outputFolderPath) && System.IO.Directory.Exists(_outputFolderPath))
                    await Windows.System.Launcher.LaunchFolderPathAsync(_outputFolderPath);
            });
            Log("ViewModel initialized");
        }

        private async Task InitEngineAsync()
        {
            // Makes repeated calls cheap; only the first successful load does any work.
            if (_initialized)
                return;

            Log("Initializing bgrm engine...");
            StatusText = "Loading AI model...";
            // Loads the model on a worker thread so the UI stays responsive; the status updates
            // after the await run back on the caller's context.
            var result = await Task.Run(() =>
            {
                var modelPath = System.IO.Path.Combine(AppContext.BaseDirectory, "models", "u2net.onnx");
                Log($"Model path: {modelPath}, exists: {System.IO.File.Exists(modelPath)}");
                return BgrmInterop.bgrm_init(modelPath);
            });

            if (result == 0)
            {
                _initialized = true;
                Log("bgrm_init OK");
                StatusText = "AI model loaded. Ready to process.";
            }
            else
            {
                // The engine's error text is read right after the failed call so the message shown
                // belongs to this init attempt.
                var error = BgrmInterop.GetError();
                Log("bgrm_init failed: " + error);
                StatusText = "Failed to load model: " + error;
            }
        }

        public void SetInputFile(string path)
        {
            Log("SetInputFile: " + path);
            // A path already queued is not added again, but it still becomes the displayed file
            // and makes processing available.
            if (!InputFiles.Contains(path)) InputFiles.Add(path);
            _currentInputPath = path;
            InputFileName = System.IO.Path.GetFileName(path);
            InputImageVisibility = Visibility.Visible;
            CanProcess = true;
            // The count appears only for more than one file: three queued files give "3 images", a
            // single file gives an empty string.
            QueueCountText = InputFiles.Count > 1 ? $"{InputFiles.Count} images" : "";
            StatusText = "Ready to process: " + InputFileName;
        }

        private async Task BrowseInputAsync()
        {
            // ".webp" is offered here but is not in _nativeFormats, so such files go through
            // ffmpeg conversion before processing.
            var picker = new FileOpenPicker { FileTypeFilter = { ".jpg", ".jpeg", ".png", ".bmp", ".webp" } };
            // Desktop WinUI pickers must be tied to the owning window handle before they are
            // shown.
            var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
            InitializeWithWindow.Initialize(picker, hwnd);
            var files = await picker.PickMultipleFilesAsync();
            if (files != null && files.Count > 0)
            {
                foreach (var file in files)
                    SetInputFile(file.Path);
            }
        }

        /// <summary>
        /// Returns the path to give the engine: the input itself for native formats, a new
        /// temporary PNG after a successful conversion, or the original path on any failure so the
        /// engine reports its own error for that file.
        /// </summary>
        private async Task<string> ConvertToSupportedFormatAsync(string inputPath)
        {
            string ext = System.IO.Path.GetExtension(inputPath).ToLowerInvariant();
            if (Array.Exists(_nativeFormats, f => f == ext))
                return inputPath;

            string ffmpegPath = NativeResource.FFmpegExecutable;

            // The "bgrm_" prefix matches the cleanup pattern in ProcessAllAsync, which deletes
            // these files after the batch.
            string tempPng = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"bgrm_{Guid.NewGuid():N}.png");
            Log($"Converting {ext} to PNG via ffmpeg: {inputPath} -> {tempPng}");

            try
            {
                var exitCode = await Task.Run(() =>
                {
                    // ArgumentList passes each path as its own argument, so spaces in paths need
                    // no quoting; "-y" lets ffmpeg overwrite the output file.
                    using var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = ffmpegPath,
                        ArgumentList = { "-y", "-i", inputPath, tempPng },
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    });
                    // Both redirected streams are drained asynchronously so ffmpeg cannot stall on
                    // a full output pipe.
                    p!.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // Waits at most 30 seconds. If ffmpeg is still running, reading ExitCode
                    // throws, the catch below logs it, and the original path is returned.
                    p.WaitForExit(30000);
                    return p.ExitCode;
                });

                // Requires both a zero exit code and the file on disk before trusting the
                // conversion.
                if (exitCode == 0 && System.IO.File.Exists(tempPng))
                {
                    Log("Conversion OK: " + tempPng);
                    return tempPng;
                }
                Log($"ffmpeg conversion failed with exit code {exitCode}");
            }
            catch (Exception ex)
            {
                Log("ffmpeg conversion exception: " + ex.Message);
            }

            return inputPath;
        }

        private async Task ProcessAllAsync()
        {
            // An empty queue does nothing and leaves the progress and button state untouched.
            if (InputFiles.Count == 0) return;
            ProgressVisibility = Visibility.Visible;
            CanProcess = false;

            await InitEngineAsync();
            // When the model fails to load, the UI is restored and the queue is kept so the user
            // can retry.
            if (!_initialized)
            {
                ProgressVisibility = Visibility.Collapsed;
                CanProcess = true;
                return;
            }

            int processed = 0;
            int failed = 0;
            string lastOutput = null;
            ResultFiles.Clear();

            // A snapshot of the queue: files added during the awaits below are not processed in
            // this run and are not removed at the end.
            var batch = new System.Collections.Generic.List<string>(InputFiles);
            foreach (var inputPath in batch)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(inputPath);
                string dir = System.IO.Path.GetDirectoryName(inputPath);
                // Output always sits beside the original, even for converted files; for example,
                // C:\pics\cat.webp produces C:\pics\cat_nobg.png.
                string outputPath = System.IO.Path.Combine(dir, name + "_nobg.png");
                StatusText = "Processing " + System.IO.Path.GetFileName(inputPath) + "...";

                var processPath = await ConvertToSupportedFormatAsync(inputPath);

                Log($"bgrm_process({processPath}, {outputPath})");
                try
                {
                    var result = await Task.Run(() => BgrmInterop.bgrm_process(processPath, outputPath));
                    Log($"bgrm_process returned: {result}");
                    if (result == 0)
                    {
                        processed++;
                        lastOutput = outputPath;
                        IOC.RunAtUI(() => ResultFiles.Add("✅ " + System.IO.Path.GetFileName(outputPath)));
                    }
                    else
                    {
                        failed++;
                        var error = BgrmInterop.GetError();
                        Log("bgrm error: " + error);
                        IOC.RunAtUI(() => ResultFiles.Add("❌ " + System.IO.Path.GetFileName(inputPath) + ": " + error));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions count as failures but, unlike engine errors, add no entry to
                    // ResultFiles.
                    failed++;
                    Log("Exception: " + ex.Message);
                }
            }

            // Removes every "bgrm_*.png" in the temp folder, including files left over from
            // earlier runs.
            foreach (var f in System.IO.Directory.GetFiles(System.IO.Path.GetTempPath(), "bgrm_*.png"))
            {
                try { System.IO.File.Delete(f); } catch { }
            }

            // Output state is updated only when at least one file succeeded; otherwise the
            // previous result stays on screen.
            if (lastOutput != null)
            {
                _outputFilePath = lastOutput;
                _outputFolderPath = System.IO.Path.GetDirectoryName(lastOutput);
                OutputFileName = System.IO.Path.GetFileName(lastOutput);
                OutputImageVisibility = Visibility.Visible;
                OutputPlaceholderVisibility = Visibility.Collapsed;
                HasOutput = true;
                // One success shows the single-result view with the file name. Three successes
                // show the multi-result view with "3 files saved next to originals".
                SingleResultVisibility = processed == 1 ? Visibility.Visible : Visibility.Collapsed;
                MultiResultVisibility = processed > 1 ? Visibility.Visible : Visibility.Collapsed;
                ResultsText = processed > 1 ? $"{processed} files saved next to originals" : OutputFileName;
            }

            // Failed files are removed from the queue too; only paths added during the run remain,
            // and CanProcess reflects whether any are left.
            foreach (var done in batch)
                InputFiles.Remove(done);
            ProgressVisibility = Visibility.Collapsed;
            CanProcess = InputFiles.Count > 0;

            if (failed == 0)
                StatusText = $"Done! {processed} image(s) processed. Output saved next to originals.";
            else
                StatusText = $"Done. {processed} succeeded, {failed} failed.";
        }

        private async Task SaveOutputAsync()
        {
            // Nothing is offered when there is no output yet or the file has been deleted since
            // processing.
            if (string.IsNullOrEmpty(_outputFilePath) || !System.IO.File.Exists(_outputFilePath))
                return;

            var picker = new FileSavePicker();
            picker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
            picker.SuggestedFileName = OutputFileName;
            picker.FileTypeChoices.Add("PNG Image", new[] { ".png" });

            var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
            InitializeWithWindow.Initialize(picker, hwnd);

            var file = await picker.PickSaveFileAsync();
            if (file != null)
            {
                try
                {
                    // Copies rather than moves, so the "_nobg.png" beside the original stays;
                    // overwrite is enabled for an existing file at the chosen path.
                    System.IO.File.Copy(_outputFilePath, file.Path, true);
                    StatusText = "Saved to " + file.Path;
                    Log("Saved output to " + file.Path);
                }
                catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException) { StatusText = ex.Message; }
            }
        }
    }
}
