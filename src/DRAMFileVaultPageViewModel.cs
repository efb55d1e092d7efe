/*
 * Exposes an in-memory file vault and a RAM-backed drive, both held in native libraries reached
 * through RamVaultInterop and RamDiskInterop, as bindable page state. Each vault change calls the
 * library first, then RefreshFromDll rereads its JSON list and stats and publishes them on the UI
 * thread. Mounting and unmounting run the blocking native calls on a worker thread, guarded by
 * IsMountBusy. A mounted drive starts a polling loop that ends once IsDriveMounted turns false.
 * When a setting allows it, a TCP listener drives the same methods and reports each result as JSON
 * events.
 */
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using WhisperUI;


namespace WhisperUI
{
    public class DRAMFileVaultPageViewModel : bosxixi.Toolkit14.ViewModelBase
    {
        // vault capacity: 4 GiB (fixed)
        private const long DefaultCapacity = 4294967296L;

        /// <summary>
        /// Null unless TryStartDebugTcpServer created and started it; HandleDebugCommand sends
        /// through ?., so replies are dropped when it is null.
        /// </summary>
        private DebugTcpServer? _debugTcpServer;

        /// <summary>
        /// Set only after ramvault_create returns 0 and cleared after ramvault_destroy. When it is
        /// false, AddFile starts a vault first, WipeAll does nothing, and ShutdownVault skips the
        /// destroy step.
        /// </summary>
        private bool _vaultReady;

        /// <summary>
        /// Letter of the mounted drive, or '\0' when none is mounted. It is written on a successful
        /// mount and cleared on unmount and on shutdown.
        /// </summary>
        private char _mountedLetter;

        /// <summary>
        /// Keeps StartDriveStatsLoop from starting a second poller while one runs; the loop clears
        /// it as it exits.
        /// </summary>
        private bool _driveStatsLoopRunning;

        private string _statusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_VaultNotStarted");
        public string StatusText
        {
            get => _statusText;
            set => Set(nameof(StatusText), ref _statusText, value);
        }

        private string _capacityText = "";
        public string CapacityText
        {
            get => _capacityText;
            set => Set(nameof(CapacityText), ref _capacityText, value);
        }

        private double _usedPercent;
        public double UsedPercent
        {
            get => _usedPercent;
            set => Set(nameof(UsedPercent), ref _usedPercent, value);
        }

        private bool _isVaultRunning;
        public bool IsVaultRunning
        {
            get => _isVaultRunning;
            set => Set(nameof(IsVaultRunning), ref _isVaultRunning, value);
        }

        private bool _hasEntries;
        public bool HasEntries
        {
            get => _hasEntries;
            set => Set(nameof(HasEntries), ref _hasEntries, value);
        }

        // ===== virtual hard disk =====

        private bool _isDriveMounted;
        public bool IsDriveMounted
        {
            get => _isDriveMounted;
            // IsSizePickerEnabled is computed from this field, so its change has to be raised here
            // by hand or the binding would not update.
            set { Set(nameof(IsDriveMounted), ref _isDriveMounted, value); RaisePropertyChanged(nameof(IsSizePickerEnabled)); }
        }

        private bool _isMountBusy;
        public bool IsMountBusy
        {
            get => _isMountBusy;
            // IsMountControlEnabled has no setter of its own, so its change is raised whenever the
            // busy flag is set.
            set { Set(nameof(IsMountBusy), ref _isMountBusy, value); RaisePropertyChanged(nameof(IsMountControlEnabled)); }
        }

        public bool IsMountControlEnabled => !_isMountBusy;

        // size is locked while mounted
        public bool IsSizePickerEnabled => !_isDriveMounted;

        private string _driveStatusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_NotMounted");
        public string DriveStatusText
        {
            get => _driveStatusText;
            set => Set(nameof(DriveStatusText), ref _driveStatusText, value);
        }

        private string _driveStatsText = "";
        public string DriveStatsText
        {
            get => _driveStatsText;
            set => Set(nameof(DriveStatsText), ref _driveStatsText, value);
        }

