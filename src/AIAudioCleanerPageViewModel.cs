/*
 * Lets the user pick an audio file, pass it to RnnoiseInterop.rnnoise_process_file, and save the
 * result. A file chosen in the picker or named in a debug TCP message goes through SetInputFile,
 * which records the path and enables cleaning. CleanAudioAsync then writes a WAV into the temp
 * folder and stores that path, and SaveOutputAsync copies it to a location the user picks. The
 * commands therefore depend on this order: set the input path, then clean, then save. Each step
 * also appends to a log file under local application data.
 */
using bosxixi.Toolkit14;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;

namespace WhisperUI
{
    [Singleton]
    public class AIAudioCleanerPageViewModel : ViewModelBase
    {
        // ===== Observable properties =====
        private string _inputFileName = "";
        public string InputFileName { get => _inputFileName; set => Set(ref _inputFileName, value); }

        private string _inputFileInfo = "";
        public string InputFileInfo { get => _inputFileInfo; set => Set(ref _inputFileInfo, value); }

        private Visibility _inputFileVisibility = Visibility.Collapsed;
        public Visibility InputFileVisibility { get => _inputFileVisibility; set => Set(ref _inputFileVisibility, value); }

        private string _outputFileName = "";
        public string OutputFileName { get => _outputFileName; set => Set(ref _outputFileName, value); }

        private string _outputFileInfo = "";
        public string OutputFileInfo { get => _outputFileInfo; set => Set(ref _outputFileInfo, value); }

        private Visibility _outputFileVisibility = Visibility.Collapsed;
        public Visibility OutputFileVisibility { get => _outputFileVisibility; set => Set(ref _outputFileVisibility, value); }

        /// <summary>
        /// Has no initializer, so it starts as Visibility.Visible, the enum's default value, while
        /// the other visibility fields start collapsed.
        /// </summary>
        private Visibility _outputPlaceholderVisibility;
        public Visibility OutputPlaceholderVisibility { get => _outputPlaceholderVisibility; set => Set(ref _outputPlaceholderVisibility, value); }

        private bool _hasOutput;
        public bool HasOutput { get => _hasOutput; set => Set(ref _hasOutput, value); }

        private bool _canClean;
        public bool CanClean { get => _canClean; set => Set(ref _canClean, value); }

        private Visibility _progressVisibility = Visibility.Collapsed;
        public Visibility ProgressVisibility { get => _progressVisibility; set => Set(ref _progressVisibility, value); }

        private string _statusText = "Drop an audio file or click Browse to get started.";
        public string StatusText { get => _statusText; set => Set(ref _statusText, value); }

        // ===== File paths =====
        private string _inputFilePath;
        /// <summary>
        /// Set only after a clean returns 0, and null until then; SaveOutputAsync checks it before
        /// opening a picker.
        /// </summary>
        private string _outputFilePath;
        /// <summary>
        /// Stays null when the debug setting is off or the server fails to start, so every use goes
        /// through ?.
        /// </summary>
        private DebugTcpServer _debugTcpServer;

        private static readonly string _logPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "aiaudiocleaner-debug.log");

