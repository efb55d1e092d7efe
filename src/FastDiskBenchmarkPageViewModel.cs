/*
 * Drives a disk benchmark page. It lists ready fixed and removable drives, plus any folders the
 * user picks, and resolves a writable directory on the chosen target. It then starts a native
 * session through DiskbenchInterop. After a successful start, a background task polls status and
 * progress JSON every 300 ms and passes percent, current test and live speed to bound properties
 * through IOC.RunAtUI. On a terminal state, FinishBenchmark reads the result JSON, fills four
 * fixed result rows, clears IsRunning and frees the session. An optional debug TCP server accepts
 * text commands and receives JSON event broadcasts.
 */
using bosxixi.Toolkit14;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using WhisperUI;

namespace WhisperUI
{
    /// <summary>
    /// One line of the results table. The dash and empty strings are placeholders: ResetRows
    /// restores them before each run, and ApplyResults overwrites them when a direction finishes.
    /// </summary>
    public class BenchResultRow : ViewModelBase
    {
        private string _readMbps = "—";
        private string _writeMbps = "—";
        private string _readSub = "";
        private string _writeSub = "";

        /// <summary>
        /// TestName and TestDetail are set only when the row is created and go through no Set call.
        /// </summary>
        public string TestName { get; set; }
        public string TestDetail { get; set; }

        public string ReadMbps { get => _readMbps; set => Set(ref _readMbps, value); }
        public string WriteMbps { get => _writeMbps; set => Set(ref _writeMbps, value); }
        public string ReadSub { get => _readSub; set => Set(ref _readSub, value); }
        public string WriteSub { get => _writeSub; set => Set(ref _writeSub, value); }
    }

    /// <summary>
    /// ResolveTargetDir compares RootPath against the system root and the custom folder.
    /// FreeDisplay is empty for picked folders.
    /// </summary>
    public class BenchDriveItem
    {
        public string DisplayName { get; set; }
        public string RootPath { get; set; }
        public string FreeDisplay { get; set; }
    }

