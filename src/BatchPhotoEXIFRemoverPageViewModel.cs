/*
 * Collects JPEG and PNG photo paths, shows a short metadata summary for each, and strips their
 * metadata through ExifInterop. Files arrive from the file picker or from debug TCP commands, and
 * each one passes through AddPhotoPath. AddPhotoPath filters and dedupes the path, adds a pending
 * card, then fills in its summary on a worker thread and applies it on the UI thread via
 * IOC.RunAtUI. CleanAllAsync snapshots the list and options, strips each file in turn on a worker
 * task, and counts each result as ok, skipped or failed. IsBusy guards against re-entry, and the
 * computed HasPhotos and CanClean need NotifyCounts after every change to Photos.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Newtonsoft.Json.Linq;
using S = System.SystemExtension;

namespace WhisperUI
{
    // ViewModel for the "Photo EXIF Remover" page.

    [Singleton]
    public class BatchPhotoEXIFRemoverPageViewModel : ViewModelBase
    {
        public ObservableCollection<ExifPhotoItem> Photos { get; } = new ObservableCollection<ExifPhotoItem>();

        /// <summary>
        /// Passed unchanged as the mode argument of exif_strip; CleanAllAsync reads it once at the
        /// start of a run, so changing it mid-run has no effect on that run.
        /// </summary>
        int _stripMode = 0;
        public int StripMode {
            get => _stripMode;
            set => Set(nameof(StripMode), ref _stripMode, value);
        }

        // Overwrite the originals instead of writing "_clean" copies.
        bool _modifyInPlace = false;
        public bool ModifyInPlace {
            get => _modifyInPlace;
            set => Set(nameof(ModifyInPlace), ref _modifyInPlace, value);
        }

        bool _isBusy = false;
        public bool IsBusy {
            get => _isBusy;
            // CanClean depends on IsBusy, so its change must be raised here as well or the clean
            // button keeps a stale enabled state.
            set { Set(nameof(IsBusy), ref _isBusy, value); RaisePropertyChanged(nameof(CanClean)); }
        }
        public bool HasPhotos => Photos.Count > 0;
        public bool CanClean => !IsBusy && Photos.Count > 0;
        /// <summary>
        /// HasPhotos and CanClean have no backing field and are derived from Photos.Count, so every
        /// path that adds or removes cards calls this to refresh the bindings.
        /// </summary>
        void NotifyCounts() { RaisePropertyChanged(nameof(HasPhotos)); RaisePropertyChanged(nameof(CanClean)); }

        string _statusText;
        public string StatusText {
            get => _statusText;
            set => Set(nameof(StatusText), ref _statusText, value);
        }

        double _progressValue = 0;
        public double ProgressValue {
            get => _progressValue;
            set => Set(nameof(ProgressValue), ref _progressValue, value);
        }

        /// <summary>
        /// Set to the photo count at the start of each clean run; ProgressValue then rises by one
        /// per processed file up to it.
        /// </summary>
        double _progressMax = 1;
        public double ProgressMax {
            get => _progressMax;
            set => Set(nameof(ProgressMax), ref _progressMax, value);
        }

        public SimpleCommand AddFilesCommand { get; private set; }
        public SimpleCommand ClearCommand { get; private set; }
        public SimpleCommand CleanAllCommand { get; private set; }
        public System.XamlCommand<ExifPhotoItem> RemoveItemCommand { get; private set; }

        public Func<XamlRoot> GetXamlRootCallback;

        public BatchPhotoEXIFRemoverPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            UseLocalDispather = true;
            InitCommands();
            // Does nothing unless the debug TCP setting is on.
            TryStartDebugTcpServer();
        }

        public INavigation Navigation { get; }

        void InitCommands()
        {
            AddFilesCommand = new SimpleCommand(async _ => await AddFilesAsync());
            ClearCommand = new SimpleCommand(_ => {
                Photos.Clear();
                NotifyCounts();
                // Resets the status to the same ready text LoadAsync shows.
                StatusText = XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_Ready);
            });
            CleanAllCommand = new SimpleCommand(async _ => await CleanAllAsync());
            RemoveItemCommand = new System.XamlCommand<ExifPhotoItem>(item => {
                if (item != null) {
                    Photos.Remove(item);
                    NotifyCounts();
                }
            });
        }

        async Task AddFilesAsync()
        {
            try
            {
                var picker = new Windows.Storage.Pickers.FileOpenPicker
                {
                    ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail,
                    SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary
                };
                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".png");
                // A WinUI desktop FileOpenPicker must be tied to a window handle before it is
                // shown, otherwise picking fails.
                IntPtr hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
                var files = await picker.PickMultipleFilesAsync();
                // Cancelling the picker yields no files and leaves the list untouched.
                if (files == null || files.Count == 0) return;
                foreach (var f in files) AddPhotoPath(f.Path);
            }
            catch (Exception ex)
            {
                // Picker errors become status text rather than escaping the async command.
                StatusText = ex.Message;
            }
        }

        public void AddPhotoPath(string path)
        {
            // Empty or missing paths are dropped silently, which also covers bad paths sent over
            // TCP.
            if (S.IsEmptyItems(path) || !System.IO.File.Exists(path)) return;
            // Dedupe ignores case, so C:\a.JPG and c:\A.jpg count as the same card.
            if (Photos.Any(p => string.Equals(p.FilePath, path, StringComparison.OrdinalIgnoreCase))) return;

            // Only handle formats the EXIF library reports as supported.
            if (ExifInterop.exif_supported(path) != 1) return;

            // The card starts with a "..." placeholder summary and a pending glyph until the
            // background read finishes.
            var item = new ExifPhotoItem
            {
                FilePath = path,
                FileName = System.IO.Path.GetFileName(path),
                StatusGlyph = "\uE9CE",
                MetadataSummary = "..."
            };
            Photos.Add(item);
            NotifyCounts();
            StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_PhotosLoaded), Photos.Count);

            // The metadata read runs on the thread pool so adding many files does not block the
            // UI; the bound properties are then set on the UI thread. If the read throws, the card
            // keeps its placeholder.
            Task.Run(() => {
                try
                {
                    string json = ExifInterop.ReadJson(path);
                    bool gps = ExifInterop.exif_has_gps(path) == 1;
                    string summary = SummarizeMetadata(json, gps);
                    IOC.RunAtUI(() => {
                        item.MetadataSummary = summary;
                        item.HasGps = gps;
                        // GPS cards get a red tint; the rest get gray and the same glyph later
                        // used for skipped files.
                        item.StatusGlyph = gps ? "\uE81D" : "\uE946";
                        item.StatusColorHex = gps ? "#E53935" : "#9E9E9E";
                    });
                }
                catch { /* ignore metadata read failures */ }
            });
        }

        /// <summary>
        /// Returns the NoMetadata text for empty JSON, "{}" or JSON with an "error" key. Returns
        /// the MetadataPresent text when none of make, model, datetime or GPS is found, or when
        /// parsing throws.
        /// </summary>
        static string SummarizeMetadata(string json, bool hasGps)
        {
            try
            {
                if (S.IsEmptyItems(json) || json == "{}")
                    return XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_NoMetadata);
                var obj = JObject.Parse(json);
                if (obj["error"] != null)
                    return XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_NoMetadata);

                var parts = new List<string>();
                string make = (string)obj["make"];
                string model = (string)obj["model"];
                // Trim handles a missing half, e.g. make "Canon" with no model gives "Canon", not
                // "Canon ".
                if (!string.IsNullOrEmpty(make) || !string.IsNullOrEmpty(model))
                    parts.Add((make + " " + model).Trim());

                string dt = (string)obj["datetime"];
                if (!string.IsNullOrEmpty(dt)) parts.Add(dt);

                if (hasGps) parts.Add(XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_GpsFound));

                if (parts.Count == 0)
                    return XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_MetadataPresent);
                // With make, model, datetime and GPS all present, the result has three parts
                // joined by the dot separator.
                return string.Join("  ·  ", parts);
            }
            catch
            {
                return XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_MetadataPresent);
            }
        }

        async Task CleanAllAsync()
        {
            // Re-entry guard, since the command can fire while a run is in progress.
            if (IsBusy || Photos.Count == 0) return;
            IsBusy = true;
            ProgressMax = Photos.Count;
            ProgressValue = 0;
            StatusText = XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_Cleaning);

            int ok = 0, skipped = 0, failed = 0;
            // Copies the list and the options so that removing cards or changing settings during
            // the run cannot alter what is processed.
            var items = Photos.ToList();
            int mode = StripMode;
            bool inPlace = ModifyInPlace;

            // One worker task processes the files one after another; the ok, skipped and failed
            // counters are changed only inside it and read after the await.
            await Task.Run(() => {
                int done = 0;
                foreach (var item in items)
                {
                    string glyph; string color;
                    try
                    {
                        string beforeJson = ExifInterop.ReadJson(item.FilePath);
                        // Same empty-or-"{}" test as SummarizeMetadata; it later decides between
                        // counting a success as ok or skipped.
                        bool hadMetadata = !S.IsEmptyItems(beforeJson) && beforeJson != "{}";

                        string dir = System.IO.Path.GetDirectoryName(item.FilePath);
                        string baseName = System.IO.Path.GetFileNameWithoutExtension(item.FilePath);
                        string ext = System.IO.Path.GetExtension(item.FilePath);

                        // In-place writes through a temp file and then
                        // replaces the original with it.
                        string outputPath = inPlace
                            ? System.IO.Path.Combine(dir, baseName + ".exiftmp" + ext)
                            : System.IO.Path.Combine(dir, baseName + "_clean" + ext);

                        // Only a return code of 0 is treated as success.
                        int rc = ExifInterop.exif_strip(item.FilePath, outputPath, mode);

                        // In-place success moves the temp file over the original; if the move
                        // throws, rc becomes -1 so the file counts as failed and the temp file is
                        // removed.
                        if (rc == 0 && inPlace)
                        {
                            try
                            {
                                System.IO.File.Move(outputPath, item.FilePath, overwrite: true);
                            }
                            catch
                            {
                                rc = -1;
                            }
                            if (rc != 0)
                            {
                                try { System.IO.File.Delete(outputPath); } catch { }
                            }
                        }
                        else if (rc != 0 && inPlace)
                        {
                            // A failed in-place strip deletes any leftover temp file; in copy mode
                            // a failed _clean output is left as it is.
                            try { if (System.IO.File.Exists(outputPath)) System.IO.File.Delete(outputPath); } catch { }
                        }

                        if (rc == 0)
                        {
                            // No metadata to begin with: nothing was stripped,
                            // so flag it distinctly from a real clean.
                            if (hadMetadata) { ok++; glyph = "\uE73E"; color = "#43A047"; }
                            else             { skipped++; glyph = "\uE946"; color = "#9E9E9E"; }
                        }
                        else { failed++; glyph = "\uE711"; color = "#E53935"; }
                    }
                    catch { failed++; glyph = "\uE711"; color = "#E53935"; }

                    done++;
                    // Per-iteration copies so each UI callback shows this file's result and count,
                    // not later values.
                    var captured = item; string g = glyph; string c = color; int d = done;
                    // Re-read the (now stripped) in-place file's remaining
                    // metadata + GPS state so its card no longer advertises
                    // EXIF that was just removed.
                    string newSummary = null; bool newGps = false;
                    // Only a successful in-place clean re-reads the file; in copy mode the
                    // original is unchanged, so its summary still fits.
                    if (inPlace && g == "\uE73E")
                    {
                        try
                        {
                            string afterJson = ExifInterop.ReadJson(item.FilePath);
                            newGps = ExifInterop.exif_has_gps(item.FilePath) == 1;
                            newSummary = SummarizeMetadata(afterJson, newGps);
                        }
                        catch { }
                    }
                    // A null newSummary means no re-read happened or it failed, so the card keeps
                    // its earlier summary and GPS flag.
                    IOC.RunAtUI(() => {
                        captured.StatusGlyph = g; captured.StatusColorHex = c;
                        if (newSummary != null) captured.HasGps = newGps;
                        if (newSummary != null) captured.MetadataSummary = newSummary;
                        ProgressValue = d;
                    });
                    // For example, after the third of ten files:
                    // {"type":"progress","done":3,"total":10}.
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"progress\",\"done\":" + d + ",\"total\":" + items.Count + "}");
                }
            });

            // Runs after the worker finishes; the format arguments are ok, skipped and failed, in
            // that order.
            StatusText = string.Format(
                XamarinExtension.Translate(inPlace ? LocalizationUI.BatchPhotoEXIFRemover_CleanDoneInPlace : LocalizationUI.BatchPhotoEXIFRemover_CleanDone),
                ok, skipped, failed);
            IsBusy = false;
            _debugTcpServer?.BroadcastEvent("{\"type\":\"done\",\"ok\":" + ok + ",\"skipped\":" + skipped + ",\"failed\":" + failed + "}");
        }

        /// <summary>
        /// Only sets the ready text; there is no asynchronous work.
        /// </summary>
        public override async Task LoadAsync()
        {
            StatusText = XamarinExtension.Translate(LocalizationUI.BatchPhotoEXIFRemover_Ready);
            await Task.CompletedTask;
        }

        DebugTcpServer _debugTcpServer;

        void TryStartDebugTcpServer()
        {
            // Failures while building or starting the server are swallowed so the page still works
            // without it.
            if (!AppGlobalSettings.IsDebuggerTcpEnabled) return;
            try
            {
                // Each message is handed to the thread pool and the handler returns 0 at once; the
                // second callback reports 1 while a clean run is busy and 0 otherwise.
                _debugTcpServer = new DebugTcpServer(19222, msg => {
                    Task.Run(() => HandleTcpCommand(msg));
                    return 0;
                }, () => IsBusy ? 1 : 0);
                _debugTcpServer.Start();
            }
            catch { }
        }

        // Debug commands: VERSION, READ|<path>, STRIP|<mode>|<in>|<out>,
        // or a bare file path to add to the list.
        //
        //   STRIP|<mode>|<in>|<out>  -> {"type":"strip","result":<rc>,"after":<meta json>}
        void HandleTcpCommand(string msg)
        {
            try
            {
                // Surrounding whitespace is trimmed before matching, so " VERSION " still matches.
                msg = msg?.Trim();
                if (S.IsEmptyItems(msg)) return;

                if (msg == "VERSION")
                {
                    // A null version is sent as the text "null" inside the quoted content.
                    string v = ExifInterop.Version() ?? "null";
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"version\",\"content\":\"" + v + "\"}");
                    return;
                }

                if (msg.StartsWith("READ|", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(5) drops the "READ|" prefix; the prefix match ignores case, so
                    // "read|" works too.
                    string path = msg.Substring(5).Trim();
                    // The JSON from ReadJson is inserted as-is into the event; a null result
                    // becomes JSON null.
                    string result = ExifInterop.ReadJson(path) ?? "null";
                    int gps = ExifInterop.exif_has_gps(path);
                    _debugTcpServer?.BroadcastEvent(
                        "{\"type\":\"read\",\"has_gps\":" + gps + ",\"metadata\":" + result + "}");
                    return;
                }

                if (msg.StartsWith("STRIP|", StringComparison.OrdinalIgnoreCase))
                {
                    // "STRIP|1|a.jpg|b.jpg" splits into STRIP, 1, a.jpg and b.jpg, giving mode 1;
                    // any fields after the fourth are ignored.
                    var parts = msg.Split('|');
                    // STRIP|mode|in|out
                    if (parts.Length >= 4 && int.TryParse(parts[1], out int mode))
                    {
                        int rc = ExifInterop.exif_strip(parts[2].Trim(), parts[3].Trim(), mode);
                        // The output file is read back whatever rc was.
                        string after = ExifInterop.ReadJson(parts[3].Trim()) ?? "null";
                        _debugTcpServer?.BroadcastEvent(
                            "{\"type\":\"strip\",\"result\":" + rc + ",\"after\":" + after + "}");
                    }
                    else
                    {
                        _debugTcpServer?.BroadcastEvent(
                            "{\"type\":\"error\",\"content\":\"usage: STRIP|mode|in|out\"}");
                    }
                    return;
                }

                // Any other message is treated as a file path; AddPhotoPath drops it silently if
                // it is invalid or unsupported.
                string filePath = msg;
                // Run on the UI thread because it changes the bound Photos collection.
                IOC.RunAtUI(() => AddPhotoPath(filePath));
                _debugTcpServer?.BroadcastEvent("{\"type\":\"added\",\"count\":" + Photos.Count + "}");
            }
            catch (Exception ex)
            {
                // Backslashes and double quotes are replaced so the message can sit inside a JSON
                // string literal.
                string safe = (ex.Message ?? "").Replace("\\", "/").Replace("\"", "'");
                _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":\"" + safe + "\"}");
            }
        }
    }
}