        private static void Log(string msg)
        {
            // Any I/O failure while appending is swallowed, so logging cannot throw into the
            // constructor or into the catch blocks that call it.
            try { File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n"); } catch { }
        }

        // ===== Commands =====
        public SimpleCommand BrowseInputCommand { get; }
        public SimpleCommand CleanAudioCommand { get; }
        public SimpleCommand SaveOutputCommand { get; }

        // ===== Constructor =====
        public AIAudioCleanerPageViewModel()
        {
            // The command parameter is ignored; each lambda only awaits the matching method.
            BrowseInputCommand = new SimpleCommand(async (s) => await BrowseInputAsync());
            CleanAudioCommand = new SimpleCommand(async (s) => await CleanAudioAsync());
            SaveOutputCommand = new SimpleCommand(async (s) => await SaveOutputAsync());

            // With the debug setting off this returns at once and _debugTcpServer stays null.
            TryStartDebugTcpServer();
            Log("ViewModel initialized");
        }

        private void TryStartDebugTcpServer()
        {
            if (!AppGlobalSettings.IsDebuggerTcpEnabled) return;
            try
            {
                // The first callback hands each message to HandleTcpCommand on the thread pool and
                // returns 0 immediately, so a long clean never blocks it; the second reports 0
                // while CanClean is true and 1 otherwise.
                _debugTcpServer = new DebugTcpServer(19222,
                    (msg) =>
                    {
                        // Handle commands on background thread (blocking OK)
                        Task.Run(() => HandleTcpCommand(msg));
                        return 0;
                    },
                    () => CanClean ? 0 : 1);
                // A failure to construct or start the server is only logged, and the view model
                // keeps working without it.
                _debugTcpServer.Start();
                Log("TCP debug server started on 19222");
            }
            catch (Exception ex) { Log("TCP server failed: " + ex.Message); }
        }

        private void HandleTcpCommand(string msg)
        {
            try
            {
                // Trimming first makes a whitespace-only message count as empty, and it is dropped
                // with no reply.
                msg = msg?.Trim();
                if (string.IsNullOrEmpty(msg)) return;

                if (msg.StartsWith("CLEAN|", StringComparison.OrdinalIgnoreCase))
                {
                    // CLEAN|input|output — run cleaning without UI
                    var parts = msg.Split('|');
                    // A message with fewer than three fields, such as "CLEAN|a.wav", returns with
                    // no event; fields past the third are ignored.
                    if (parts.Length >= 3)
                    {
                        var inputPath = parts[1].Trim();
                        var outputPath = parts[2].Trim();
                        // Runs on the pool thread started by Task.Run and bypasses SetInputFile,
                        // so CanClean, the status text and the output properties are left
                        // unchanged.
                        int result = RnnoiseInterop.rnnoise_process_file(inputPath, outputPath);
                        var err = result != 0 ? RnnoiseInterop.GetError() : "";
                        long outSize = 0;
                        try { if (File.Exists(outputPath)) outSize = new FileInfo(outputPath).Length; } catch { }
                        // Double quotes in the error text become single quotes before
                        // JsonConvert.ToString wraps it as a quoted JSON string; out_size stays 0
                        // when the output file is missing or unreadable.
                        _debugTcpServer?.BroadcastEvent($"{{\"type\":\"clean\",\"result\":{result},\"out_size\":{outSize},\"error\":{JsonConvert.ToString((err ?? "").Replace("\"", "'"))}}}");
                    }
                    return;
                }

                // Any other message is treated as a path to load, and the property updates are
                // handed to IOC.RunAtUI rather than run on this pool thread.
                var filePath = msg;
                IOC.RunAtUI(() => SetInputFile(filePath));
                // Sent right after the update is scheduled, without waiting for SetInputFile or
                // checking that the file exists.
                _debugTcpServer?.BroadcastEvent($"{{\"type\":\"loaded\",\"file\":{JsonConvert.ToString(Path.GetFileName(filePath).Replace("\"", "'"))}}}");
            }
            catch (Exception ex)
            {
                _debugTcpServer?.BroadcastEvent($"{{\"type\":\"error\",\"content\":{JsonConvert.ToString(ex.Message.Replace("\"", "'"))}}}");
            }
        }

        /// <summary>
        /// It does not check that the file exists: if FileInfo throws, InputFileInfo becomes empty
        /// but CanClean is still set to true.
        /// </summary>
        public void SetInputFile(string path)
        {
            Log("SetInputFile: " + path);
            _inputFilePath = path;
            InputFileName = Path.GetFileName(path);
            try
            {
                var fi = new FileInfo(path);
                // A 3,145,728-byte file named talk.mp3 gives "3.0 MB — .MP3", because Extension
                // keeps its leading dot.
                InputFileInfo = FormatBytes(fi.Length) + " — " + fi.Extension.ToUpperInvariant();
            }
            catch { InputFileInfo = ""; }

            InputFileVisibility = Visibility.Visible;
            CanClean = true;
            // Resets the output panel so an earlier result is no longer shown alongside the new
            // input.
            HasOutput = false;
            OutputFileVisibility = Visibility.Collapsed;
            OutputPlaceholderVisibility = Visibility.Visible;
            StatusText = "Ready to clean: " + InputFileName;
        }

        // ===== Browse =====
        private async Task BrowseInputAsync()
        {
            try
            {
                var picker = new FileOpenPicker
                {
                    SuggestedStartLocation = PickerLocationId.MusicLibrary,
                    FileTypeFilter = { ".wav", ".mp3", ".flac", ".ogg", ".m4a" }
                };
                // A desktop WinUI picker must be tied to a window handle before it can be shown.
                var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
                InitializeWithWindow.Initialize(picker, hwnd);
                var file = await picker.PickSingleFileAsync();
                // A cancelled picker returns null, and the current input is then left as it was.
                if (file != null)
                {
                    SetInputFile(file.Path);
                }
            }
            catch (Exception ex)
            {
                Log("BrowseInput error: " + ex.Message);
                StatusText = "Error: " + ex.Message;
            }
        }

        // ===== Clean Audio =====
        private async Task CleanAudioAsync()
        {
            if (string.IsNullOrEmpty(_inputFilePath))
            {
                StatusText = "No input file selected.";
                return;
            }

            // CanClean stays false for the whole run; the finally block turns it back on whether
            // the call succeeds, fails or throws.
            CanClean = false;
            ProgressVisibility = Visibility.Visible;
            StatusText = "Cleaning audio...";

            // The name comes from the input, so talk.mp3 becomes cleaned_talk.wav in the temp
            // folder, and cleaning inputs with the same base name reuses that path.
            var tempOutput = Path.Combine(Path.GetTempPath(), "cleaned_" + Path.GetFileNameWithoutExtension(_inputFilePath) + ".wav");

            Log($"rnnoise_process_file({_inputFilePath}, {tempOutput})");

            try
            {
                // The blocking call runs on the thread pool, and the await resumes in the calling
                // context before the properties below are set.
                int result = await Task.Run(() =>
                    RnnoiseInterop.rnnoise_process_file(_inputFilePath, tempOutput));

                Log($"rnnoise_process_file returned: {result}");

                // Only a return value of 0 counts as success; any other value leads to GetError,
                // with a null message shown as "Unknown error".
                if (result == 0)
                {
                    _outputFilePath = tempOutput;
                    OutputFileName = Path.GetFileName(tempOutput);
                    try
                    {
                        var fi = new FileInfo(tempOutput);
                        // Labelled WAV without inspecting the file, since tempOutput always ends
                        // in .wav.
                        OutputFileInfo = FormatBytes(fi.Length) + " — WAV";
                    }
                    catch { OutputFileInfo = "Cleaned"; }
                    OutputFileVisibility = Visibility.Visible;
                    OutputPlaceholderVisibility = Visibility.Collapsed;
                    HasOutput = true;
                    StatusText = "✅ Audio cleaned successfully!";
                }
                else
                {
                    var err = RnnoiseInterop.GetError();
                    Log("rnnoise error: " + err);
                    StatusText = "Error: " + (err ?? "Unknown error");
                }
            }
            catch (Exception ex)
            {
                Log($"CleanAudio exception: {ex}");
                StatusText = "Error: " + ex.Message;
            }
            finally
            {
                CanClean = true;
                ProgressVisibility = Visibility.Collapsed;
            }
        }

        // ===== Save Output =====
        private async Task SaveOutputAsync()
        {
            // The temp file can vanish between cleaning and saving, so its existence is checked
            // again here.
            if (string.IsNullOrEmpty(_outputFilePath) || !File.Exists(_outputFilePath))
            {
                StatusText = "No output to save.";
                return;
            }

            try
            {
                var picker = new FileSavePicker();
                picker.SuggestedStartLocation = PickerLocationId.MusicLibrary;
                picker.FileTypeChoices.Add("WAV Audio", new[] { ".wav" });
                // Suggests the same cleaned_ name used for the temp file, without an extension,
                // since the picker's only type choice is .wav.
                picker.SuggestedFileName = "cleaned_" + Path.GetFileNameWithoutExtension(_inputFilePath);
                var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
                InitializeWithWindow.Initialize(picker, hwnd);
                var file = await picker.PickSaveFileAsync();
                if (file != null)
                {
                    // The temp file is copied rather than moved, so it stays in place and can be
                    // saved again.
                    File.Copy(_outputFilePath, file.Path, overwrite: true);
                    StatusText = $"Saved to {file.Path}";
                    Log($"Saved to {file.Path}");
                }
            }
            catch (Exception ex)
            {
                Log($"SaveOutput error: {ex}");
                StatusText = "Save error: " + ex.Message;
            }
        }

        // ===== Helpers =====
        private static string FormatBytes(long bytes)
        {
            // Negative sizes are shown as "0 B" rather than formatted.
            if (bytes < 0) return "0 B";
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            double len = bytes;
            // Divides by 1024 until the value drops below 1024 or the unit reaches GB: 1536 gives
            // "1.5 KB", and 2 TiB stays "2048.0 GB".
            while (len >= 1024 && order < sizes.Length - 1) { order++; len /= 1024; }
            return $"{len:F1} {sizes[order]}";
        }
    }
}