    [Singleton]
    public class FastDiskBenchmarkPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Log writes to a file in the local application data folder and swallows every write
        /// failure, so logging cannot throw into its caller.
        /// </summary>
        private static readonly string _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "fastdiskbenchmark-debug.log");
        private static void Log(string msg)
        {
            try
            {
                File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n");
            }
            catch { }
        }

        /// <summary>
        /// This array is parallel to SizeOptions by index: index 2 maps to 1024 MB, matching "1
        /// GiB".
        /// </summary>
        private static readonly int[] SizeMbValues = { 256, 512, 1024, 2048, 4096 };

        /// <summary>
        /// StartBenchmark creates _pollCts for each run. _sessionId holds the active native id, or
        /// -1 when no session is live, and gates StopBenchmark.
        /// </summary>
        private CancellationTokenSource _pollCts = null;
        private int _sessionId = -1;
        private DebugTcpServer _debugTcpServer = null;
        /// <summary>
        /// This is the path of the most recently browsed folder. ResolveTargetDir returns it as is,
        /// without creating a subdirectory.
        /// </summary>
        private string _customFolder = null;
        private BenchDriveItem _selectedDrive;
        private double _progressPercent;
        private bool _isRunning;

        public ObservableCollection<BenchDriveItem> AvailableDrives { get; } = new ObservableCollection<BenchDriveItem>();
        public ObservableCollection<BenchResultRow> ResultRows { get; } = new ObservableCollection<BenchResultRow>();

        public SimpleCommand StartCommand { get; }
        public SimpleCommand StopCommand { get; }
        public SimpleCommand BrowseFolderCommand { get; }

        public List<string> SizeOptions { get; } = new List<string> { "256 MiB", "512 MiB", "1 GiB", "2 GiB", "4 GiB" };

        private int _selectedSizeIndex = 2; // default 1 GiB
        public int SelectedSizeIndex { get => _selectedSizeIndex; set => Set(ref _selectedSizeIndex, value); }

        public BenchDriveItem SelectedDrive { get => _selectedDrive; set => Set(ref _selectedDrive, value); }

        private string _statusText = "";
        public string StatusText { get => _statusText; set => Set(ref _statusText, value); }

        private string _liveSpeedText = "";
        public string LiveSpeedText { get => _liveSpeedText; set => Set(ref _liveSpeedText, value); }

        public double ProgressPercent { get => _progressPercent; set => Set(ref _progressPercent, value); }

        /// <summary>
        /// Besides its own change, raises change for the four properties derived from _isRunning,
        /// so the bound buttons and progress bar switch together.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                Set(ref _isRunning, value);
                RaisePropertyChanged(nameof(IsNotRunning));
                RaisePropertyChanged(nameof(StartButtonVisibility));
                RaisePropertyChanged(nameof(StopButtonVisibility));
                RaisePropertyChanged(nameof(ProgressVisibility));
            }
        }
        public bool IsNotRunning => !_isRunning;

        public Visibility StartButtonVisibility => _isRunning ? Visibility.Collapsed : Visibility.Visible;
        public Visibility StopButtonVisibility => _isRunning ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ProgressVisibility => _isRunning ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Order matters here. Commands exist before any binding, and rows and drives are filled
        /// before any run. The version probe doubles as a load check, because an empty string means
        /// the library could not be reached.
        /// </summary>
        public FastDiskBenchmarkPageViewModel()
        {
            Log("VM ctor");
            StartCommand = new SimpleCommand(_ => StartBenchmark());
            StopCommand = new SimpleCommand(_ => StopBenchmark());
            BrowseFolderCommand = new SimpleCommand(async _ => await BrowseFolderAsync());

            ResetRows();
            LoadDrives();

            // debug TCP on port 19228
            TryStartDebugTcpServer();

            // report DLL version
            var v = DiskbenchInterop.Version();
            Log("DLL version: '" + v + "'");

            StatusText = string.IsNullOrEmpty(v) ? "Engine failed to load" : XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_Ready);
        }

        /// <summary>
        /// Creates the four rows only on the first call, then blanks every row. ApplyResults fills
        /// rows by position, so the order here must match the order of the native results array.
        /// </summary>
        private void ResetRows()
        {
            if (ResultRows.Count == 0)
            {
                ResultRows.Add(new BenchResultRow { TestName = "SEQ1M", TestDetail = "Q8T1" });
                ResultRows.Add(new BenchResultRow { TestName = "SEQ1M", TestDetail = "Q1T1" });
                ResultRows.Add(new BenchResultRow { TestName = "RND4K", TestDetail = "Q32T1" });
                ResultRows.Add(new BenchResultRow { TestName = "RND4K", TestDetail = "Q1T1" });
            }
            foreach (var r in ResultRows)
            {
                r.ReadMbps = "—"; r.WriteMbps = "—"; r.ReadSub = ""; r.WriteSub = "";
            }
        }

        /// <summary>
        /// Skips drives that are not ready or are neither fixed nor removable. The per-drive try
        /// skips a drive that throws without losing the rest. The first listed drive becomes the
        /// default selection.
        /// </summary>
        private void LoadDrives()
        {
            try
            {
                AvailableDrives.Clear();
                foreach (var d in System.IO.DriveInfo.GetDrives())
                {
                    try
                    {
                        if (!d.IsReady) continue;
                        if (d.DriveType != System.IO.DriveType.Fixed && d.DriveType != System.IO.DriveType.Removable) continue;
                        AvailableDrives.Add(new BenchDriveItem
                        {
                            DisplayName = $"{d.Name.TrimEnd('\\')} ({FormatBytes(d.TotalFreeSpace)} free)",
                            RootPath = d.RootDirectory.FullName,
                            FreeDisplay = FormatBytes(d.TotalFreeSpace),
                        });
                    }
                    catch { }
                }
                if (AvailableDrives.Count > 0) SelectedDrive = AvailableDrives[0];
                Log($"drives loaded: {AvailableDrives.Count}");
            }
            catch (Exception ex) { Log("LoadDrives error: " + ex.Message); }
        }

        /// <summary>
        /// In a desktop app the picker needs the main window handle through InitializeWithWindow. A
        /// cancelled pick returns null and changes nothing; a chosen folder is appended to
        /// AvailableDrives and selected.
        /// </summary>
        private async Task BrowseFolderAsync()
        {
            try
            {
                var picker = new Windows.Storage.Pickers.FolderPicker();
                picker.FileTypeFilter.Add("*");
                WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

                var folder = await picker.PickSingleFolderAsync();
                if (folder != null)
                {
                    _customFolder = folder.Path;
                    var item = new BenchDriveItem { DisplayName = folder.Path, RootPath = folder.Path, FreeDisplay = "" };
                    AvailableDrives.Add(item);
                    SelectedDrive = item;
                    Log($"custom folder: {folder.Path}");
                }
            }
            catch (Exception ex) { Log("BrowseFolder error: " + ex.Message); }
        }

        /// <summary>
        /// Returns the directory the benchmark writes into, or null when nothing is selected or
        /// creating the directory fails. Example: with local app data on C:, selecting "C:\" yields
        /// LocalAppData\diskbench, while "D:\" yields "D:\sxdiskbench".
        /// </summary>
        private string ResolveTargetDir()
        {
            var root = SelectedDrive?.RootPath;
            if (string.IsNullOrEmpty(root)) return null;

            // custom folder selected
            if (root == _customFolder) return root;

            try
            {
                // The system root comes from the local application data path and is compared
                // case-insensitively with the selected root, so "c:\" and "C:\" match.
                var sys = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                if (string.Equals(root, sys, StringComparison.OrdinalIgnoreCase))
                {
                    // system drive — use known user-writable dir
                    var sub = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "diskbench");
                    // CreateDirectory does nothing when the directory already exists. A failure is
                    // logged by the catch below and becomes a null target.
                    Directory.CreateDirectory(sub);
                    return sub;
                }
                else
                {
                    // other removable/fixed drive — root may not be writable
                    var sub = Path.Combine(root, "sxdiskbench");
                    Directory.CreateDirectory(sub);
                    return sub;
                }
            }
            catch (Exception ex)
            {
                Log($"ResolveTargetDir error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// A second start is ignored while a run is active.
        /// </summary>
        private void StartBenchmark()
        {
            if (IsRunning)
            {
                return;
            }

            var dir = ResolveTargetDir();
            if (dir == null)
            {
                StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_NoTarget); return;
            }
            // The clamp keeps any index inside the table: index 7 clamps to 4, giving 4096 MB.
            var sizeMb = SizeMbValues[Math.Clamp(SelectedSizeIndex, 0, SizeMbValues.Length - 1)];
            Log($"start: dir={dir} size={sizeMb}");
            ResetRows();
            ProgressPercent = 0;
            LiveSpeedText = "";

            // Runs every test (MASK_ALL) with 5000 as the duration argument. On a negative id,
            // IsRunning stays false and the id appears in the failed-start message.
            int id = DiskbenchInterop.diskbench_start(dir, sizeMb, DiskbenchInterop.MASK_ALL, 5000);
            if (id < 0)
            {
                Log($"start failed: {id}");
                StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_StartFailed), id);
                return;
            }

            // Session id and IsRunning are set only after a successful start, so StopBenchmark has
            // an id to cancel and a second start is refused.
            _sessionId = id;
            IsRunning = true;
            StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_Preparing);
            _pollCts = new CancellationTokenSource();
            var token = _pollCts.Token;
            // The poll loop runs as a thread-pool task that is not awaited, and it ends itself on
            // a terminal state.
            _ = Task.Run(() => PollLoop(id, token), token);
        }

        /// <summary>
        /// Only asks the native side to cancel. The UI is reset later, when the poll loop sees the
        /// cancelled state and calls FinishBenchmark.
        /// </summary>
        private void StopBenchmark()
        {
            Log("stop requested");
            if (_sessionId >= 0) DiskbenchInterop.diskbench_cancel(_sessionId);
        }

        /// <summary>
        /// Each pass reads status before progress, so the last progress shown belongs to the final
        /// state. Negative states also count as terminal. Any exception ends the loop through
        /// FinishBenchmark with STATE_ERROR, so IsRunning is still cleared and the session freed.
        /// </summary>
        private void PollLoop(int id, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    int state = DiskbenchInterop.diskbench_status(id);
                    var progressJson = DiskbenchInterop.Progress(id);

                    UpdateProgressUi(state, progressJson);

                    // terminal states
                    if (state == DiskbenchInterop.STATE_DONE || state == DiskbenchInterop.STATE_CANCELLED ||
                            state == DiskbenchInterop.STATE_ERROR || state < 0)
                    {
                        FinishBenchmark(id, state);
                        return;
                    }

                    Thread.Sleep(300);
                }
            }
            catch (Exception ex)
            {
                Log($"PollLoop error: {ex}");
                FinishBenchmark(id, DiskbenchInterop.STATE_ERROR);
            }
        }

        /// <summary>
        /// Parses before calling IOC.RunAtUI, so the closure captures only plain values. Missing
        /// keys fall back to empty text and zero. Unparsable JSON is logged and leaves the UI
        /// unchanged. States other than PREPARING and RUNNING update only the percent.
        /// </summary>
        private void UpdateProgressUi(int state, string progressJson)
        {
            try
            {
                using var doc = JsonDocument.Parse(progressJson);
                var root = doc.RootElement;
                var current = root.TryGetProperty("current_test", out var ct) ? ct.GetString() : "";
                var live = root.TryGetProperty("live_mbps", out var lv) ? lv.GetDouble() : 0;
                var pct = root.TryGetProperty("percent", out var pc) ? pc.GetDouble() : 0;

                IOC.RunAtUI(() =>
                {
                    ProgressPercent = pct;
                    if (state == DiskbenchInterop.STATE_PREPARING)
                    {
                        StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_Preparing);
                        LiveSpeedText = "";
                    }
                    else if (state == DiskbenchInterop.STATE_RUNNING)
                    {
                        StatusText = current;
                        // Example: a live value of 123.456 shows as "123.5 MB/s", and zero or a
                        // missing speed blanks the text.
                        LiveSpeedText = live > 0 ? $"{live:F1} MB/s" : "";
                    }
                });
            }
            catch (Exception ex) { Log("UpdateProgressUi parse error: " + ex.Message); }
        }

        /// <summary>
        /// Copies the result string before handing off to RunAtUI, then branches on state. DONE
        /// fills rows and broadcasts the raw result, and CANCELLED reports cancellation. Anything
        /// else, ERROR or negative, pulls an optional "error" field. The finally block runs even if
        /// a branch throws, clearing IsRunning, freeing the native session and resetting
        /// _sessionId.
        /// </summary>
        private void FinishBenchmark(int id, int state)
        {
            var resultJson = DiskbenchInterop.Result(id);
            Log($"finish state={state} result={resultJson}");

            IOC.RunAtUI(() =>
            {
                try
                {
                    if (state == DiskbenchInterop.STATE_DONE)
                    {
                        ApplyResults(resultJson);
                        StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_Complete);
                        ProgressPercent = 100;
                        BroadcastTcp("{\"type\":\"done\",\"result\":" + resultJson + "}");
                    }
                    else if (state == DiskbenchInterop.STATE_CANCELLED)
                    {
                        StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_Cancelled);
                        BroadcastTcp("{\"type\":\"cancelled\"}");
                    }
                    else
                    {
                        string err = "";
                        try
                        {
                            using var doc = JsonDocument.Parse(resultJson);
                            if (doc.RootElement.TryGetProperty("error", out var e)) err = e.GetString();
                        }
                        catch { }
                        StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskBenchmark_Failed), err);
                        // Double quotes in the error text become single quotes so the text fits
                        // inside the hand-built JSON string.
                        BroadcastTcp("{\"type\":\"error\",\"content\":\"" + (err ?? "").Replace("\"", "'") + "\"}");
                    }
                }
                finally
                {
                    LiveSpeedText = "";
                    IsRunning = false;
                    // Freeing comes last, after the result has already been copied into
                    // resultJson.
                    DiskbenchInterop.diskbench_free(id);
                    _sessionId = -1;
                }
            });
        }

        /// <summary>
        /// Maps result entries to rows by position and stops at the row count, so extra entries are
        /// ignored and missing ones leave placeholders. A direction is written only when its done
        /// flag is 1. Example: read_mbps 3456.789 and read_iops 843.2 show as "3456.79" and "843
        /// IOPS". A missing key throws, is logged, and leaves the later rows untouched.
        /// </summary>
        private void ApplyResults(string resultJson)
        {
            try
            {
                using var doc = JsonDocument.Parse(resultJson);
                var results = doc.RootElement.GetProperty("results");
                int i = 0;
                foreach (var r in results.EnumerateArray())
                {
                    if (i >= ResultRows.Count) break;
                    var row = ResultRows[i];
                    bool readDone = r.GetProperty("read_done").GetInt32() == 1;
                    bool writeDone = r.GetProperty("write_done").GetInt32() == 1;
                    if (readDone)
                    {
                        var mbps = r.GetProperty("read_mbps").GetDouble();
                        var iops = r.GetProperty("read_iops").GetDouble();
                        row.ReadMbps = mbps.ToString("F2");
                        row.ReadSub = $"{iops:F0} IOPS";
                    }
                    if (writeDone)
                    {
                        var mbps = r.GetProperty("write_mbps").GetDouble();
                        var iops = r.GetProperty("write_iops").GetDouble();
                        row.WriteMbps = mbps.ToString("F2");
                        row.WriteSub = $"{iops:F0} IOPS";
                    }
                    i++;
                }
            }
            catch (Exception ex) { Log("ApplyResults error: " + ex.Message); }
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit reaches TB. Example:
        /// 1,610,612,736 bytes divides three times to 1.5, giving "1.5 GB".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int u = 0;
            double d = bytes;
            while (d >= 1024 && u < units.Length - 1) { d /= 1024; u++; }
            return $"{d:F1} {units[u]}";
        }

        #region debug TCP

        /// <summary>
        /// Starts only when the app setting enables it. The message handler turns any exception
        /// into an error broadcast and returns 0. The second callback reports 1 while a run is
        /// active and 0 otherwise.
        /// </summary>
        private void TryStartDebugTcpServer()
        {
            if (!AppGlobalSettings.IsDebuggerTcpEnabled) return;
            try
            {
                _debugTcpServer = new DebugTcpServer(19228, (msg) =>
                {
                    try { HandleTcpCommand(msg?.Trim() ?? ""); }
                    catch (Exception ex) { BroadcastTcp("{\"type\":\"error\",\"content\":\"" + ex.Message.Replace("\"", "'") + "\"}"); }
                    return 0;
                }, () => IsRunning ? 1 : 0);
                _debugTcpServer.Start();
                Log("TCP debug server on 19228");
            }
            catch (Exception ex) { Log("TCP start failed: " + ex.Message); }
        }

        /// <summary>
        /// Commands match case-insensitively, and anything unrecognised gets the command list back.
        /// "bench" runs a session separate from the UI: it never touches _sessionId or IsRunning,
        /// streams each progress JSON every 500 ms, and frees its own id.
        /// </summary>
        private void HandleTcpCommand(string msg)
        {
            Log("TCP cmd: " + msg);
            if (msg.StartsWith("bench ", StringComparison.OrdinalIgnoreCase))
            {
                var parts = msg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var dir = parts.Length > 1 ? parts[1] : null;
                // Example: "bench D:\t 512" uses 512 MB, while "bench D:\t x" fails to parse and
                // falls back to 256.
                var size = parts.Length > 2 && int.TryParse(parts[2], out var sz) ? sz : 256;
                if (dir == null) { BroadcastTcp("{\"type\":\"error\",\"content\":\"usage: bench <dir> [sizeMb]\"}"); return; }
                Task.Run(() =>
                {
                    // Uses 3000 as the duration argument, not the UI's 5000.
                    int id = DiskbenchInterop.diskbench_start(dir, size, DiskbenchInterop.MASK_ALL, 3000);
                    if (id < 0) { BroadcastTcp("{\"type\":\"error\",\"content\":\"start failed " + id + "\"}"); return; }
                    while (true)
                    {
                        int st = DiskbenchInterop.diskbench_status(id);
                        BroadcastTcp("{\"type\":\"progress\",\"data\":" + DiskbenchInterop.Progress(id) + "}");
                        // STATE_DONE and above covers DONE, CANCELLED and ERROR. The closing
                        // message is sent as "done" whichever terminal state was reached.
                        if (st >= DiskbenchInterop.STATE_DONE || st < 0) break;
                        Thread.Sleep(500);
                    }
                    BroadcastTcp("{\"type\":\"done\",\"result\":" + DiskbenchInterop.Result(id) + "}");
                    DiskbenchInterop.diskbench_free(id);
                });
            }
            else if (msg.Equals("ui-start", StringComparison.OrdinalIgnoreCase))
            {
                // ui-start and ui-stop call the same methods as the buttons through IOC.RunAtUI,
                // so the same re-entry guard and status updates apply.
                IOC.RunAtUI(() => StartBenchmark());
                BroadcastTcp("{\"type\":\"info\",\"content\":\"ui-start invoked\"}");
            }
            else if (msg.Equals("ui-stop", StringComparison.OrdinalIgnoreCase))
            {
                IOC.RunAtUI(() => StopBenchmark());
                BroadcastTcp("{\"type\":\"info\",\"content\":\"ui-stop invoked\"}");
            }
            else if (msg.Equals("version", StringComparison.OrdinalIgnoreCase))
            {
                BroadcastTcp("{\"type\":\"info\",\"content\":\"" + DiskbenchInterop.Version() + "\"}");
            }
            else
            {
                BroadcastTcp("{\"type\":\"info\",\"content\":\"commands: bench <dir> [sizeMb] | ui-start | ui-stop | version\"}");
            }
        }

        /// <summary>
        /// Does nothing when the debug server was never started, and broadcast failures are
        /// swallowed.
        /// </summary>
        private void BroadcastTcp(string json)
        {
            try { _debugTcpServer?.BroadcastEvent(json); } catch { }
        }

        #endregion
    }
}
