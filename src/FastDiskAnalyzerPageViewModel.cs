/*
 * Drives a disk-usage page. It lists ready drives, starts a native scan through DiskInterop for a
 * drive root or a picked folder, and polls its status every 100 ms. It then parses the returned
 * JSON tree into ScanNode objects and fills the bindable collections for the folder list, the
 * largest files and the per-extension stats. Navigation keeps a current node plus a stack of
 * earlier nodes, and sorting, search filtering and treemap requests all read that current node.
 * The scan handle in _currentScanId stays open after a scan so stats and export can query it; it
 * is freed when the next scan starts. An optional TCP debug server runs its own separate scans on
 * a background thread.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI;

namespace WhisperUI
{
    [Singleton]
    public class FastDiskAnalyzerPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Created only by StartTcpDebugServer when the debug setting is on; otherwise it stays
        /// null, which is why every use goes through the null-conditional operator.
        /// </summary>
        private DebugTcpServer _debugTcpServer;

        /// <summary>
        /// Log file under the local application data folder; Log appends one timestamped line per
        /// call and never truncates it.
        /// </summary>
        private static readonly string _logPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "fastdiskanalyzer-debug.log");

        /// <summary>
        /// Writes one line with a millisecond timestamp; any exception from the file write is
        /// swallowed so a failed log write does not interrupt the scan or UI code that called it.
        /// </summary>
        private static void Log(string msg)
        {
            try {
                File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n");
            } catch { }
        }
        #region Commands
        /// <summary>
        /// All commands are created once in the constructor; see there for which method each one
        /// runs.
        /// </summary>
        public SimpleCommand ScanCommand { get; }
        public SimpleCommand BrowseFolderCommand { get; }
        public SimpleCommand NavigateUpCommand { get; }
        public SimpleCommand RefreshCommand { get; }
        public SimpleCommand SortBySizeCommand { get; }
        public SimpleCommand ExportReportCommand { get; }
        public SimpleCommand CancelScanCommand { get; }
        #endregion

        #region Properties
        // Scanner state
        private int _currentScanId = -1;
        /// <summary>
        /// Root of the most recently parsed tree; StartScanAsync also falls back to its Path to
        /// rescan when no drive is selected, e.g. after a folder was picked.
        /// </summary>
        private ScanNode _rootScanNode;
        /// <summary>
        /// Node whose children are currently listed; search, sort, navigation and treemap requests
        /// all work from this node.
        /// </summary>
        private ScanNode _currentNode;
        private System.Diagnostics.Stopwatch _scanStopwatch;
        /// <summary>
        /// Replaced at the start of each scan; cancelling it makes the awaited Task.Delay in the
        /// polling loop throw OperationCanceledException, which ends that scan's polling.
        /// </summary>
        private CancellationTokenSource _pollCts;
        /// <summary>
        /// Holds the nodes shown before each drill-down so NavigateUp can return to them; it is
        /// cleared when a new scan starts so popped nodes belong to the current tree.
        /// </summary>
        private readonly Stack<ScanNode> _navigationStack = new();
        /// <summary>
        /// True lists the largest children first; ToggleSortOrder flips it and rebuilds the list.
        /// </summary>
        private bool _sortDescending = true;
        private Visibility _listViewVisible = Visibility.Visible;
        private Visibility _treemapVisible = Visibility.Collapsed;

        /// <summary>
        /// Whether the treemap replaces the list; the two Visibility properties are kept opposite
        /// to each other, starting with the list shown.
        /// </summary>
        private bool _showTreemap = false;

        /// <summary>
        /// Flips between list and treemap; data is requested only when switching the treemap on and
        /// a node exists, because the list view needs no extra data.
        /// </summary>
        public void OnToggleTreemap(object sender, RoutedEventArgs e)
        {
            _showTreemap = !_showTreemap;
            TreemapVisible = _showTreemap ? Visibility.Visible : Visibility.Collapsed;
            ListViewVisible = _showTreemap ? Visibility.Collapsed : Visibility.Visible;
            if (_showTreemap && _currentNode != null)
            {
                TreemapDataRequested?.Invoke(_currentNode);
            }
        }

        /// <summary>
        /// Raised with the node to draw by OnToggleTreemap, by ScanPathAsync after a successful
        /// parse and by NavigateToNode while the treemap is shown.
        /// </summary>
        public event Action<ScanNode> TreemapDataRequested;

        public Visibility TreemapVisible
        {
            get => _treemapVisible;
            set => Set(ref _treemapVisible, value);
        }
        public Visibility ListViewVisible
        {
            get => _listViewVisible;
            set => Set(ref _listViewVisible, value);
        }

        // Navigation
        private string _searchText = "";
        /// <summary>
        /// Setting this does not filter by itself; filtering runs from OnSearchTextChanged and
        /// OnSearchSubmitted through ApplySearchFilter.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        /// <summary>
        /// Filled once from the constructor, so it reflects the drives that were ready when the
        /// view model was created.
        /// </summary>
        public ObservableCollection<DriveInfoItem> AvailableDrives { get; } = new();
        private DriveInfoItem _selectedDrive;
        public DriveInfoItem SelectedDrive
        {
            get => _selectedDrive;
            set => Set(ref _selectedDrive, value);
        }

        /// <summary>
        /// Rebuilt from scratch by DisplayCurrentNode and ApplySearchFilter; RefreshAfterDelete
        /// removes single entries in place.
        /// </summary>
        public ObservableCollection<DiskFolderItem> FolderItems { get; } = new();
        private DiskFolderItem _selectedFolderItem;
        public DiskFolderItem SelectedFolderItem
        {
            get => _selectedFolderItem;
            set => Set(ref _selectedFolderItem, value);
        }

        // Status
        private string _statusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_SelectDrive);
        /// <summary>
        /// Starts with the prompt to choose a drive and is later overwritten with scan, error and
        /// export messages.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            set => Set(ref _statusText, value);
        }

        private string _scanStatusText = "";
        public string ScanStatusText
        {
            get => _scanStatusText;
            set => Set(ref _scanStatusText, value);
        }

        private string _scannedPathDisplay = "";
        public string ScannedPathDisplay
        {
            get => _scannedPathDisplay;
            set => Set(ref _scannedPathDisplay, value);
        }

        private string _currentPathDisplay = "";
        public string CurrentPathDisplay
        {
            get => _currentPathDisplay;
            set => Set(ref _currentPathDisplay, value);
        }

        private string _totalFilesDisplay = "";
        public string TotalFilesDisplay
        {
            get => _totalFilesDisplay;
            set => Set(ref _totalFilesDisplay, value);
        }

        private string _scanDurationDisplay = "";
        public string ScanDurationDisplay
        {
            get => _scanDurationDisplay;
            set => Set(ref _scanDurationDisplay, value);
        }

        private string _totalSizeDisplay = "";
        public string TotalSizeDisplay
        {
            get => _totalSizeDisplay;
            set => Set(ref _totalSizeDisplay, value);
        }

        private string _usedSpaceDisplay = "";
        public string UsedSpaceDisplay
        {
            get => _usedSpaceDisplay;
            set => Set(ref _usedSpaceDisplay, value);
        }

        private string _freeSpaceDisplay = "";
        public string FreeSpaceDisplay
        {
            get => _freeSpaceDisplay;
            set => Set(ref _freeSpaceDisplay, value);
        }

        /// <summary>
        /// Alias that reads the same value as TotalSizeDisplay.
        /// </summary>
        public string TotalSpaceDisplay => TotalSizeDisplay;

        private double _usedPercentage;
        /// <summary>
        /// Share of the volume in use, from 0 to 100, set by UpdateDriveSummary.
        /// </summary>
        public double UsedPercentage
        {
            get => _usedPercentage;
            set => Set(ref _usedPercentage, value);
        }

        /// <summary>
        /// One decimal place, e.g. 42.36 becomes "42.4% used".
        /// </summary>
        public string UsedPercentageDisplay => $"{UsedPercentage:F1}% used";

        // File type stats
        public ObservableCollection<FileTypeStat> FileTypeStats { get; } = new();
        /// <summary>
        /// Largest files reported by the native scan, up to 20 as requested in ScanPathAsync.
        /// </summary>
        public ObservableCollection<TopFileItem> TopFiles { get; } = new();

        // Scanning state
        private bool _isScanning;
        /// <summary>
        /// True from the start of ScanPathAsync until its finally block; a new scan checks it to
        /// cancel the running one first.
        /// </summary>
        public bool IsScanning
        {
            get => _isScanning;
            set => Set(ref _isScanning, value);
        }

        /// <summary>
        /// Moves together with IsScanning: made visible at scan start and collapsed on early
        /// failure and in the finally block.
        /// </summary>
        private Visibility _scanProgressVisibility = Visibility.Collapsed;
        public Visibility ScanProgressVisibility
        {
            get => _scanProgressVisibility;
            set => Set(ref _scanProgressVisibility, value);
        }

        /// <summary>
        /// Ten colours handed out by rank in BuildFileTypeStatsFromDll; the index wraps with
        /// modulo, so the eleventh category reuses the first colour.
        /// </summary>
        private static readonly string[] CategoryColorHexes = new[]
        {
            "#1E90FF", "#FF4500", "#32CD32", "#FFD700", "#9370DB",
            "#FF7F50", "#008080", "#FF69B4", "#6A5ACD", "#008B8B"
        };

        #endregion

        /// <summary>
        /// ScanCommand and RefreshCommand both run StartScanAsync, so a refresh rescans the
        /// selected drive or else the last scanned root. The async lambdas are awaited inside the
        /// command, so exceptions not caught by those methods surface there.
        /// </summary>
        public FastDiskAnalyzerPageViewModel()
        {
            ScanCommand = new SimpleCommand(async _ => await StartScanAsync());
            BrowseFolderCommand = new SimpleCommand(async _ => await BrowseFolderAsync());
            NavigateUpCommand = new SimpleCommand(_ => NavigateUp());
            RefreshCommand = new SimpleCommand(async _ => await StartScanAsync());
            SortBySizeCommand = new SimpleCommand(_ => ToggleSortOrder());
            ExportReportCommand = new SimpleCommand(async _ => await ExportReportAsync());
            CancelScanCommand = new SimpleCommand(_ => CancelScan());

            LoadAvailableDrives();
        }

        /// <summary>
        /// Starts the debug server only when the global setting allows it. Each received message is
        /// trimmed and scanned as a path on the thread pool, with its own scan id independent of
        /// _currentScanId. Progress and results go back as hand-built JSON strings. Any exception
        /// while creating or starting the server is swallowed, so the page works without it.
        /// </summary>
        public void StartTcpDebugServer()
        {
            try
            {
                if (AppGlobalSettings.IsDebuggerTcpEnabled)
                {
                    _debugTcpServer = new DebugTcpServer(19222,
                        msg =>
                        {
                            var path = msg.Trim();
                            Task.Run(() =>
                            {
                                try
                                {
                                    // Backslashes are doubled so a Windows path stays a valid JSON
                                    // string literal, e.g. C:\Temp is sent as C:\\Temp.
                                    _debugTcpServer?.BroadcastEvent(
                                        "{\"type\":\"info\",\"content\":\"Scanning: " + path.Replace("\\", "\\\\") + "\"}");
                                    // Uses the same arguments as the UI scan; a negative id means
                                    // the scan could not be started.
                                    var scanId = DiskInterop.disk_scan(path, 0, 0);
                                    if (scanId < 0)
                                    {
                                        _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":\"disk_scan failed\"}");
                                        return;
                                    }
                                    int st;
                                    // Blocking poll on the worker thread: it keeps checking every
                                    // 100 ms while the status is 0 or 1 and stops on any other
                                    // value, which is then reported in the result event.
                                    do { st = DiskInterop.disk_scan_status(scanId); Thread.Sleep(100); }
                                    while (st == 0 || st == 1);
                                    // The result is read whatever the final status was; its length
                                    // is broadcast first so the client sees that something arrived
                                    // even when parsing later fails.
                                    var resPtr = DiskInterop.disk_scan_result(scanId);
                                    var json = DiskInterop.PtrToString(resPtr);
                                    var len = json?.Length ?? 0;
                                    _debugTcpServer?.BroadcastEvent("{\"type\":\"result\",\"length\":" + len + ",\"status\":" + st + "}");
                                    if (json != null && json.Length > 0)
                                    {
                                        // Reads the four totals, each defaulting to 0 when absent.
                                        // The time is formatted with the invariant culture so its
                                        // decimal separator is always a dot and the number stays
                                        // valid JSON.
                                        var r = System.Text.Json.JsonDocument.Parse(json).RootElement;
                                        var tf = r.TryGetProperty("total_files", out var f) ? f.GetInt64() : 0L;
                                        var td = r.TryGetProperty("total_dirs", out var d) ? d.GetInt64() : 0L;
                                        var ts = r.TryGetProperty("total_size", out var s) ? s.GetInt64() : 0L;
                                        var tm = r.TryGetProperty("scan_time_ms", out var m) ? m.GetDouble() : 0;
                                        _debugTcpServer?.BroadcastEvent(
                                            "{\"type\":\"done\",\"total_files\":" + tf + ",\"total_dirs\":" + td + ",\"total_size\":" + ts + ",\"scan_time_ms\":" + tm.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}");
                                    }
                                    else
                                    {
                                        // An empty result still sends a done event with zero
                                        // totals, so the client always receives a terminal message
                                        // on this path.
                                        _debugTcpServer?.BroadcastEvent("{\"type\":\"done\",\"total_files\":0,\"total_dirs\":0,\"total_size\":0}");
                                    }
                                    // Frees this scan's native resources once its result has been
                                    // read and broadcast.
                                    DiskInterop.disk_free(scanId);
                                }
                                catch (Exception ex)
                                {
                                    // Double quotes in the exception text become single quotes so
                                    // the message cannot close the JSON string early.
                                    _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":\"" + ex.Message.Replace("\"", "'") + "\"}");
                                }
                            });
                            // The handler returns at once; the scan keeps running in the
                            // background task started above.
                            return 0;
                        },
                        () => IsScanning ? 1 : 0);
                    _debugTcpServer.Start();
                }
            }
            catch { }
        }

        #region Drive Selection

        /// <summary>
        /// Skips drives that are not ready, since their size and label properties throw. Each entry
        /// keeps the name without its trailing backslash, e.g. "C:\" becomes "C:". Any exception
        /// stops the loop and shows an error status; drives added before it stay in the list.
        /// </summary>
        private void LoadAvailableDrives()
        {
            AvailableDrives.Clear();
            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady)
                    {
                        AvailableDrives.Add(new DriveInfoItem
                        {
                            DriveLetter = drive.Name.TrimEnd('\\'),
                            DisplayName = $"{drive.Name.TrimEnd('\\')} {drive.VolumeLabel} ({DiskFolderItem.FormatBytes(drive.TotalSize)})",
                            DriveType = drive.DriveType.ToString(),
                            TotalSize = drive.TotalSize,
                            FreeSpace = drive.TotalFreeSpace,
                            RootPath = drive.RootDirectory.FullName
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ErrorLoadingDrives), ex.Message);
            }
        }

        /// <summary>
        /// Uses the volume that holds the path, so scanning a folder still shows figures for the
        /// whole drive. Used space is total minus free: 500 GB total and 125 GB free give 375 GB
        /// used and 75%. A zero total yields 0% instead of dividing by zero. Errors are swallowed
        /// and leave the previous values shown.
        /// </summary>
        private void UpdateDriveSummary(string path)
        {
            try
            {
                var info = new DriveInfo(Path.GetPathRoot(path));
                if (info.IsReady)
                {
                    TotalSizeDisplay = DiskFolderItem.FormatBytes(info.TotalSize);
                    UsedSpaceDisplay = DiskFolderItem.FormatBytes(info.TotalSize - info.TotalFreeSpace);
                    FreeSpaceDisplay = DiskFolderItem.FormatBytes(info.TotalFreeSpace);
                    UsedPercentage = info.TotalSize > 0
                        ? (info.TotalSize - info.TotalFreeSpace) / (double)info.TotalSize * 100
                        : 0;
                }
            }
            catch { }
        }

        #endregion

        #region Scanning

        /// <summary>
        /// The picker must be bound to the main window handle before it can open in a desktop app.
        /// Clearing SelectedDrive makes a later refresh fall back to the picked folder through
        /// _rootScanNode. Cancelling the picker returns null and changes nothing.
        /// </summary>
        private async Task BrowseFolderAsync()
        {
            try
            {
                var picker = new Windows.Storage.Pickers.FolderPicker();
                picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
                picker.FileTypeFilter.Add("*");

                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

                var folder = await picker.PickSingleFolderAsync();
                if (folder != null)
                {
                    SelectedDrive = null;
                    await ScanPathAsync(folder.Path);
                }
            }
            catch (Exception ex)
            {
                StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_Error), ex.Message);
            }
        }

        /// <summary>
        /// Picks the path to scan: the selected drive's root first, else the root of the last scan;
        /// with neither it only asks the user to choose.
        /// </summary>
        private async Task StartScanAsync()
        {
            Log("StartScanAsync entered");
            string path = null;
            if (SelectedDrive != null)
            {
                path = SelectedDrive.RootPath;
            }
            else if (_rootScanNode != null)
            {
                path = _rootScanNode.Path;
            }

            if (string.IsNullOrEmpty(path))
            {
                StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_PleaseSelect);
                return;
            }
            Log("StartScanAsync calling ScanPathAsync(" + path + ")");
            await ScanPathAsync(path);
        }

        private async Task ScanPathAsync(string path)
        {
            Log("ScanPathAsync entered: path=" + path);
            // Cancel any running scan
            if (IsScanning)
            {
                CancelScan();
                await Task.Delay(200);
            }
            // The previous handle is freed even after a completed scan, because it was kept open
            // for stats and export; -1 marks that no handle is held.
            if (_currentScanId >= 0)
            {
                DiskInterop.disk_free(_currentScanId);
                _currentScanId = -1;
            }

            IsScanning = true;
            ScanProgressVisibility = Visibility.Visible;
            _scanStopwatch = Stopwatch.StartNew();
            // Old stack entries point into the previous tree, so they are dropped before the new
            // tree is built.
            _navigationStack.Clear();
            _pollCts = new CancellationTokenSource();

            StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_Scanning);
            ScanStatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ScanningPath), path);
            ScannedPathDisplay = path;
            CurrentPathDisplay = path;
            Log("Clearing collections...");
            // Emptied before polling so nothing from the previous scan is visible while the new
            // one runs.
            FolderItems.Clear();
            FileTypeStats.Clear();
            TopFiles.Clear();
            Log("Collections cleared, updating drive summary...");
            UpdateDriveSummary(path);

            try
            {
                Log("disk_scan(" + path + ", 0, 0)");
                // The handle is stored in the field so CancelScan, stats and export can reach it;
                // a negative value means the native scan did not start.
                _currentScanId = DiskInterop.disk_scan(path, 0, 0);
                Log($"disk_scan returned scanId={_currentScanId}");
                if (_currentScanId < 0)
                {
                    StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_FailedToStart);
                    IsScanning = false;
                    ScanProgressVisibility = Visibility.Collapsed;
                    return;
                }

                int status = 0;
                // Statuses 0 and 1 keep polling and any value of 2 or more, or below 0, ends the
                // loop. Each pass shows the elapsed time, e.g. "(3.2s)". Cancellation normally
                // surfaces as OperationCanceledException from the delay, handled in the catch
                // below.
                while (!_pollCts.IsCancellationRequested)
                {
                    status = DiskInterop.disk_scan_status(_currentScanId);
                    if (status >= 2 || status < 0)
                    {
                        Log($"disk_scan_status={status} (done/error)");
                        break;
                    }
                    var sb2 = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ScanningPathProgress), path);
                    ScanStatusText = sb2 + $" ({_scanStopwatch.Elapsed.TotalSeconds:F1}s)";
                    await Task.Delay(100, _pollCts.Token);
                }

                _scanStopwatch.Stop();

                // Status 2 is the normal end of the loop. Status 1 only reaches here when the loop
                // ends through its cancellation check right after a status-1 poll; its result is
                // then read the same way.
                if (status == 1 || status == 2)
                {
                    Log("Getting scan result...");
                    var resultPtr = DiskInterop.disk_scan_result(_currentScanId);
                    var json = DiskInterop.PtrToString(resultPtr);
                    // Logs at most 2000 characters; Math.Min keeps Substring within range for
                    // shorter results, and a null result logs a length of 0.
                    Log($"disk_scan_result: {json?.Length ?? 0} chars: {json?.Substring(0, Math.Min(json?.Length ?? 0, 2000))}");

                    if (!string.IsNullOrEmpty(json))
                    {
                        Log("Parsing JSON tree...");
                        // ParseScanResult never returns null: invalid JSON gives an empty
                        // directory node at the scanned path, so the counts below can be read
                        // safely.
                        _rootScanNode = ParseScanResult(json, path);
                        _currentNode = _rootScanNode;
                        Log($"Parsed: files={_rootScanNode.FileCount}, dirs={_rootScanNode.FolderCount}, size={_rootScanNode.Size}, children={_rootScanNode.Children.Count}");

                        ScanDurationDisplay = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ScanDuration), _scanStopwatch.Elapsed.TotalSeconds.ToString("F1"));
                        // N0 adds group separators for the current culture, e.g. 12345 shows as
                        // "12,345" in English.
                        TotalFilesDisplay = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_FilesAndFolders), _rootScanNode.FileCount.ToString("N0"), _rootScanNode.FolderCount.ToString("N0"));
                        StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ScanComplete), path);
                        ScanStatusText = "";

                        // Build top files and file type stats from the native DLL directly
                        var extJson = DiskInterop.PtrToString(DiskInterop.disk_get_extensions(_currentScanId));
                        Log($"disk_get_extensions: {extJson?.Length ?? 0} chars: {extJson?.Substring(0, Math.Min(extJson?.Length ?? 0, 1000))}");
                        // Asks the native side for the 20 largest files of this scan.
                        var topJson = DiskInterop.PtrToString(
                            DiskInterop.disk_get_top(_currentScanId, 20));
                        Log($"disk_get_top: {topJson?.Length ?? 0} chars: {topJson?.Substring(0, Math.Min(topJson?.Length ?? 0, 1000))}");
                        Log("Calling BuildTopFilesFromJson...");
                        BuildTopFilesFromJson(topJson);
                        Log("BuildTopFilesFromJson done");
                        Log("Calling BuildFileTypeStatsFromDll...");
                        // Reads extension statistics from the still-open handle.
                        BuildFileTypeStatsFromDll();
                        Log($"FileTypeStats count: {FileTypeStats.Count}");

                        Log("Calling DisplayCurrentNode...");
                        // Fills the list only after the stats are built; the treemap is asked for
                        // data as well when it is the active view.
                        DisplayCurrentNode();
                        Log("DisplayCurrentNode done");
                        if (_showTreemap && _currentNode != null)
                        {
                            TreemapDataRequested?.Invoke(_currentNode);
                        }
                        Log($"FolderItems count: {FolderItems.Count}");
                    }
                    else
                    {
                        // An empty result leaves the collections empty and only changes the status
                        // message.
                        StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_NoData);
                    }
                }
                else if (status == -2)
                {
                    // Status -2 is shown as a cancelled scan, with the time elapsed until then.
                    StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_Cancelled);
                    ScanDurationDisplay = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_CancelledAfter), _scanStopwatch.Elapsed.TotalSeconds.ToString("F1"));
                }
                else
                {
                    // Any other status is shown as a numbered scan error.
                    Log($"Scan error status={status}");
                    StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ScanErrorStatus), status);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when the poll delay is cancelled; shown like a cancelled scan.
                _scanStopwatch?.Stop();
                StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_Cancelled);
                ScanDurationDisplay = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_CancelledAfter), _scanStopwatch.Elapsed.TotalSeconds.ToString("F1"));
            }
            catch (Exception ex)
            {
                _scanStopwatch?.Stop();
                Log($"Scan exception: {ex}");
                Log($"ScanPathAsync EXCEPTION: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
                StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ScanError), ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed start, so the
                // busy state and progress indicator always reset.
                IsScanning = false;
                ScanProgressVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Files and null are ignored. The current node is pushed so NavigateUp can return to it,
        /// and the search text is cleared because DisplayCurrentNode lists every child anyway.
        /// </summary>
        public void NavigateToNode(ScanNode node)
        {
            if (node == null || !node.IsDirectory) return;
            _navigationStack.Push(_currentNode);
            _currentNode = node;
            CurrentPathDisplay = node.Path;
            SearchText = "";
            DisplayCurrentNode();
            if (_showTreemap)
            {
                TreemapDataRequested?.Invoke(_currentNode);
            }
        }

        public void OnSearchTextChanged(Microsoft.UI.Xaml.Controls.AutoSuggestBox sender, Microsoft.UI.Xaml.Controls.AutoSuggestBoxTextChangedEventArgs args)
        {
            // Only typing filters; programmatic changes, such as NavigateToNode clearing
            // SearchText, do not trigger a filter pass.
            if (args.Reason == Microsoft.UI.Xaml.Controls.AutoSuggestionBoxTextChangeReason.UserInput)
                ApplySearchFilter();
        }

        public void OnSearchSubmitted(Microsoft.UI.Xaml.Controls.AutoSuggestBox sender, Microsoft.UI.Xaml.Controls.AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            ApplySearchFilter();
        }

        /// <summary>
        /// Rebuilds the list from the current node's children in the chosen size order, keeping
        /// names that contain the trimmed text in any letter case; an empty filter keeps all.
        /// Percentages are against the current node's size, e.g. 250 of 1000 gives 25; a zero-size
        /// node gives 0 for every child.
        /// </summary>
        private void ApplySearchFilter()
        {
            if (_currentNode == null) return;
            FolderItems.Clear();
            var filter = SearchText?.Trim() ?? "";
            foreach (var node in _sortDescending
                ? _currentNode.Children.OrderByDescending(c => c.Size)
                : _currentNode.Children.OrderBy(c => c.Size))
            {
                if (!string.IsNullOrEmpty(filter) &&
                    !node.Name.Contains(filter, StringComparison.OrdinalIgnoreCase))
                    continue;
                FolderItems.Add(new DiskFolderItem
                {
                    Name = node.Name,
                    FullPath = node.Path,
                    Size = node.Size,
                    Percentage = _currentNode.Size > 0 ? (node.Size / (double)_currentNode.Size) * 100 : 0,
                    IsDirectory = node.IsDirectory,
                    FileCount = node.FileCount,
                    FolderCount = node.FolderCount
                });
            }
        }

        /// <summary>
        /// Called after a file is deleted via the DLL. Updates the display without re-scanning.
        /// </summary>
        public void RefreshAfterDelete(string deletedPath)
        {
            // Removes the path from the tree, reducing every ancestor's size, then from the
            // largest-files list and the visible list. Paths are matched ignoring case. Only these
            // three places are updated; file counts and FileTypeStats are not touched.
            Log("RefreshAfterDelete: " + deletedPath);
            if (_rootScanNode != null)
                RemoveScanNode(_rootScanNode, deletedPath);
            // Update TopFiles - remove deleted file
            for (int i = TopFiles.Count - 1; i >= 0; i--)
            {
                if (TopFiles[i].FullPath.Equals(deletedPath, StringComparison.OrdinalIgnoreCase))
                    TopFiles.RemoveAt(i);
            }
            // Update FolderItems - if deleted from current dir, refresh
            for (int i = FolderItems.Count - 1; i >= 0; i--)
            {
                if (FolderItems[i].FullPath.Equals(deletedPath, StringComparison.OrdinalIgnoreCase))
                    FolderItems.RemoveAt(i);
            }
        }

        /// <summary>
        /// Depth-first search that removes the first child whose path matches, ignoring case, and
        /// returns its size, or -1 when nothing matches. Each directory on the way back subtracts
        /// that size: root 1000, folder A 600 and file 200 inside A give A 400, root 800 and a
        /// return of 200. A removed item of size 0 returns 0, which still counts as found.
        /// </summary>
        private static long RemoveScanNode(ScanNode parent, string path)
        {
            var match = parent.Children.FirstOrDefault(c => string.Equals(c.Path, path, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                parent.Children.Remove(match);
                parent.Size -= match.Size;
                return match.Size;
            }
            foreach (var child in parent.Children)
            {
                if (!child.IsDirectory) continue;
                var removed = RemoveScanNode(child, path);
                if (removed >= 0)
                {
                    parent.Size -= removed;
                    return removed;
                }
            }
            return -1;
        }

        /// <summary>
        /// The JsonDocument is disposed here, so ParseNode copies every value into plain ScanNode
        /// objects. Any parse error falls back to an empty directory node named after the root
        /// path.
        /// </summary>
        private ScanNode ParseScanResult(string json, string rootPath)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                return ParseNode(root, rootPath);
            }
            catch
            {
                return new ScanNode { Path = rootPath, Name = rootPath, IsDirectory = true };
            }
        }

        /// <summary>
        /// Accepts per-node keys "size" and "files", falling back to the root keys "total_size" and
        /// "total_files"; a missing "is_dir" counts as a directory. The path is the parent path
        /// combined with the name, e.g. C:\Data and logs give C:\Data\logs, unless a non-empty
        /// "path" overrides it. A node without a name takes the parent path as both path and name,
        /// which is how the root gets the scanned path. Children are built recursively from this
        /// node's path.
        /// </summary>
        private ScanNode ParseNode(JsonElement el, string parentPath)
        {
            var name = el.TryGetProperty("name", out var nEl) ? nEl.GetString() ?? "" : "";
            var path = string.IsNullOrEmpty(name) ? parentPath : Path.Combine(parentPath, name);
            var size = el.TryGetProperty("size", out var szEl) ? szEl.GetInt64()
                : el.TryGetProperty("total_size", out var tsEl) ? tsEl.GetInt64() : 0;
            var files = el.TryGetProperty("files", out var flEl) ? flEl.GetInt32()
                : el.TryGetProperty("total_files", out var tfEl) ? tfEl.GetInt32() : 0;
            var isDir = el.TryGetProperty("is_dir", out var idEl) ? idEl.GetBoolean() : true;
            var dirs = el.TryGetProperty("total_dirs", out var dEl) ? dEl.GetInt32() : 0;
            if (el.TryGetProperty("path", out var pEl) && !string.IsNullOrEmpty(pEl.GetString()))
                path = pEl.GetString();

            var node = new ScanNode
            {
                Path = path,
                Name = string.IsNullOrEmpty(name) ? parentPath : name,
                Size = size,
                FileCount = files,
                FolderCount = dirs,
                IsDirectory = isDir
            };

            if (el.TryGetProperty("children", out var children) && children.ValueKind == JsonValueKind.Array)
            {
                foreach (var child in children.EnumerateArray())
                {
                    node.Children.Add(ParseNode(child, path));
                }
            }

            return node;
        }

        /// <summary>
        /// Expects a JSON array of objects with "path" and "size"; a missing path becomes "?". A
        /// parse error is logged and leaves whatever items were added before it.
        /// </summary>
        private void BuildTopFilesFromJson(string topJson)
        {
            TopFiles.Clear();
            if (string.IsNullOrEmpty(topJson)) return;
            try
            {
                using var doc = JsonDocument.Parse(topJson);
                foreach (var item in doc.RootElement.EnumerateArray())
                {
                    var path = item.TryGetProperty("path", out var p) ? p.GetString() : "?";
                    var size = item.TryGetProperty("size", out var s) ? s.GetInt64() : 0;
                    TopFiles.Add(new TopFileItem
                    {
                        FullPath = path,
                        FileName = Path.GetFileName(path),
                        Size = size
                    });
                }
                Log($"TopFiles parsed: {TopFiles.Count} items");
            }
            catch (Exception ex)
            {
                Log("TopFiles parse error: " + ex.Message);
            }
        }

        /// <summary>
        /// Needs a live scan handle. It reads every extension entry, with "other" for a missing
        /// name, and sums their sizes. It then adds them largest first with a percent of that sum:
        /// sizes 600, 300 and 100 give 60%, 30% and 10%, coloured by rank. A zero or negative sum
        /// adds nothing, and errors are swallowed.
        /// </summary>
        private void BuildFileTypeStatsFromDll()
        {
            if (_currentScanId < 0) return;
            FileTypeStats.Clear();
            // Call the native DLL directly
            var extJson = DiskInterop.PtrToString(DiskInterop.disk_get_extensions(_currentScanId));
            if (string.IsNullOrEmpty(extJson)) return;
            try
            {
                using var doc = JsonDocument.Parse(extJson);
                if (doc.RootElement.ValueKind != JsonValueKind.Array) return;
                long total = 0;
                var items = new System.Collections.Generic.List<(string ext, long size, int count)>();
                foreach (var item in doc.RootElement.EnumerateArray())
                {
                    var ext = item.TryGetProperty("ext", out var e) ? e.GetString() ?? "other" : "other";
                    var size = item.TryGetProperty("total_size", out var s) ? s.GetInt64() : 0;
                    var cnt = item.TryGetProperty("count", out var c) ? c.GetInt32() : 0;
                    items.Add((ext, size, cnt));
                    total += size;
                }
                if (total <= 0) return;
                int ci = 0;
                foreach (var (category, size, count) in items.OrderByDescending(x => x.size))
                {
                    FileTypeStats.Add(new FileTypeStat
                    {
                        Category = category,
                        TotalSize = size,
                        FileCount = count,
                        Percent = (size / (double)total) * 100,
                        ColorHex = CategoryColorHexes[ci % CategoryColorHexes.Length]
                    });
                    ci++;
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the list from every child of the current node, ignoring SearchText, and updates
        /// the shown path. A zero or negative folder size is replaced by 1 to avoid division by
        /// zero, so children of an empty folder show 0%. LINQ ordering is stable, so equal sizes
        /// keep their JSON order.
        /// </summary>
        private void DisplayCurrentNode()
        {
            if (_currentNode == null) return;

            FolderItems.Clear();
            CurrentPathDisplay = _currentNode.Path;

            var denominator = _currentNode.Size;
            if (denominator <= 0) denominator = 1;

            var children = _sortDescending
                ? _currentNode.Children.OrderByDescending(c => c.Size).ToList()
                : _currentNode.Children.OrderBy(c => c.Size).ToList();

            foreach (var node in children)
            {
                FolderItems.Add(new DiskFolderItem
                {
                    Name = node.Name,
                    FullPath = node.Path,
                    Size = node.Size,
                    Percentage = (node.Size / (double)denominator) * 100,
                    IsDirectory = node.IsDirectory,
                    FileCount = node.FileCount,
                    FolderCount = node.FolderCount
                });
            }
        }

        /// <summary>
        /// Finds the selected folder among the current node's children by exact, case-sensitive
        /// path and drills into it, pushing the current node so NavigateUp can return.
        /// </summary>
        public void OnItemDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            if (SelectedFolderItem != null && SelectedFolderItem.IsDirectory)
            {
                var targetPath = SelectedFolderItem.FullPath;
                var node = _currentNode?.Children?.FirstOrDefault(c => c.Path == targetPath && c.IsDirectory);
                if (node != null)
                {
                    _navigationStack.Push(_currentNode);
                    _currentNode = node;
                    DisplayCurrentNode();
                }
            }
        }

        /// <summary>
        /// Does nothing at the top of the navigation history, which is empty right after every
        /// scan.
        /// </summary>
        private void NavigateUp()
        {
            if (_navigationStack.Count > 0)
            {
                _currentNode = _navigationStack.Pop();
                DisplayCurrentNode();
            }
        }

        /// <summary>
        /// Flips the order and rebuilds through DisplayCurrentNode, which lists every child
        /// regardless of the search text.
        /// </summary>
        private void ToggleSortOrder()
        {
            _sortDescending = !_sortDescending;
            DisplayCurrentNode();
        }

        /// <summary>
        /// Stops the polling loop through the token and asks the native side to stop the scan; the
        /// handle stays open and is freed when the next scan starts.
        /// </summary>
        private void CancelScan()
        {
            _pollCts?.Cancel();
            if (_currentScanId >= 0)
            {
                DiskInterop.disk_scan_cancel(_currentScanId);
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Needs a parsed tree. It writes a plain-text report with the scan summary, the 20 largest
        /// files fetched again from the open handle when one exists, and the extension stats
        /// already in FileTypeStats. The suggested file name carries a timestamp in yyyyMMdd_HHmmss
        /// form, and any error is shown in the status text.
        /// </summary>
        private async Task ExportReportAsync()
        {
            if (_rootScanNode == null)
            {
                StatusText = XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_NoExportData);
                return;
            }

            try
            {
                var picker = new Windows.Storage.Pickers.FileSavePicker();
                picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;
                picker.FileTypeChoices.Add(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_TextFile),
                    new[] { ".txt" });
                picker.SuggestedFileName = $"DiskAnalysis_{DateTime.Now:yyyyMMdd_HHmmss}";

                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

                var file = await picker.PickSaveFileAsync();
                if (file != null)
                {
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine($"{XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ReportTitle)} — {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    sb.AppendLine($"Path: {ScannedPathDisplay}");
                    sb.AppendLine($"Duration: {ScanDurationDisplay}");
                    sb.AppendLine($"Files: {TotalFilesDisplay}");
                    sb.AppendLine();

                    if (_currentScanId >= 0)
                    {
                        var topJson = DiskInterop.PtrToString(
                            DiskInterop.disk_get_top(_currentScanId, 20));
                        if (!string.IsNullOrEmpty(topJson))
                        {
                            sb.AppendLine($"=== {XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_TopFiles)} ===");
                            try
                            {
                                using var doc = JsonDocument.Parse(topJson);
                                foreach (var item in doc.RootElement.EnumerateArray())
                                {
                                    var path = item.TryGetProperty("path", out var p) ? p.GetString() : "?";
                                    var size = item.TryGetProperty("size", out var s) ? s.GetInt64() : 0;
                                    // Sizes are right-aligned in 12 characters so the paths line
                                    // up in a column.
                                    sb.AppendLine($"  {DiskFolderItem.FormatBytes(size),12}  {path}");
                                }
                            }
                            catch { }
                            sb.AppendLine();
                        }
                    }

                    sb.AppendLine($"=== {XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_FileTypeDist)} ===");
                    foreach (var stat in FileTypeStats)
                    {
                        // Category is left-aligned and size right-aligned, each 12 characters
                        // wide, so the columns line up.
                        sb.AppendLine($"  {stat.Category,-12} {stat.SizeDisplay,12} ({stat.PercentDisplay}) — {stat.FileCount:N0} files");
                    }

                    // WriteTextAsync replaces the whole content of the chosen file with the
                    // report.
                    await Windows.Storage.FileIO.WriteTextAsync(file, sb.ToString());
                    StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ReportSaved), file.Path);
                }
            }
            catch (Exception ex)
            {
                StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastDiskAnalyzer_ExportError), ex.Message);
            }
        }

        #endregion
    }
}
