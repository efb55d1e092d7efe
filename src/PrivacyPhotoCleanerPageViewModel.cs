/*
 * Collects JPEG and PNG photos, flags those whose metadata holds GPS or camera details, and writes
 * stripped copies next to the originals. Each photo becomes a PrivacyPhotoItem in Photos.
 * AddPhotoPath adds it on the UI thread, then ScanPhoto reads its metadata through ExifInterop on
 * a worker thread and posts the item's risk fields back via IOC.RunAtUI. RecomputeReport runs
 * after every change to the list or to an item, so the counters, headline and colors match Photos.
 * CleanAllAsync copies the list, strips each file on a worker thread and reports progress per
 * item, and an optional TCP debug server can drive these steps and receive JSON events.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WinRT.Interop;

namespace WhisperUI
{
    /// <summary>
    /// Privacy Photo Cleaner 页面的"文件条目"模型。每个导入的图片都会对应一个此对象。
    /// </summary>
    public class PrivacyPhotoItem : bosxixi.Toolkit14.ViewModelBase
    {
        private string _fileName;
        private string _riskSummary;
        private bool _hasGps;
        private bool _hasDevice;
        /// <summary>
        /// The starting glyph and grey color show until ScanPhoto or its failure handler overwrites
        /// them.
        /// </summary>
        private string _riskGlyph = "\xE9CE";
        private string _riskColorHex = "#9E9E9E"; // 默认灰
        /// <summary>
        /// RiskLabel also marks state: RecomputeReport compares it with the translated Failed text
        /// to keep failed photos out of CleanCount.
        /// </summary>
        private string _riskLabel;

        /// <summary>
        /// FilePath raises no change notification; it is set once at creation and serves as the
        /// duplicate-check key and the source path for stripping.
        /// </summary>
        public string FilePath { get; set; }
        public string FileName { get => _fileName; set => SetProperty(ref _fileName, value); }
        public string RiskSummary { get => _riskSummary; set => SetProperty(ref _riskSummary, value); }
        /// <summary>
        /// HasGps and HasDevice stay false until the scan finishes, so a photo still being scanned
        /// has no failed label yet and counts toward CleanCount.
        /// </summary>
        public bool HasGps { get => _hasGps; set => SetProperty(ref _hasGps, value); }
        public bool HasDevice { get => _hasDevice; set => SetProperty(ref _hasDevice, value); }
        public string RiskGlyph { get => _riskGlyph; set => SetProperty(ref _riskGlyph, value); }
        public string RiskColorHex { get => _riskColorHex; set => SetProperty(ref _riskColorHex, value); }
        public string RiskLabel { get => _riskLabel; set => SetProperty(ref _riskLabel, value); }
    }

    [Singleton]
    public class PrivacyPhotoCleanerPageViewModel : bosxixi.Toolkit14.ViewModelBase
    {
        public Func<XamlRoot> GetXamlRootCallback;

        public PrivacyPhotoCleanerPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            UseLocalDispather = true;
            InitCommands();
            // The debug server is created in the constructor, before LoadAsync runs, and only when
            // the global debugger setting allows it.
            TryStartDebugTcpServer();
        }

        public INavigation Navigation { get; }

        // ---------------------------------------------------------------
        // 页面绑定的状态（INotifyPropertyChanged）
        // ---------------------------------------------------------------

        int _gpsCount;
        /// <summary>
        /// The three counters do not overlap: a GPS photo counts only in GpsCount, device-only
        /// photos in DeviceCount, and the rest, minus failed ones, in CleanCount.
        /// </summary>
        public int GpsCount { get => _gpsCount; set => SetProperty(ref _gpsCount, value); }

        int _deviceCount;
        public int DeviceCount { get => _deviceCount; set => SetProperty(ref _deviceCount, value); }

        int _cleanCount;
        public int CleanCount { get => _cleanCount; set => SetProperty(ref _cleanCount, value); }

        string _riskHeadline;
        public string RiskHeadline { get => _riskHeadline; set => SetProperty(ref _riskHeadline, value); }

        string _riskHeadlineColorHex = "#43A047";
        /// <summary>风险标题颜色：无照片灰 / 无风险绿 / 中风险橙 / 高风险红。</summary>
        public string RiskHeadlineColorHex { get => _riskHeadlineColorHex; set => SetProperty(ref _riskHeadlineColorHex, value); }

        string _shieldGlyph = "\xEA18";
        public string ShieldGlyph { get => _shieldGlyph; set => SetProperty(ref _shieldGlyph, value); }

        /// <summary>集合非空。</summary>
        public bool HasPhotos => Photos.Count > 0;
        /// <summary>
        /// HasPhotos and CanClean are computed and raise no events by themselves; RecomputeReport
        /// and the IsBusy setter raise them explicitly.
        /// </summary>
        public bool CanClean => Photos.Count > 0 && !IsBusy;

        bool _anonymizeNames = true;
        public bool AnonymizeNames { get => _anonymizeNames; set => SetProperty(ref _anonymizeNames, value); }

        bool _isBusy;
        /// <summary>
        /// Setting IsBusy re-evaluates CanClean, which gates both the clean command and the CLEAN
        /// debug command during a run.
        /// </summary>
        public bool IsBusy { get => _isBusy; set { SetProperty(ref _isBusy, value); RaisePropertyChanged(nameof(CanClean)); } }

        string _statusText;
        public string StatusText { get => _statusText; set => SetProperty(ref _statusText, value); }

        double _progressValue;
        public double ProgressValue { get => _progressValue; set => SetProperty(ref _progressValue, value); }

        /// <summary>
        /// ProgressMax starts at 1, so a bound progress bar has a nonzero range until CleanAllAsync
        /// sets it to the photo count.
        /// </summary>
        double _progressMax = 1;
        public double ProgressMax { get => _progressMax; set => SetProperty(ref _progressMax, value); }

        public ObservableCollection<PrivacyPhotoItem> Photos { get; } = new ObservableCollection<PrivacyPhotoItem>();

        // ---------------------------------------------------------------
        // Commands
        // ---------------------------------------------------------------

        public SimpleCommand AddFilesCommand { get; private set; }
        public SimpleCommand ClearCommand { get; private set; }
        public SimpleCommand CleanShareCommand { get; private set; }
        public XamlCommand<PrivacyPhotoItem> RemoveItemCommand { get; private set; }

        void InitCommands()
        {
            AddFilesCommand = new SimpleCommand(async _ => await AddFilesAsync());
            // Clearing only empties the list; copies already written to Cleaned folders stay on
            // disk.
            ClearCommand = new SimpleCommand(_ =>
            {
                Photos.Clear();
                RecomputeReport();
                StatusText = LocalizationUI.PrivacyPhotoCleaner_Ready.Translate();
            });
            CleanShareCommand = new SimpleCommand(async _ => await CleanAllAsync());
            // A null item is ignored.
            RemoveItemCommand = new XamlCommand<PrivacyPhotoItem>(item =>
            {
                if (item != null)
                {
                    Photos.Remove(item);
                    RecomputeReport();
                }
            });
        }

        async Task AddFilesAsync()
        {
            try
            {
                // The picker offers only .jpg, .jpeg and .png, and AddPhotoPath still checks each
                // chosen path with ExifInterop.
                var picker = new Windows.Storage.Pickers.FileOpenPicker
                {
                    ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail,
                    SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary
                };
                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".png");

                // A desktop WinUI picker must be tied to an owner window handle before it is
                // shown; App.MainWindow supplies it.
                var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
                InitializeWithWindow.Initialize(picker, hwnd);

                var files = await picker.PickMultipleFilesAsync();
                // Cancelling the picker returns no files and leaves the list unchanged.
                if (files == null || files.Count == 0) return;
                foreach (var file in files)
                    AddPhotoPath(file.Path);
            }
            catch (Exception ex)
            {
                // Any failure from the picker or from adding is shown only as status text.
                StatusText = ex.Message;
            }
        }

        /// <summary>
        /// 把一个照片路径加入"待清理"列表，并在后台线程里扫描其隐私元数据。
        /// TCP 调试服务端也会走这里，所以可以从外部注入图片。
        /// </summary>
        public void AddPhotoPath(string path)
        {
            // Paths failing any of these checks are dropped silently, with no status message;
            // duplicates are compared case-insensitively.
            if (path.IsEmptyItems()) return;
            if (!File.Exists(path)) return;
            // 去重
            if (Photos.Any(p => string.Equals(p.FilePath, path, StringComparison.OrdinalIgnoreCase))) return;
            // 只接受 ExifInterop 支持的文件
            if (ExifInterop.exif_supported(path) != 1) return;

            // The item is added at once with a placeholder summary, so it appears in the list
            // before its metadata is read.
            var item = new PrivacyPhotoItem
            {
                FilePath = path,
                FileName = Path.GetFileName(path),
                RiskGlyph = "\xE9CE",
                RiskSummary = "..."
            };
            // This must run on the UI thread because Photos is bound to the view; HandleTcpCommand
            // reaches it through IOC.RunAtUI.
            Photos.Add(item);
            RecomputeReport();
            // Example: with three photos already listed, adding this one formats the message with
            // 4.
            StatusText = string.Format(LocalizationUI.PrivacyPhotoCleaner_PhotosLoaded.Translate(), Photos.Count);

            // The scan is not awaited; the captured item is the object ScanPhoto later updates,
            // even if it has since been removed from Photos.
            _ = Task.Run(() =>
            {
                try { ScanPhoto(item, path); }
                catch (Exception ex)
                {
                    // The exception text is flattened to one line, with backslashes turned into
                    // slashes and double quotes into single quotes, so it fits inside the
                    // hand-built JSON string, then cut to 500 characters.
                    var err = (ex.ToString() ?? "").Replace("\\", "/").Replace("\"", "'").Replace("\r", " ").Replace("\n", " ");
                    if (err.Length > 500) err = err.Substring(0, 500);
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"scanerror\",\"content\":\"" + err + "\"}");
                    // The failed state is set on the UI thread, and the Failed label set here is
                    // what excludes the photo from CleanCount.
                    IOC.RunAtUI(() =>
                    {
                        item.RiskSummary = ex.Message;
                        item.RiskGlyph = "\xE711";
                        item.RiskColorHex = "#E53935";
                        item.RiskLabel = LocalizationUI.PrivacyPhotoCleaner_Failed.Translate();
                        RecomputeReport();
                    });
                }
            });
        }

        /// <summary>
        /// Runs on a worker thread: it only calls ExifInterop and builds strings, then applies
        /// every item change in one RunAtUI callback.
        /// </summary>
        void ScanPhoto(PrivacyPhotoItem item, string path)
        {
            _debugTcpServer?.BroadcastEvent("{\"type\":\"scanstart\"}");
            var json = ExifInterop.ReadJson(path);
            // GPS presence comes from exif_has_gps rather than the JSON, so it still holds when
            // the JSON cannot be parsed.
            bool hasGps = ExifInterop.exif_has_gps(path) == 1;
            _debugTcpServer?.BroadcastEvent("{\"type\":\"scanned\",\"gps\":" + (hasGps ? 1 : 0) + "}");
            bool hasDevice = false;
            string summary;
            try
            {
                // An empty JSON result is parsed as an empty object, so every field reads as null
                // and hasDevice stays false.
                var jo = Newtonsoft.Json.Linq.JObject.Parse(json.IsEmptyItems() ? "{}" : json);
                string make = (string)jo["make"];
                string model = (string)jo["model"];
                string sw = (string)jo["software"];
                // A non-empty make, model or software value marks the photo as leaking device
                // information.
                hasDevice = !string.IsNullOrEmpty(make) || !string.IsNullOrEmpty(model) || !string.IsNullOrEmpty(sw);

                var parts = new List<string>();
                if (hasGps) parts.Add(LocalizationUI.PrivacyPhotoCleaner_LeakGps.Translate());
                if (hasDevice)
                    parts.Add(string.Format(LocalizationUI.PrivacyPhotoCleaner_LeakDevice.Translate(), (make + " " + model).Trim()));
                string dt = (string)jo["datetime"];
                if (!string.IsNullOrEmpty(dt)) parts.Add(dt);
                // Example: GPS, device "Canon EOS" and a datetime give three parts joined by a
                // spaced middle dot; no parts give the no-risk text.
                summary = parts.Count == 0 ? LocalizationUI.PrivacyPhotoCleaner_NoRisk.Translate() : string.Join("  ·  ", parts);
            }
            catch
            {
                // If parsing throws, device data counts as absent and the summary rests on the GPS
                // result alone.
                summary = hasGps ? LocalizationUI.PrivacyPhotoCleaner_LeakGps.Translate() : LocalizationUI.PrivacyPhotoCleaner_NoRisk.Translate();
            }

            IOC.RunAtUI(() =>
            {
                item.RiskSummary = summary;
                item.HasGps = hasGps;
                item.HasDevice = hasDevice;
                // GPS outranks device data: a photo with both gets the high-risk look, just as
                // RecomputeReport counts it only under GPS.
                if (hasGps)
                {
                    item.RiskGlyph = "\xE81D";
                    item.RiskColorHex = "#E53935";
                    item.RiskLabel = LocalizationUI.PrivacyPhotoCleaner_RiskHigh.Translate();
                }
                else if (hasDevice)
                {
                    item.RiskGlyph = "\xE7F8";
                    item.RiskColorHex = "#FB8C00";
                    item.RiskLabel = LocalizationUI.PrivacyPhotoCleaner_RiskMedium.Translate();
                }
                else
                {
                    item.RiskGlyph = "\xEA18";
                    item.RiskColorHex = "#43A047";
                    item.RiskLabel = LocalizationUI.PrivacyPhotoCleaner_RiskNone.Translate();
                }
                // The report is recomputed inside the UI callback so the counts include this
                // item's new flags.
                RecomputeReport();
                _debugTcpServer?.BroadcastEvent("{\"type\":\"uiupdated\",\"gps\":" + GpsCount + "}");
            });
        }

        /// <summary>
        /// Must run on the UI thread, since it enumerates Photos and sets bound properties; every
        /// caller shown reaches it through a command, LoadAsync or RunAtUI.
        /// </summary>
        void RecomputeReport()
        {
            GpsCount = Photos.Count(p => p.HasGps);
            DeviceCount = Photos.Count(p => !p.HasGps && p.HasDevice);
            // Failed photos are found by comparing translated labels, so the Failed text must
            // translate to the same string each time. Example: one GPS, one device-only, one clean
            // and one failed photo give 1, 1 and 1.
            CleanCount = Photos.Count(p => !p.HasGps && !p.HasDevice && p.RiskLabel != LocalizationUI.PrivacyPhotoCleaner_Failed.Translate());
            RaisePropertyChanged(nameof(HasPhotos));
            RaisePropertyChanged(nameof(CanClean));

            // Priority runs empty list, then any GPS photo, then any device photo, then all clean;
            // e.g. 2 GPS and 5 device photos show the GPS headline with 2.
            if (Photos.Count == 0)
            {
                RiskHeadline = LocalizationUI.PrivacyPhotoCleaner_HeroEmpty.Translate();
                RiskHeadlineColorHex = "#9E9E9E";
                ShieldGlyph = "\xEA18";
            }
            else if (GpsCount > 0)
            {
                RiskHeadline = string.Format(LocalizationUI.PrivacyPhotoCleaner_HeroGps.Translate(), GpsCount); // arg0 GPS 张数
                RiskHeadlineColorHex = "#E53935"; // 红
                ShieldGlyph = "\xEA0D";
            }
            else if (DeviceCount > 0)
            {
                RiskHeadline = string.Format(LocalizationUI.PrivacyPhotoCleaner_HeroDevice.Translate(), DeviceCount); // arg0 设备张数
                RiskHeadlineColorHex = "#FB8C00"; // 橙
                ShieldGlyph = "\xEA0D";
            }
            else
            {
                RiskHeadline = LocalizationUI.PrivacyPhotoCleaner_HeroClean.Translate();
                RiskHeadlineColorHex = "#43A047"; // 绿
                ShieldGlyph = "\xEA18";
            }
        }

        /// <summary>
        /// Uses the first four bytes of a new GUID as eight lowercase hex digits, e.g.
        /// "photo_1a2b3c4d.jpg"; ext keeps the leading dot from Path.GetExtension.
        /// </summary>
        static string AnonymousName(string ext)
        {
            var guid = BitConverter.ToString(Guid.NewGuid().ToByteArray(), 0, 4).Replace("-", "").ToLowerInvariant();
            return "photo_" + guid + ext;
        }

        async Task CleanAllAsync()
        {
            // The IsBusy check stops a second run from starting during one already under way,
            // including one from the CLEAN debug command.
            if (IsBusy || Photos.Count == 0) return;
            IsBusy = true;
            ProgressMax = Photos.Count;
            ProgressValue = 0;
            StatusText = LocalizationUI.PrivacyPhotoCleaner_Cleaning.Translate();

            // 在后台线程里逐张脱敏，写出到原图旁边的 Cleaned 文件夹。
            // 用户的原图不会被动（绝不覆盖原文件）。
            int ok = 0, failed = 0;
            string outDir = null;
            // The list and the anonymize choice are copied before the worker starts, so removals
            // or toggles during a run do not affect it.
            var items = Photos.ToList();
            bool anonymize = AnonymizeNames;
            await Task.Run(() =>
            {
                int done = 0;
                foreach (var item in items)
                {
                    string summary = null, glyph, color, label;
                    try
                    {
                        var srcDir = Path.GetDirectoryName(item.FilePath);
                        var ext = Path.GetExtension(item.FilePath);
                        // Each photo gets a Cleaned folder inside its own directory, so photos
                        // from different folders go to different output folders.
                        var destDir = Path.Combine(srcDir, "Cleaned");
                        Directory.CreateDirectory(destDir);
                        // outDir keeps only the first Cleaned folder; that one is reported and
                        // opened at the end.
                        outDir = outDir ?? destDir;
                        var newName = anonymize
                            ? AnonymousName(ext)
                            : (Path.GetFileNameWithoutExtension(item.FilePath) + ext);
                        // 防同名冲突
                        var destPath = Path.Combine(destDir, newName);
                        int idx = 0;
                        // On a name clash the loop tries up to 20 more names: anonymized mode
                        // draws a fresh random name, otherwise _1, _2 and so on are appended, e.g.
                        // "IMG.jpg" becomes "IMG_1.jpg".
                        while (File.Exists(destPath) && idx++ < 20)
                        {
                            newName = anonymize
                                ? AnonymousName(ext)
                                : (Path.GetFileNameWithoutExtension(item.FilePath) + "_" + idx + ext);
                            destPath = Path.Combine(destDir, newName);
                        }

                        // exif_strip reads the original and writes the stripped copy to destPath;
                        // a return of 0 counts as success and any other value as failure.
                        int rc = ExifInterop.exif_strip(item.FilePath, destPath, 0);
                        if (rc == 0)
                        {
                            ok++;
                            glyph = "\xEA18"; color = "#43A047"; label = LocalizationUI.PrivacyPhotoCleaner_Cleaned.Translate();
                            // Only successful items get a summary, so a failed item keeps its
                            // earlier scan summary on screen.
                            summary = newName;
                        }
                        else
                        {
                            failed++;
                            glyph = "\xE711"; color = "#E53935"; label = LocalizationUI.PrivacyPhotoCleaner_Failed.Translate();
                        }
                    }
                    catch
                    {
                        failed++;
                        glyph = "\xE711"; color = "#E53935"; label = LocalizationUI.PrivacyPhotoCleaner_Failed.Translate();
                    }

                    done++;
                    var captured = item;
                    // dd snapshots the shared done counter, so each queued UI update sets
                    // ProgressValue to its own iteration's count rather than the latest one.
                    var g = glyph; var c = color; var l = label; var dd = done;
                    var sm = summary;
                    IOC.RunAtUI(() =>
                    {
                        captured.RiskGlyph = g;
                        captured.RiskColorHex = c;
                        captured.RiskLabel = l;
                        if (sm != null)
                            captured.RiskSummary = string.Format(LocalizationUI.PrivacyPhotoCleaner_SavedAs.Translate(), sm);
                        ProgressValue = dd;
                    });
                    // The progress event is sent from the worker right after the UI update is
                    // queued, e.g. done 2 and total 5 for the second of five photos.
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"progress\",\"done\":" + dd + ",\"total\":" + items.Count + "}");
                }
            });

            // After the await, the status shows the success and failure counts; clearing IsBusy
            // next re-enables CanClean.
            StatusText = string.Format(LocalizationUI.PrivacyPhotoCleaner_CleanDone.Translate(), ok, failed);
            IsBusy = false;
            // Backslashes in the folder path become forward slashes for the JSON string; an empty
            // outdir means no folder was created.
            _debugTcpServer?.BroadcastEvent("{\"type\":\"done\",\"ok\":" + ok + ",\"failed\":" + failed + ",\"outdir\":\"" + (outDir ?? "").Replace("\\", "/") + "\"}");

            // 完成后自动打开输出文件夹（仅当全部成功且至少一张）
            if (outDir != null && failed == 0 && ok > 0)
            {
                // Launch errors are swallowed; the results are already in the status text.
                try { Windows.System.Launcher.LaunchFolderPathAsync(outDir); } catch { }
            }
        }

        public override async Task LoadAsync()
        {
            // Resets the status to Ready and refreshes the report, but keeps any photos already
            // listed.
            StatusText = LocalizationUI.PrivacyPhotoCleaner_Ready.Translate();
            RecomputeReport();
            await Task.CompletedTask;
        }

        // ---------------------------------------------------------------
        // TCP 调试服务端
        // 启用后监听 19227 端口：
        //   VERSION  返回 ExifInterop 版本
        //   REPORT   GpsCount / DeviceCount / CleanCount / 总数
        //   CLEAN    触发一次"清理"（写到原图同级 Cleaned 文件夹）
        //   其它     视作照片路径，加入列表并推送 added 事件
        // ---------------------------------------------------------------
        DebugTcpServer _debugTcpServer;

        void TryStartDebugTcpServer()
        {
            // Broadcasts elsewhere use the null-conditional operator, so a server that was never
            // created is tolerated.
            if (!AppGlobalSettings.IsDebuggerTcpEnabled) return;
            try
            {
                _debugTcpServer = new DebugTcpServer(
                    19227,
                    (msg) =>
                    {
                        // Each message is handled on a thread-pool task while the callback returns
                        // 0 at once; the second callback reports 1 while cleaning runs and 0
                        // otherwise.
                        _ = Task.Run(() => HandleTcpCommand(msg));
                        return 0;
                    },
                    () => IsBusy ? 1 : 0);
                _debugTcpServer.Start();
            }
            catch
            {
                // 调试服务端启动失败时静默退出
            }
        }

        /// <summary>
        /// Commands are matched exactly and case-sensitively after trimming; any other text is
        /// treated as a file path.
        /// </summary>
        void HandleTcpCommand(string msg)
        {
            try
            {
                msg = msg?.Trim();
                if (msg.IsEmptyItems()) return;
                if (msg == "VERSION")
                {
                    // A null version is sent as the literal text null inside quotes.
                    var v = ExifInterop.Version() ?? "null";
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"version\",\"content\":\"" + v + "\"}");
                }
                else if (msg == "REPORT")
                {
                    // Total counts all of Photos, so failed photos appear only in the total, and
                    // photos still being scanned appear under clean.
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"report\",\"gps\":" + GpsCount + ",\"device\":" + DeviceCount + ",\"clean\":" + CleanCount + ",\"total\":" + Photos.Count + "}");
                }
                else if (msg == "CLEAN")
                {
                    // CLEAN goes through the UI thread and the same CanClean gate as the button,
                    // so it does nothing while busy or with an empty list.
                    IOC.RunAtUI(() =>
                    {
                        if (CanClean)
                            CleanShareCommand.Execute(null);
                    });
                }
                else
                {
                    // 视为照片路径
                    var path = msg;
                    // AddPhotoPath runs on the UI thread because it changes the bound collection.
                    IOC.RunAtUI(() => AddPhotoPath(path));
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"added\",\"count\":" + Photos.Count + "}");
                }
            }
            catch (Exception ex)
            {
                // Only the message is sent, with backslashes and double quotes replaced so it fits
                // inside the quoted JSON value.
                var err = (ex.Message ?? "").Replace("\\", "/").Replace("\"", "'");
                _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":\"" + err + "\"}");
            }
        }
    }
}