        // 1 GiB / 2 GiB / 4 GiB / 8 GiB
        private static readonly long[] DriveSizes = { 1L << 30, 2L << 30, 4L << 30, 8L << 30 };
        /// <summary>
        /// Index into DriveSizes. MountDriveAsync clamps it to 0..3 before use.
        /// </summary>
        private int _selectedDriveSizeIndex = 1; // default 2 GiB
        public int SelectedDriveSizeIndex
        {
            get => _selectedDriveSizeIndex;
            set => Set(nameof(SelectedDriveSizeIndex), ref _selectedDriveSizeIndex, value);
        }

        /// <summary>
        /// Rebuilt as a whole by RefreshFromDll on the UI thread, and emptied by ShutdownVault.
        /// </summary>
        public ObservableCollection<VaultEntryItem> Entries { get; } = new();

        public SimpleCommand StartVaultCommand { get; }
        public SimpleCommand AddFilesCommand { get; }
        public SimpleCommand WipeAllCommand { get; }
        public XamlCommand<VaultEntryItem> ExportCommand { get; }
        public XamlCommand<VaultEntryItem> RemoveCommand { get; }
        public SimpleCommand MountDriveCommand { get; }
        public SimpleCommand UnmountDriveCommand { get; }

        public Func<XamlRoot> GetXamlRootCallback { get; set; }

        public DRAMFileVaultPageViewModel()
        {
            StartVaultCommand = new(_ => StartVault());
            AddFilesCommand = new(async _ => await PickAndAddFilesAsync());
            WipeAllCommand = new(_ => WipeAll());
            ExportCommand = new(async e => await ExportEntryAsync(e));
            RemoveCommand = new(e => RemoveEntry(e));
            MountDriveCommand = new(async _ => await MountDriveAsync());
            UnmountDriveCommand = new(async _ => await UnmountDriveAsync());

            // start the remote debug TCP server if it is enabled in the settings.
            TryStartDebugTcpServer();
        }

        /// <summary>
        /// Creates the native vault, where a return of 0 means success. On success the list and
        /// stats are read at once; otherwise the library's last error is placed in the status text
        /// and _vaultReady stays false.
        /// </summary>
        public void StartVault()
        {
            // always 4 GiB.
            if (RamVaultInterop.ramvault_create(0, DefaultCapacity) == 0)
            {
                _vaultReady = true;
                IsVaultRunning = true;
                StatusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_VaultRunning");
                RefreshFromDll();
            }
            else
                StatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_VaultStartFailed"), RamVaultInterop.LastError());
        }

        /// <summary>
        /// Tears down the drive before the vault. The drive part runs even when no vault exists,
        /// and also while a mount is still in progress.
        /// </summary>
        public void ShutdownVault()
        {
            // unmount + stop the virtual disk first. Doing it here keeps the drive letter from lingering.
            if (IsDriveMounted || _isMountBusy)
            {
                // Native failures are ignored here, so the vault below is still destroyed and the
                // drive state is reset either way.
                try { RamDiskInterop.ramdisk_unmount(); RamDiskInterop.ramdisk_stop(); } catch { }
                _mountedLetter = '\0';
                IsDriveMounted = false;
            }

            if (!_vaultReady) return;
            RamVaultInterop.ramvault_destroy();
            _vaultReady = false;
            IsVaultRunning = false;
            // Entries is bound to the UI, so clearing it and resetting the counters is queued to
            // the UI thread.
            IOC.RunAtUI(() =>
            {
                Entries.Clear();
                HasEntries = false;
                StatusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_VaultDestroyed");
                UsedPercent = 0;
                CapacityText = "";
            });
        }

        // ---------- virtual hard disk ----------

