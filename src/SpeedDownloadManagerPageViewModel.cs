/*
 * Manages a list of downloads (HTTP, HTTPS, FTP, magnet links and local .torrent files) on top of
 * a native aria2 engine reached through Aria2Interop, and exposes the list, commands and summary
 * text for binding. New downloads go through StartDownloadAsync, which inserts a Queued item,
 * initializes the engine lazily under _engineLock, hands the URL to the engine and stores the
 * returned id in the item's Aria2Id. A background pump task drives the engine and copies status
 * and progress into each active item, and exits after twenty consecutive idle passes until a start
 * or resume launches it again. A 500 ms stats timer folds the items into the summary strings,
 * while pause, resume, retry, cancel and removal act on items and the engine directly. An optional
 * TCP debug listener accepts LIST and download commands as text and broadcasts JSON replies.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace WhisperUI
{
    [Singleton]
    public class SpeedDownloadManagerPageViewModel : bosxixi.Toolkit14.ViewModelBase
    {
        /// <summary>
        /// Used when a UI dispatcher exists; its ticks run UpdateStats on the UI thread.
        /// </summary>
        private DispatcherTimer? _statsTimer;
        /// <summary>
        /// Fallback for hosts without a dispatcher; it fires on a thread-pool thread and marshals
        /// UpdateStats to the UI through IOC.RunAtUI.
        /// </summary>
        private Timer? _statsTimerWithoutUI;
        /// <summary>
        /// Guards the two engine flags and _pumpTask, so concurrent starts initialize the engine
        /// once and launch at most one pump.
        /// </summary>
        private readonly object _engineLock = new();
        /// <summary>
        /// Taken whenever Downloads is copied or changed off the pump, so background snapshots
        /// don't enumerate the list while the UI thread inserts or removes items.
        /// </summary>
        private readonly object _downloadsLock = new();
        /// <summary>
        /// Once set, EnsureEngine returns true without calling into the native library again.
        /// </summary>
        private bool _engineInitialized;
        /// <summary>
        /// Sticky failure flag: after one failed init every later EnsureEngine call returns false
        /// with no retry, so new downloads fail at once for the rest of the session.
        /// </summary>
        private bool _engineInitFailed;
        /// <summary>
        /// The running pump loop; a completed task means the loop hit its idle limit or threw, and
        /// EnsurePumpRunning replaces it.
        /// </summary>
        private System.Threading.Tasks.Task? _pumpTask;

        /// <summary>
        /// Appends a timestamped line to a log file in local application data; called from UI and
        /// background threads alike, and any I/O error is swallowed so logging can never break the
        /// caller.
        /// </summary>
        internal static void Log(string msg)
        {
            try
            {
                var logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "speeddownloadmanager-debug.log");
                System.IO.File.AppendAllText(logPath, $"{DateTime.Now:HH:mm:ss.fff} {msg}{Environment.NewLine}");
            }
            catch { }
        }

        private DebugTcpServer? _debugTcpServer;

        /// <summary>
        /// Does nothing unless the TCP debug setting is on. Each received message is handled on the
        /// thread pool, and replies go out through BroadcastEvent rather than back to one sender.
        /// </summary>
        public void StartTcpDebugServer()
        {
            try
            {
                if (AppGlobalSettings.IsDebuggerTcpEnabled)
                {
                    _debugTcpServer = new DebugTcpServer(
                        19222,
                        (string msg) =>
                        {
                            // A null message becomes an empty string, which matches no command and
                            // draws the "unknown command" reply.
                            var cmd = (msg ?? "").Trim();
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    // LIST builds its JSON by hand from a snapshot copied under
                                    // _downloadsLock, so inserts on the UI thread can't invalidate
                                    // the enumeration.
                                    if (string.Equals(cmd, "LIST", StringComparison.OrdinalIgnoreCase))
                                    {
                                        var sb = new System.Text.StringBuilder();
                                        sb.Append("{\"type\":\"list\",\"downloads\":[");
                                        var first = true;
                                        SpeedDownloadItem[] items;
                                        lock (_downloadsLock)
                                            items = Downloads.ToArray();
                                        foreach (var d in items)
                                        {
                                            if (!first)
                                                sb.Append(",");
                                            first = false;
                                            // Backslashes in the file name become forward slashes
                                            // so Windows paths need no JSON escaping; status is
                                            // escaped with JsonConvert.ToString, and progress uses
                                            // invariant culture so 42.5 is never written as 42,5.
                                            sb.Append($"{{\"file\":\"{(d.FileName ?? "").Replace("\\", "/")}\",\"status\":{Newtonsoft.Json.JsonConvert.ToString(d.StatusDisplay)},\"progress\":{d.Progress.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}");
                                        }
                                        sb.Append("]}");
                                        _debugTcpServer?.BroadcastEvent(sb.ToString());
                                    }
                                    else if (cmd.StartsWith("http", StringComparison.OrdinalIgnoreCase) || cmd.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase) || (cmd.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(cmd)))
                                    {
                                        // Reached when the text starts with http (which covers
                                        // https), starts with magnet:, or names an existing
                                        // .torrent file; this path has no duplicate check, unlike
                                        // AddDownloadAsync.
                                        Log($"TCP: starting download {cmd}");
                                        _debugTcpServer?.BroadcastEvent("{\"type\":\"info\",\"content\":\"download starting\"}");
                                        await StartDownloadAsync(cmd);
                                        // Sent once StartDownloadAsync returns, which is after the
                                        // engine accepted or rejected the URL, not when the
                                        // transfer finishes.
                                        _debugTcpServer?.BroadcastEvent("{\"type\":\"done\"}");
                                    }
                                    else
                                    {
                                        _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":\"unknown command\"}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log($"TCP handler error: {ex.Message}");
                                    // Double quotes in the message become apostrophes before JSON
                                    // escaping.
                                    _debugTcpServer?.BroadcastEvent($"{{\"type\":\"error\",\"content\":{Newtonsoft.Json.JsonConvert.ToString(ex.Message.Replace("\"", "'"))}}}");
                                }
                            });
                            // Returns at once; the command's outcome arrives later as a broadcast
                            // from the task above.
                            return 0;
                        },
                        () => Downloads.Count > 0 ? 1 : 0);
                    _debugTcpServer.Start();
                }
                Log($"TCP debug server started on 19222");
            }
            catch (Exception ex)
            {
                Log($"TCP debug server failed: {ex.Message}");
            }
        }

        // ===== Collections =====
        public System.Collections.ObjectModel.ObservableCollection<SpeedDownloadItem> Downloads { get; } = new();

        // ===== Commands =====
        public SimpleCommand AddDownloadCommand { get; }
        public SimpleCommand PasteAndDownloadCommand { get; }
        public SimpleCommand OpenTorrentFileCommand { get; }
        public SimpleCommand BrowseDownloadFolderCommand { get; }
        public SimpleCommand ResumeAllCommand { get; }
        public SimpleCommand PauseAllCommand { get; }
        public SimpleCommand CancelSelectedCommand { get; }
        public SimpleCommand RemoveCompletedCommand { get; }
        public SimpleCommand OpenDownloadFolderCommand { get; }

        // ===== Properties =====
        private string _downloadUrl = "";
        public string DownloadUrl
        {
            get => _downloadUrl;
            set
            {
                Set(nameof(DownloadUrl), ref _downloadUrl, value);
            }
        }

        private string _downloadFolder;
        public string DownloadFolder
        {
            get => _downloadFolder;
            set
            {
                Set(nameof(DownloadFolder), ref _downloadFolder, value);
            }
        }

        private int _maxConnections = 8;
        public int MaxConnections
        {
            get => _maxConnections;
            set
            {
                // Clamped to 1..16, so 0 becomes 1 and 32 becomes 16; StartDownloadAsync reads the
                // value when the item is created, so a change affects only downloads started
                // afterwards.
                Set(nameof(MaxConnections), ref _maxConnections, Math.Max(1, Math.Min(16, value)));
            }
        }

        /// <summary>
        /// CancelSelected acts only on this item.
        /// </summary>
        private SpeedDownloadItem? _selectedDownload;
        public SpeedDownloadItem? SelectedDownload
        {
            get => _selectedDownload;
            set
            {
                Set(nameof(SelectedDownload), ref _selectedDownload, value);
            }
        }

        private string _statusText = "Ready";
        public string StatusText
        {
            get => _statusText;
            set
            {
                Set(nameof(StatusText), ref _statusText, value);
            }
        }

        private string _activeDownloadsDisplay = "0 active";
        public string ActiveDownloadsDisplay
        {
            get => _activeDownloadsDisplay;
            set
            {
                Set(nameof(ActiveDownloadsDisplay), ref _activeDownloadsDisplay, value);
            }
        }

        private string _totalSpeedDisplay = "";
        public string TotalSpeedDisplay
        {
            get => _totalSpeedDisplay;
            set
            {
                Set(nameof(TotalSpeedDisplay), ref _totalSpeedDisplay, value);
            }
        }

        private string _totalDownloadedDisplay = "";
        public string TotalDownloadedDisplay
        {
            get => _totalDownloadedDisplay;
            set
            {
                Set(nameof(TotalDownloadedDisplay), ref _totalDownloadedDisplay, value);
            }
        }

        /// <summary>
        /// Collapsed right after an insert in StartDownloadAsync, and recomputed from
        /// Downloads.Count on every stats tick.
        /// </summary>
        private Visibility _emptyStateVisibility = Visibility.Visible;
        public Visibility EmptyStateVisibility
        {
            get => _emptyStateVisibility;
            set
            {
                Set(nameof(EmptyStateVisibility), ref _emptyStateVisibility, value);
            }
        }

        // ===== Constructor =====
        public SpeedDownloadManagerPageViewModel()
        {
            // Defaults to the Downloads folder under the user profile; the folder is created on
            // first download if missing.
            DownloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

            // The async handlers catch their own exceptions and report them through StatusText.
            AddDownloadCommand = new SimpleCommand(async _ => await AddDownloadAsync());
            PasteAndDownloadCommand = new SimpleCommand(async _ => await PasteAndDownloadAsync());
            OpenTorrentFileCommand = new SimpleCommand(async _ => await OpenTorrentFileAsync());
            BrowseDownloadFolderCommand = new SimpleCommand(async _ => await BrowseDownloadFolderAsync());
            ResumeAllCommand = new SimpleCommand(_ => ResumeAll());
            PauseAllCommand = new SimpleCommand(_ => PauseAll());
            CancelSelectedCommand = new SimpleCommand(_ => CancelSelected());
            RemoveCompletedCommand = new SimpleCommand(_ => RemoveCompleted());
            OpenDownloadFolderCommand = new SimpleCommand(_ => OpenDownloadFolder());

            // Started in the constructor, so summary strings refresh from construction on;
            // LoadAsync adds nothing.
            StartStatsTimer();
        }

        // ===== Engine management (aria2-backed) =====
        /// <summary>
        /// Initialize the native aria2 engine once, lazily, on first use.
        /// Returns false if the native library could not be loaded.
        /// </summary>
        private bool EnsureEngine()
        {
            // Callers run on thread-pool threads, so the lock ensures one aria2_dl_init call even
            // when several downloads start together.
            lock (_engineLock)
            {
                if (_engineInitialized) return true;
                if (_engineInitFailed) return false;
                try
                {
                    Log("calling aria2_dl_init...");
                    int rc = Aria2Interop.aria2_dl_init();
                    Log($"aria2_dl_init returned {rc}");
                    // Any nonzero return code counts as failure and sets the sticky failure flag.
                    if (rc != 0)
                    {
                        _engineInitFailed = true;
                        return false;
                    }
                    _engineInitialized = true;
                    // The version lookup serves only the log; its failure is ignored because the
                    // engine is already marked initialized.
                    try
                    {
                        var ver = Aria2Interop.PtrToStringUtf8(Aria2Interop.aria2_dl_version());
                        Log($"aria2 engine initialized, version {ver}");
                    }
                    catch { }
                    return true;
                }
                catch (Exception ex)
                {
                    Log($"aria2 init failed: {ex.GetType().Name}: {ex.Message}");
                    _engineInitFailed = true;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts (once) the background thread that pumps aria2_dl_run and syncs
        /// progress into the UI-facing SpeedDownloadItems.
        /// </summary>
        private void EnsurePumpRunning()
        {
            lock (_engineLock)
            {
                // A pump is started only if none exists or the previous one finished, for example
                // after its idle exit.
                if (_pumpTask != null && !_pumpTask.IsCompleted) return;
                _pumpTask = Task.Run(PumpLoop);
            }
        }

        private void PumpLoop()
        {
            try
            {
                int idleCount = 0;
                // Exits after 20 consecutive passes with nothing to sync; each idle pass still
                // drives the engine once and sleeps 100 ms.
                while (idleCount < 20)
                {
                    Aria2Interop.aria2_dl_run(100);
                    System.Collections.Generic.List<SpeedDownloadItem> snapshot;
                    // Only items with an engine id that are Queued, Downloading or Merging are
                    // synced; Paused, Completed, Failed and Canceled items are skipped, so their
                    // displayed speed is whatever was last set.
                    lock (_downloadsLock)
                        snapshot = Downloads.Where(d => d.Aria2Id >= 0 &&
                            (d.Status == SpeedDownloadStatus.Queued ||
                             d.Status == SpeedDownloadStatus.Downloading ||
                             d.Status == SpeedDownloadStatus.Merging)).ToList();

                    if (snapshot.Count == 0)
                    {
                        idleCount++;
                        Thread.Sleep(100);
                        continue;
                    }
                    // Any active item resets the idle counter, so the loop lives as long as
                    // something is in flight.
                    idleCount = 0;

                    foreach (var item in snapshot)
                    {
                        SyncItemFromEngine(item);
                    }
                    // The 150 ms pause between sync rounds limits how often item properties
                    // change.
                    Thread.Sleep(150);
                }
            }
            catch (Exception ex)
            {
                Log($"pump loop error: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs on the pump thread and writes item properties directly; only StatusText updates are
        /// posted to the UI thread. Status transitions are guarded so each completion or failure
        /// message is raised once per state change.
        /// </summary>
        private void SyncItemFromEngine(SpeedDownloadItem item)
        {
            try
            {
                int st = Aria2Interop.aria2_dl_get_status(item.Aria2Id);
                if (Aria2Interop.aria2_dl_get_progress(item.Aria2Id,
                        out double pct, out long speed, out long total, out long comp) == 0)
                {
                    item.Progress = pct;
                    item.SpeedBytesPerSec = speed;
                    if (total > 0) item.TotalBytes = total;
                    item.BytesReceived = comp;
                }

                // The path is re-read while the item has no path, carries the "download"
                // placeholder, or shows the [METADATA] prefix the engine uses for magnet metadata
                // fetches.
                if (string.IsNullOrEmpty(item.FilePath) || item.FileName == "download" || (item.FileName ?? "").StartsWith("[METADATA]"))
                {
                    TryResolveFilePath(item);
                }

                switch (st)
                {
                    case 0: // WAITING
                        if (item.Status != SpeedDownloadStatus.Queued && item.Status != SpeedDownloadStatus.Paused)
                            item.Status = SpeedDownloadStatus.Queued;
                        break;
                    case 1: // ACTIVE
                        // An ACTIVE entry whose bytes are all in (for example 100 MB of 100 MB at
                        // 100%) is treated as finished: the engine entry is canceled and the item
                        // marked Completed. Metadata entries are excluded because their completion
                        // is not the content.
                        if (!(item.FileName ?? "").StartsWith("[METADATA]") && item.Progress >= 100 && item.TotalBytes > 0 && item.BytesReceived >= item.TotalBytes)
                        {
                            try { Aria2Interop.aria2_dl_cancel(item.Aria2Id); } catch { }
                            item.SpeedBytesPerSec = 0;
                            TryResolveFilePath(item);  // sets real filename before triggering UI update
                            item.Status = SpeedDownloadStatus.Completed;
                            IOC.RunAtUI(() => StatusText = string.Format(
                                Extension.Translate("SpeedDM_DownloadComplete"), item.FileName));
                        }
                        else if (item.Status != SpeedDownloadStatus.Downloading)
                            item.Status = SpeedDownloadStatus.Downloading;
                        break;
                    case 2: // PAUSED
                        if (item.Status != SpeedDownloadStatus.Paused)
                            item.Status = SpeedDownloadStatus.Paused;
                        break;
                    case 3: // COMPLETE
                    case 5: // SEEDING (complete)
                        // For a metadata entry, COMPLETE means only the metadata arrived; the path
                        // is cleared and re-resolved to pick up the real file name, and the item
                        // stays Downloading.
                        if ((item.FileName ?? "").StartsWith("[METADATA]"))
                        {
                            item.FilePath = null;
                            TryResolveFilePath(item);
                            if (item.Status != SpeedDownloadStatus.Downloading)
                                item.Status = SpeedDownloadStatus.Downloading;
                        }
                        else if (item.Status != SpeedDownloadStatus.Completed)
                        {
                            item.Progress = 100;
                            item.SpeedBytesPerSec = 0;
                            TryResolveFilePath(item);  // sets real filename before triggering UI update
                            item.Status = SpeedDownloadStatus.Completed;
                            IOC.RunAtUI(() => StatusText = string.Format(
                                Extension.Translate("SpeedDM_DownloadComplete"), item.FileName));
                        }
                        break;
                    case 4: // ERROR
                        if (item.Status != SpeedDownloadStatus.Failed)
                        {
                            item.SpeedBytesPerSec = 0;
                            string err = Aria2Interop.PtrToStringUtf8(
                                Aria2Interop.aria2_dl_get_error(item.Aria2Id));
                            // An empty engine error string falls back to a generic message.
                            item.ErrorMessage = string.IsNullOrEmpty(err) ? "Download error" : err;
                            item.Status = SpeedDownloadStatus.Failed;
                            IOC.RunAtUI(() => StatusText = string.Format(
                                Extension.Translate("SpeedDM_DownloadFailed"), item.FileName, item.ErrorMessage));
                        }
                        break;
                    case -1: // REMOVED
                        // Only Downloading or Queued items become Canceled on removal; Failed or
                        // Completed states are kept.
                        if (item.Status == SpeedDownloadStatus.Downloading ||
                            item.Status == SpeedDownloadStatus.Queued)
                        {
                            item.Status = SpeedDownloadStatus.Canceled;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log($"sync error for {item.FileName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Parses the JSON array from aria2_dl_get_files to extract the first
        /// file path and update the item's FileName and FilePath.
        /// </summary>
        private void TryResolveFilePath(SpeedDownloadItem item)
        {
            // Takes the first double-quoted string in the engine's JSON text, whatever it holds.
            // For ["C:\\dl\\a.zip"] it yields C:\dl\a.zip and FileName a.zip.
            try
            {
                var json = Aria2Interop.PtrToStringUtf8(
                    Aria2Interop.aria2_dl_get_files(item.Aria2Id));
                if (string.IsNullOrEmpty(json)) return;

                var trimmed = json.Trim();
                // Text shorter than four characters, such as [], or text not starting with an
                // array bracket yields nothing and leaves the item unchanged.
                if (trimmed.Length < 4 || trimmed[0] != '[') return;

                int qidx = trimmed.IndexOf('"');
                if (qidx < 0) return;
                qidx++;

                var pathSb = new System.Text.StringBuilder();
                while (qidx < trimmed.Length)
                {
                    char c = trimmed[qidx];
                    if (c == '\\' && qidx + 1 < trimmed.Length)
                    {
                        qidx++;
                        char esc = trimmed[qidx];
                        pathSb.Append(esc switch { 'n' => '\n', 't' => '\t', _ => esc });
                    }
                    else if (c == '"') break;
                    else pathSb.Append(c);
                    qidx++;
                }

                var path = pathSb.ToString();
                // A whitespace-only path is ignored, so an earlier FilePath survives.
                if (string.IsNullOrWhiteSpace(path)) return;

                item.FilePath = path;
                var name = Path.GetFileName(path);
                if (!string.IsNullOrEmpty(name)) item.FileName = name;
            }
            catch { }
        }

        // ===== Stats Timer =====
        private void StartStatsTimer()
        {
            // A null dispatcher means no window; the fallback timer ticks on a timer thread and
            // hands UpdateStats to RunAtUI.
            if (IOC.Container.GetInstance<IDispatcherAccessor>().Dispatcher == null)
            {
                // No UI dispatcher (a host without a window): tick on a timer thread instead.
                _statsTimerWithoutUI = new Timer(_ => IOC.RunAtUI(UpdateStats), null, 500, 500);
                return;
            }
            try
            {
                _statsTimer = new DispatcherTimer();
                _statsTimer.Interval = TimeSpan.FromMilliseconds(500);
                _statsTimer.Tick += (s, e) => UpdateStats();
                _statsTimer.Start();
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread and reads Downloads without the lock. With two Downloading items
        /// at 1,000,000 and 500,000 bytes/s, the speed sum is 1,500,000 passed to FormatBytes; the
        /// downloaded total counts every item, finished or failed.
        /// </summary>
        private void UpdateStats()
        {
            try
            {
                var activeDownloads = Downloads.Where(d => d.Status == SpeedDownloadStatus.Downloading).ToList();
                long totalSpeed = activeDownloads.Sum(d => d.SpeedBytesPerSec);
                long totalDownloaded = Downloads.Sum(d => d.BytesReceived);

                ActiveDownloadsDisplay = $"{activeDownloads.Count} active";
                // The speed text is blank rather than 0 when nothing is transferring.
                TotalSpeedDisplay = totalSpeed > 0 ? SpeedDownloadItem.FormatBytes(totalSpeed) + "/s" : "";
                TotalDownloadedDisplay = $"Total: {SpeedDownloadItem.FormatBytes(totalDownloaded)}";
                EmptyStateVisibility = Downloads.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch { }
        }

        // ===== Actions =====
        private static bool IsAcceptedUrl(string url)
        {
            // Checks run in order: magnet prefix, an existing local .torrent file, then an
            // absolute http, https or ftp URI; a host and path without a scheme fails because it
            // is not an absolute URI.
            if (string.IsNullOrWhiteSpace(url)) return false;
            if (url.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase)) return true;
            if (url.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase) && File.Exists(url)) return true;
            return Uri.TryCreate(url, UriKind.Absolute, out var uriResult)
                   && (uriResult.Scheme == Uri.UriSchemeHttp
                       || uriResult.Scheme == Uri.UriSchemeHttps
                       || uriResult.Scheme == Uri.UriSchemeFtp);
        }

        /// <summary>
        /// Validates the text box before starting anything; on success the box is cleared first and
        /// then the download is queued.
        /// </summary>
        private async Task AddDownloadAsync()
        {
            var url = DownloadUrl?.Trim();
            if (string.IsNullOrEmpty(url))
            {
                StatusText = Extension.Translate("SpeedDM_PleaseEnterUrl");
                return;
            }
            if (!IsAcceptedUrl(url))
            {
                StatusText = Extension.Translate("SpeedDM_InvalidUrl");
                return;
            }

            // Only an identical URL that is Downloading or Queued blocks a new start; paused,
            // completed or failed entries with the same URL do not.
            if (Downloads.Any(d => d.Url == url && (d.Status == SpeedDownloadStatus.Downloading || d.Status == SpeedDownloadStatus.Queued)))
            {
                StatusText = Extension.Translate("SpeedDM_AlreadyDownloading");
                return;
            }

            DownloadUrl = "";
            await StartDownloadAsync(url);
        }

        /// <summary>
        /// Each clipboard line is tested on its own, so several URLs pasted together start several
        /// downloads, one after another; if none qualify the trimmed text goes into the URL box for
        /// editing.
        /// </summary>
        private async Task PasteAndDownloadAsync()
        {
            try
            {
                var dataPackage = Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
                if (dataPackage.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.Text))
                {
                    var text = await dataPackage.GetTextAsync();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        bool queued = false;
                        foreach (var line in lines)
                        {
                            var candidate = line.Trim();
                            if (IsAcceptedUrl(candidate))
                            {
                                await StartDownloadAsync(candidate);
                                queued = true;
                            }
                        }
                        if (!queued)
                        {
                            DownloadUrl = text.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                StatusText = $"Paste error: {ex.Message}";
            }
        }

        private async Task OpenTorrentFileAsync()
        {
            try
            {
                // Desktop WinUI pickers need the owner window handle set through
                // InitializeWithWindow before they are shown.
                var filepicker = new Windows.Storage.Pickers.FileOpenPicker();
                filepicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Downloads;
                filepicker.FileTypeFilter.Add(".torrent");

                var window = App.MainWindow;
                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                WinRT.Interop.InitializeWithWindow.Initialize(filepicker, hwnd);

                var files = await filepicker.PickMultipleFilesAsync();
                if (files != null && files.Count > 0)
                {
                    foreach (var file in files)
                    {
                        // Each chosen file is started in turn, awaiting each hand-off to the
                        // engine before the next.
                        await StartDownloadAsync(file.Path);
                    }
                }
            }
            catch (Exception ex)
            {
                StatusText = $"Torrent open error: {ex.Message}";
            }
        }

        /// <summary>
        /// Shared entry point for every new download. The item appears at the top of the list at
        /// once as Queued; the engine work then runs on a background thread and ends with the item
        /// Downloading with an engine id, or Failed.
        /// </summary>
        private async Task StartDownloadAsync(string url)
        {
            var item = new SpeedDownloadItem
            {
                Url = url,
                FileName = GetFileNameFromUrl(url),
                MaxConnections = MaxConnections,
                Status = SpeedDownloadStatus.Queued
            };

            IOC.RunAtUI(() =>
            {
                lock (_downloadsLock)
                    Downloads.Insert(0, item);
                EmptyStateVisibility = Visibility.Collapsed;
            });

            StatusText = string.Format(Extension.Translate("SpeedDM_StartingDownload"), item.FileName);

            // Folder and connection count are captured now, so later edits to the properties don't
            // affect this download.
            var folder = DownloadFolder;
            var connections = MaxConnections;

            // Engine boot and queuing run on a background thread so the UI stays responsive.
            await Task.Run(() =>
            {
                try
                {
                    // On engine failure the item keeps Aria2Id unset, so the pump never picks it
                    // up.
                    if (!EnsureEngine())
                    {
                        item.Status = SpeedDownloadStatus.Failed;
                        item.ErrorMessage = "Download engine failed to initialize";
                        IOC.RunAtUI(() => StatusText = string.Format(
                            Extension.Translate("SpeedDM_DownloadFailed"), item.FileName, item.ErrorMessage));
                        return;
                    }

                    // A failure to create the folder is ignored here and surfaces as an engine
                    // error or rejection instead.
                    try { Directory.CreateDirectory(folder); } catch { }

                    int gid;
                    if (url.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase))
                    {
                        gid = Aria2Interop.aria2_dl_add_magnet(url, folder);
                    }
                    else if (url.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase) && File.Exists(url))
                    {
                        gid = Aria2Interop.aria2_dl_add_torrent(url, folder);
                    }
                    else
                    {
                        // The "download" placeholder becomes an empty name so the engine chooses
                        // one; otherwise the name is sanitized and made unique, so an existing
                        // a.zip turns the new name into a (1).zip.
                        string sanitized = item.FileName == "download" ? "" : SanitizeFileName(item.FileName);
                        if (!string.IsNullOrEmpty(sanitized))
                        {
                            var unique = GetUniqueFilePath(Path.Combine(folder, sanitized));
                            sanitized = Path.GetFileName(unique);
                        }
                        gid = Aria2Interop.aria2_dl_add_uri(url, folder, sanitized ?? "", connections);
                        if (!string.IsNullOrEmpty(sanitized))
                        {
                            // The item's name and path are updated only after the engine has the
                            // request.
                            item.FileName = sanitized;
                            item.FilePath = Path.Combine(folder, sanitized);
                        }
                    }

                    // A negative id means the engine rejected the request.
                    if (gid < 0)
                    {
                        item.Status = SpeedDownloadStatus.Failed;
                        item.ErrorMessage = "Engine rejected the URL";
                        IOC.RunAtUI(() => StatusText = string.Format(
                            Extension.Translate("SpeedDM_DownloadFailed"), item.FileName, item.ErrorMessage));
                        return;
                    }

                    // The id is set before the status so the pump's next snapshot includes this
                    // item; EnsurePumpRunning restarts the pump if it had idled out.
                    item.Aria2Id = gid;
                    item.StartTime = DateTime.Now;
                    item.Status = SpeedDownloadStatus.Downloading;
                    EnsurePumpRunning();
                }
                catch (Exception ex)
                {
                    item.Status = SpeedDownloadStatus.Failed;
                    item.ErrorMessage = ex.Message;
                    IOC.RunAtUI(() => StatusText = string.Format(
                        Extension.Translate("SpeedDM_DownloadFailed"), item.FileName, ex.Message));
                }
            });
        }

        /// <summary>
        /// Pause and resume change the item only when the engine call returns 0; otherwise nothing
        /// changes and no message is shown.
        /// </summary>
        public void TogglePauseResumeItem(SpeedDownloadItem item)
        {
            if (item.Status == SpeedDownloadStatus.Downloading)
            {
                if (item.Aria2Id >= 0 && Aria2Interop.aria2_dl_pause(item.Aria2Id) == 0)
                {
                    item.Status = SpeedDownloadStatus.Paused;
                    // Speed is zeroed by hand because the pump skips paused items and would leave
                    // the last value showing.
                    item.SpeedBytesPerSec = 0;
                    StatusText = string.Format(Extension.Translate("SpeedDM_Paused"), item.FileName);
                }
            }
            else if (item.Status == SpeedDownloadStatus.Paused)
            {
                if (item.Aria2Id >= 0 && Aria2Interop.aria2_dl_resume(item.Aria2Id) == 0)
                {
                    item.Status = SpeedDownloadStatus.Downloading;
                    StatusText = string.Format(Extension.Translate("SpeedDM_Resumed"), item.FileName);
                    // The pump may have idled out while this item was paused, so it is restarted.
                    EnsurePumpRunning();
                }
            }
            else if (item.Status == SpeedDownloadStatus.Failed ||
                     item.Status == SpeedDownloadStatus.Canceled)
            {
                // Retry: queue as a fresh download
                item.Aria2Id = -1;
                // Progress fields are reset before the new engine request, while TotalBytes and
                // FilePath keep their old values until the pump overwrites them.
                item.BytesReceived = 0;
                item.Progress = 0;
                item.ErrorMessage = null;
                item.Status = SpeedDownloadStatus.Queued;

                var url = item.Url;
                _ = Task.Run(() =>
                {
                    try
                    {
                        if (!EnsureEngine())
                        {
                            item.Status = SpeedDownloadStatus.Failed;
                            item.ErrorMessage = "Download engine failed to initialize";
                            return;
                        }
                        int gid;
                        if (url.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase))
                        {
                            // Unlike StartDownloadAsync, this path reads DownloadFolder when the
                            // task runs, reuses the stored file name without the unique-name step,
                            // and reports failures only on the item, not in StatusText.
                            gid = Aria2Interop.aria2_dl_add_magnet(url, DownloadFolder);
                        }
                        else if (url.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase) && File.Exists(url))
                        {
                            gid = Aria2Interop.aria2_dl_add_torrent(url, DownloadFolder);
                        }
                        else
                        {
                            gid = Aria2Interop.aria2_dl_add_uri(url, DownloadFolder,
                                item.FileName == "download" ? "" : item.FileName, item.MaxConnections);
                        }
                        if (gid < 0)
                        {
                            item.Status = SpeedDownloadStatus.Failed;
                            item.ErrorMessage = "Engine rejected the URL";
                            return;
                        }
                        item.Aria2Id = gid;
                        item.StartTime = DateTime.Now;
                        item.Status = SpeedDownloadStatus.Downloading;
                        EnsurePumpRunning();
                    }
                    catch (Exception ex)
                    {
                        item.Status = SpeedDownloadStatus.Failed;
                        item.ErrorMessage = ex.Message;
                    }
                });
            }
        }

        /// <summary>
        /// The engine entry is canceled first, then the item is marked Canceled; because the status
        /// is already Canceled when cleanup runs, the data file is deleted along with its control
        /// file.
        /// </summary>
        public void CancelItem(SpeedDownloadItem item)
        {
            try
            {
                if (item.Aria2Id >= 0)
                {
                    try { Aria2Interop.aria2_dl_cancel(item.Aria2Id); } catch { }
                }
                item.Status = SpeedDownloadStatus.Canceled;
                item.SpeedBytesPerSec = 0;
                StatusText = string.Format(Extension.Translate("SpeedDM_DownloadCanceled"), item.FileName);

                // Clean up partial files
                CleanupPartialFiles(item);
            }
            catch { }
        }

        /// <summary>
        /// Deletes the .aria2 control file beside the data file, and the data file unless the item
        /// is Completed; nothing is touched while FilePath is still empty.
        /// </summary>
        private void CleanupPartialFiles(SpeedDownloadItem item)
        {
            try
            {
                if (!string.IsNullOrEmpty(item.FilePath))
                {
                    var aria2File = item.FilePath + ".aria2";
                    if (File.Exists(aria2File)) File.Delete(aria2File);
                    if (File.Exists(item.FilePath) && item.Status != SpeedDownloadStatus.Completed)
                        File.Delete(item.FilePath);
                }
            }
            catch { }
        }

        private void ResumeAll()
        {
            // The filter is materialized first so that each toggle's status change can't affect
            // which items are visited.
            foreach (var item in Downloads.Where(d => d.Status == SpeedDownloadStatus.Paused).ToList())
            {
                TogglePauseResumeItem(item);
            }
        }

        private void PauseAll()
        {
            // Each item goes through the single-item toggle, so items whose engine call fails stay
            // Downloading.
            foreach (var item in Downloads.Where(d => d.Status == SpeedDownloadStatus.Downloading).ToList())
            {
                TogglePauseResumeItem(item);
            }
        }

        private void CancelSelected()
        {
            // Completed, Failed and Canceled selections are ignored, so this command never deletes
            // a finished file.
            if (SelectedDownload != null &&
                (SelectedDownload.Status == SpeedDownloadStatus.Downloading ||
                 SelectedDownload.Status == SpeedDownloadStatus.Paused ||
                 SelectedDownload.Status == SpeedDownloadStatus.Queued))
            {
                CancelItem(SelectedDownload);
            }
        }

        private void RemoveCompleted()
        {
            // Removes finished, canceled and failed entries from the list only; files on disk are
            // left in place.
            var toRemove = Downloads.Where(d =>
                d.Status == SpeedDownloadStatus.Completed ||
                d.Status == SpeedDownloadStatus.Canceled ||
                d.Status == SpeedDownloadStatus.Failed).ToList();

            foreach (var item in toRemove)
            {
                // Each removal takes the lock so the pump and TCP snapshots never copy a list
                // mid-change.
                lock (_downloadsLock)
                    Downloads.Remove(item);
            }
            StatusText = $"Removed {toRemove.Count} items";
        }

        private void OpenDownloadFolder()
        {
            try
            {
                if (Directory.Exists(DownloadFolder))
                {
                    // Shell execution of a folder path opens it in the default file manager; a
                    // missing folder or launch error does nothing.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = DownloadFolder,
                        UseShellExecute = true
                    });
                }
            }
            catch { }
        }

        private async Task BrowseDownloadFolderAsync()
        {
            try
            {
                var picker = new Windows.Storage.Pickers.FolderPicker();
                // A FolderPicker needs at least one type filter before it can be shown, hence the
                // wildcard.
                picker.FileTypeFilter.Add("*");

                var window = App.MainWindow;
                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

                var folder = await picker.PickSingleFolderAsync();
                if (folder != null)
                {
                    DownloadFolder = folder.Path;
                }
            }
            catch (Exception ex)
            {
                StatusText = $"Folder picker error: {ex.Message}";
            }
        }

        /// <summary>
        /// Returns the "download" placeholder when no name can be found; later steps check for that
        /// exact string to let the engine pick the name.
        /// </summary>
        private string GetFileNameFromUrl(string url)
        {
            try
            {
                if (url.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase))
                {
                    // Takes the first dn= parameter, for example dn=My+File.iso&tr=... gives "My
                    // File.iso" after unescaping and replacing + with spaces.
                    var nameMatch = url.IndexOf("dn=", StringComparison.OrdinalIgnoreCase);
                    if (nameMatch >= 0)
                    {
                        var rest = url.Substring(nameMatch + 3);
                        var end = rest.IndexOf('&');
                        if (end > 0) rest = rest.Substring(0, end);
                        rest = Uri.UnescapeDataString(rest).Replace('+', ' ');
                        if (!string.IsNullOrWhiteSpace(rest))
                            return SanitizeFileName(rest);
                    }
                    return "download";
                }

                // Local .torrent paths also parse here as file URIs, so C:\x\a.torrent yields
                // a.torrent.
                var uri = new Uri(url);
                var fileName = Path.GetFileName(uri.LocalPath);
                // A name without a dot is returned as is (".../latest" gives "latest"), an empty
                // one becomes "download", and dotted names are percent-unescaped, so a%20b.zip
                // becomes "a b.zip".
                if (string.IsNullOrEmpty(fileName) || !fileName.Contains('.'))
                    return string.IsNullOrEmpty(fileName) ? "download" : fileName;
                return Uri.UnescapeDataString(fileName);
            }
            catch
            {
                return "download";
            }
        }

        private string SanitizeFileName(string fileName)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            // Each run of invalid characters becomes one underscore because empty pieces are
            // dropped: a:b?c gives a_b_c and a::b gives a_b. A name made only of invalid
            // characters comes back empty.
            return string.Join("_", fileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries)).Trim();
        }

        /// <summary>
        /// Tries "name (1).ext" through "name (999).ext" in the same folder and returns the first
        /// free one; if all are taken the original path is returned unchanged.
        /// </summary>
        private string GetUniqueFilePath(string filePath)
        {
            if (!File.Exists(filePath))
                return filePath;

            var dir = Path.GetDirectoryName(filePath);
            var name = Path.GetFileNameWithoutExtension(filePath);
            var ext = Path.GetExtension(filePath);

            for (int i = 1; i < 1000; i++)
            {
                var newPath = Path.Combine(dir, $"{name} ({i}){ext}");
                if (!File.Exists(newPath))
                    return newPath;
            }
            return filePath;
        }

        /// <summary>
        /// Nothing to load: the list, commands and timer are all set up in the constructor.
        /// </summary>
        public override Task LoadAsync()
        {
            return Task.CompletedTask;
        }
    }
}