        // pick a drive letter that isn't currently in use
        private static char PickFreeLetter()
        {
            // Letters in use come from the first character of each drive's root name, so "C:\"
            // marks C as taken.
            var used = new HashSet<char>();
            foreach (var d in System.IO.DriveInfo.GetDrives())
                if (d.Name.Length > 0) used.Add(char.ToUpperInvariant(d.Name[0]));
            // If all of these letters are in use, the method falls back to 'R' anyway.
            const string candidates = "RVWXYZQPONMLKJIHG"; // unusual letters first
            foreach (var c in candidates)
                if (!used.Contains(c)) return c;
            return 'R';
        }

        public async Task MountDriveAsync()
        {
            // Returns at once if a drive is already mounted or a mount or unmount is running, so
            // repeated clicks start only one attempt.
            if (IsDriveMounted || IsMountBusy) return;
            // Busy is set on the calling thread before the await, which disables the mount control
            // right away.
            IsMountBusy = true;

            // Clamping keeps an out-of-range index from throwing. For example, index 1 gives 2L <<
            // 30 = 2,147,483,648 bytes, and an index of 7 is clamped to 3, giving 8 GiB.
            long size = DriveSizes[Math.Clamp(SelectedDriveSizeIndex, 0, DriveSizes.Length - 1)];
            DriveStatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_Mounting"), VaultEntryItem.FormatBytes(size));

            // starting the disk and mounting it are slow and block; run them off the UI thread.
            await Task.Run(() =>
            {
                // Any other nonzero code ends the attempt. The error is read on this worker
                // thread, and busy is cleared on the UI thread so the control becomes usable
                // again.
                int rc = RamDiskInterop.ramdisk_start(size, 0);
                if (rc != 0 && rc != -7) // -7 == already running (idempotent)
                {
                    var err = RamDiskInterop.LastError();
                    IOC.RunAtUI(() => { DriveStatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_StartFailed"), err); IsMountBusy = false; });
                    return;
                }

                // The letter is picked only after the disk is running, just before mounting.
                char letter = PickFreeLetter();
                rc = RamDiskInterop.Mount(letter);
                if (rc != 0)
                {
                    var err = RamDiskInterop.LastError();
                    // A failed mount stops the disk that was just started, so no disk is left
                    // running without a drive letter.
                    RamDiskInterop.ramdisk_stop();
                    IOC.RunAtUI(() => { DriveStatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_MountFailed"), err); IsMountBusy = false; });
                    return;
                }

                // _mountedLetter is written on the worker thread, while IsDriveMounted is set
                // through the queued UI update below.
                _mountedLetter = letter;
                IOC.RunAtUI(() =>
                {
                    IsDriveMounted = true;
                    IsMountBusy = false;
                    DriveStatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_MountedAs"), letter, VaultEntryItem.FormatBytes(size));
                });
                // The stats poller is started only after a successful mount.
                StartDriveStatsLoop();
            });
        }

        public async Task UnmountDriveAsync()
        {
            // Unmounting is allowed only for a mounted drive with no other mount operation
            // running.
            if (!IsDriveMounted || IsMountBusy) return;
            IsMountBusy = true;
            DriveStatusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_Unmounting");

            await Task.Run(() =>
            {
                // Unmount runs before stop. Both return codes are ignored, and the UI reports the
                // drive as unmounted and wiped whatever they return.
                RamDiskInterop.ramdisk_unmount();
                RamDiskInterop.ramdisk_stop();
                _mountedLetter = '\0';
                IOC.RunAtUI(() =>
                {
                    IsDriveMounted = false;
                    IsMountBusy = false;
                    DriveStatusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_UnmountedWiped");
                    DriveStatsText = "";
                });
            });
        }

        // periodically read the disk's used/capacity/read/write counters
        private void StartDriveStatsLoop()
        {
            if (_driveStatsLoopRunning) return;
            _driveStatsLoopRunning = true;

            _ = Task.Run(async () =>
            {
                // IsDriveMounted is checked on each pass, so an unmount or shutdown ends the loop
                // within one 2-second delay.
                while (IsDriveMounted)
                {
                    try
                    {
                        // A parse error or missing property drops only this tick, and the next
                        // poll two seconds later tries again.
                        using var doc = System.Text.Json.JsonDocument.Parse(RamDiskInterop.StatsJson());
                        var root = doc.RootElement;
                        long used = root.GetProperty("used").GetInt64();
                        long cap = root.GetProperty("capacity").GetInt64();
                        long rb = root.GetProperty("read_bytes").GetInt64();
                        long wb = root.GetProperty("write_bytes").GetInt64();
                        var statsStr = string.Format(
                            bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_DriveStats"),
                            VaultEntryItem.FormatBytes(used), VaultEntryItem.FormatBytes(cap),
                            VaultEntryItem.FormatBytes(rb), VaultEntryItem.FormatBytes(wb));
                        IOC.RunAtUI(() => DriveStatsText = statsStr);
                    }
                    catch { }
                    await Task.Delay(2000);
                }
                // Cleared when the loop exits, so a later mount can start a new poller.
                _driveStatsLoopRunning = false;
            });
        }

        /// <summary>
        /// Returns the library's entry id, which is positive on success. Zero or a negative value
        /// is passed back unchanged after the error is queued to the status text. Callers include
        /// the picker's worker task and the debug server.
        /// </summary>
        public int AddFile(string path)
        {
            // make sure a vault exists
            if (!_vaultReady)
                StartVault();

            int id = RamVaultInterop.ramvault_put(path);
            if (id > 0)
            {
                RefreshFromDll();
                return id;
            }
            IOC.RunAtUI(() => StatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_AddFailed"), RamVaultInterop.LastError()));
            return id;
        }

        /// <summary>
        /// Copies an entry out to dstPath. A return of 0 means success and shows the path; any
        /// other code is returned to the caller unchanged.
        /// </summary>
        public int ExportEntry(int id, string dstPath)
        {
            int rc = RamVaultInterop.ramvault_get(id, dstPath);
            IOC.RunAtUI(() => StatusText = rc == 0
                ? string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_ExportedTo"), dstPath)
                : string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_ExportFailed"), RamVaultInterop.LastError()));
            return rc;
        }

        /// <summary>
        /// Null is ignored. On success the list is reread, so the removed row leaves Entries.
        /// </summary>
        public void RemoveEntry(VaultEntryItem e)
        {
            if (e == null) return;
            if (RamVaultInterop.ramvault_remove(e.Id) == 0)
            {
                RefreshFromDll();
                return;
            }
            IOC.RunAtUI(() => StatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_RemoveFailed"), RamVaultInterop.LastError()));
        }

        /// <summary>
        /// Shows the count returned by the native wipe, then rereads the list and stats.
        /// </summary>
        public void WipeAll()
        {
            if (!_vaultReady) return;
            int n = RamVaultInterop.ramvault_wipe();
            IOC.RunAtUI(() => StatusText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_WipedFiles"), n));
            RefreshFromDll();
        }

        // ---------- UI plumbing ----------

        private async Task PickAndAddFilesAsync()
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            // The "*" filter lets any file type be picked.
            picker.FileTypeFilter.Add("*");
            // In a desktop app the picker must be tied to the main window's handle before it can
            // show.
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
            var files = await picker.PickMultipleFilesAsync();
            // A cancelled picker returns null or an empty list, and nothing is added.
            if (files == null || files.Count == 0) return;

            // Files are added one at a time on a worker thread, so the UI stays responsive while
            // each native put runs.
            await Task.Run(() =>
            {
                foreach (var f in files)
                    AddFile(f.Path);
            });
        }

        private async Task ExportEntryAsync(VaultEntryItem e)
        {
            if (e == null) return;
            var picker = new Windows.Storage.Pickers.FileSavePicker();
            picker.SuggestedFileName = e.Name;
            // The save dialog needs at least one file type. The entry's own extension is offered,
            // or .bin when the name has none, so an entry named "notes" is offered as .bin.
            var ext = System.IO.Path.GetExtension(e.Name);
            if (string.IsNullOrEmpty(ext)) ext = ".bin";
            picker.FileTypeChoices.Add("File", new List<string> { ext });
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
            var dst = await picker.PickSaveFileAsync();
            if (dst == null) return;

            // The native copy runs off the UI thread; ExportEntry queues its status update back to
            // it.
            await Task.Run(() => ExportEntry(e.Id, dst.Path));
        }

        /// <summary>
        /// Reads the list and the stats separately. If one read fails, that part stays empty or
        /// zero while the other is still shown.
        /// </summary>
        public void RefreshFromDll()
        {
            // gather everything on the calling thread (fine — it's just a few JSON blobs)
            var items = new List<VaultEntryItem>();
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(RamVaultInterop.ListJson());
                foreach (var el in doc.RootElement.EnumerateArray())
                {
                    items.Add(new VaultEntryItem
                    {
                        Id = el.GetProperty("id").GetInt32(),
                        Name = el.GetProperty("name").GetString() ?? "",
                        Size = el.GetProperty("size").GetInt64(),
                        AddedUnix = el.GetProperty("added").GetInt64(),
                    });
                }
            }
            catch { }

            // These defaults remain when the stats read fails. A capacity of 0 then gives a
            // UsedPercent of 0 instead of a division by zero.
            long used = 0, capacity = 0; int count = 0;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(RamVaultInterop.StatsJson());
                used = doc.RootElement.GetProperty("used").GetInt64();
                capacity = doc.RootElement.GetProperty("capacity").GetInt64();
                count = doc.RootElement.GetProperty("count").GetInt32();
            }
            catch { }

            IOC.RunAtUI(() =>
            {
                Entries.Clear();
                // Sorted by ascending Id whatever order the JSON array uses.
                foreach (var i in items.OrderBy(i => i.Id))
                    Entries.Add(i);
                HasEntries = Entries.Count > 0;
                CapacityText = string.Format(bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_CapacityText"),
                    VaultEntryItem.FormatBytes(used), VaultEntryItem.FormatBytes(capacity), count);
                // For example, a used value of 1,073,741,824 with a capacity of 4,294,967,296
                // gives 25.
                UsedPercent = capacity > 0 ? (double)used / (double)capacity * 100 : 0;
                // The running status is restored here, which replaces any earlier add or remove
                // error message once the list is reread.
                if (_vaultReady)
                    StatusText = bosxixi.Toolkit14.Extension.Translate("DRAMFileVault_VaultRunning");
            });
        }

        // ---------- debug TCP (optional, gated by setting) ----------
        //
        // TCP server on port 19222 that drives the same in-process
        // DLL used by the UI — useful for headless testing / stress runs.
        // Commands:
        //   create | put <path> | list | stats | get <id> <dst> | remove <id>
        //   wipe | version | mount | unmount | drivestats
        //
        // Every command produces a single JSON object followed by
        // `{"type":"done"}` so clients can resync between commands on the
        // same connection.
        private void TryStartDebugTcpServer()
        {
            // With the setting off, _debugTcpServer stays null and no port is opened.
            if (!AppGlobalSettings.IsDebuggerTcpEnabled) return;
            try
            {
                _debugTcpServer = new DebugTcpServer(
                    port: 19222,
                    sendMessage: (msg) =>
                    {
                        // Each message is handled on its own worker task, so the listener's
                        // callback returns without waiting for the command to finish.
                        Task.Run(() => HandleDebugCommand(msg));
                        return 0;
                    },
                    isBusy: () => 0
                );
                _debugTcpServer.Start();
                // no startup event broadcast — this server is a pure command
                // listener. the only response bytes a client sees are the
                // {type:"result"} / {type:"error"} / {type:"done"} envelopes
                // emitted by HandleDebugCommand / the catch block below.
            }
            catch { /* swallow — debug tooling must never destabilize the UI */ }
        }

        private void HandleDebugCommand(string msg)
        {
            // Builds the envelope by hand: backslashes are doubled and double quotes become single
            // quotes. For example, "put id=3" becomes {"type":"result","content":"put id=3"}.
            string Reply(string type, string content)
            {
                return "{\"type\":\"" + type + "\",\"content\":\"" + content.Replace("\\", "\\\\").Replace("\"", "'") + "\"}";
            }
            try
            {
                // Splits into at most three parts, so the third keeps its spaces: "get 4 C:\My
                // Files\a.txt" gives "get", "4" and the full path.
                var parts = (msg ?? "").Trim().Split(new[] { ' ' }, 3);
                string cmd = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
                switch (cmd)
                {
                    case "create":
                        StartVault();
                        _debugTcpServer?.BroadcastEvent(Reply("result", "create rc=0"));
                        break;
                    case "put":
                        int pid = AddFile(parts.Length > 1 ? parts[1] : "");
                        _debugTcpServer?.BroadcastEvent(Reply("result", $"put id={pid}"));
                        break;
                    case "list":
                        _debugTcpServer?.BroadcastEvent(Reply("result", RamVaultInterop.ListJson()));
                        break;
                    case "stats":
                        _debugTcpServer?.BroadcastEvent(Reply("result", RamVaultInterop.StatsJson()));
                        break;
                    case "get":
                        if (parts.Length > 2 && int.TryParse(parts[1], out int gid))
                        {
                            int gr = ExportEntry(gid, parts[2]);
                            _debugTcpServer?.BroadcastEvent(Reply("result", $"get rc={gr}"));
                        }
                        else
                            _debugTcpServer?.BroadcastEvent(Reply("error", "usage: get <id> <dst>"));
                        break;
                    case "remove":
                        if (parts.Length > 1 && int.TryParse(parts[1], out int rid))
                        {
                            int rr = RamVaultInterop.ramvault_remove(rid);
                            RefreshFromDll();
                            _debugTcpServer?.BroadcastEvent(Reply("result", $"remove rc={rr}"));
                        }
                        else
                            _debugTcpServer?.BroadcastEvent(Reply("error", "usage: remove <id>"));
                        break;
                    case "wipe":
                        // -1 reports that no vault was running, which is distinct from a wipe of
                        // zero files.
                        int wn = _vaultReady ? RamVaultInterop.ramvault_wipe() : -1;
                        RefreshFromDll();
                        _debugTcpServer?.BroadcastEvent(Reply("result", $"wipe count={wn}"));
                        break;
                    case "version":
                        _debugTcpServer?.BroadcastEvent(Reply("result", RamVaultInterop.Version()));
                        break;
                    case "mount":
                        // Blocks this worker task until the mount attempt returns, so the reply is
                        // sent after the attempt has finished.
                        MountDriveAsync().GetAwaiter().GetResult();
                        _debugTcpServer?.BroadcastEvent(Reply("result", $"mount status='{DriveStatusText}' mounted={IsDriveMounted}"));
                        break;
                    case "unmount":
                        UnmountDriveAsync().GetAwaiter().GetResult();
                        _debugTcpServer?.BroadcastEvent(Reply("result", $"unmount status='{DriveStatusText}' mounted={IsDriveMounted}"));
                        break;
                    case "drivestats":
                        _debugTcpServer?.BroadcastEvent(Reply("result", RamDiskInterop.StatsJson()));
                        break;
                    default:
                        _debugTcpServer?.BroadcastEvent(Reply("error", "commands: create|put <path>|list|stats|get <id> <dst>|remove <id>|wipe|version|mount|unmount|drivestats"));
                        break;
                }
                // "done" follows every command that completes, including usage errors, which lets
                // a client resync. An exception skips it and sends only the error envelope.
                _debugTcpServer?.BroadcastEvent("{\"type\":\"done\"}");
            }
            catch (Exception ex)
            {
                _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":\"" + ex.Message.Replace("\"", "'") + "\"}");
            }
        }
    }
}
