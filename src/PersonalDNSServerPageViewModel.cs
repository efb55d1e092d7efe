/*
 * Backs the Personal DNS Server page as a singleton view model that drives a native DNS engine
 * through DnsInterop and mirrors its state into bindable properties and two observable
 * collections. EnsureInit initializes the engine once against a zone file in the app's local
 * folder. Most commands call EnsureInit first, while RefreshAll skips its work until init has
 * succeeded. Native calls run inside Task.Run, and property and collection updates are handed to
 * IOC.RunAtUI. A successful start begins a two-second DispatcherTimer that re-polls stats, the
 * query log and zones, and a stop halts it. An optional TCP debug channel accepts text commands
 * and broadcasts JSON replies, and Shutdown stops the server and releases the engine.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using bosxixi.Toolkit14;
using WhisperUI;

namespace WhisperUI
{
    /// <summary>
    /// One zone row parsed in RefreshAll from the engine's zone-list JSON; each field comes from
    /// the name, ip or internal_ip key and falls back to an empty string when that key is absent.
    /// </summary>
    public class DnsZone_Item
    {
        public string Name { get; set; }
        public string Ip { get; set; }
        public string InternalIp { get; set; }

        /// <summary>
        /// Returns InternalIp when it has text, and an empty string for both null and empty, so a
        /// binding never receives null.
        /// </summary>
        public string InternalIpDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(InternalIp))
                    return InternalIp;
                return "";
            }
        }
    }

    /// <summary>
    /// One query-log row parsed in RefreshAll from the engine's log JSON; ResultBrush is the only
    /// member not filled from JSON, and it is assigned later in the UI-side loop of RefreshAll.
    /// </summary>
    public class DnsQueryLog_Item
    {
        public string Time { get; set; }
        public string Client { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Result { get; set; }

        /// <summary>
        /// Parses Time as UTC and shows it as local clock time, e.g. a stamp of 08:15:30 UTC reads
        /// 10:15:30 on a machine two hours ahead of UTC; text that does not parse is shown
        /// unchanged, and null becomes empty.
        /// </summary>
        public string TimeDisplay
        {
            get
            {
                // AssumeUniversal treats a stamp without an offset as UTC, and AdjustToUniversal
                // keeps dt in UTC, so ToLocalTime below shifts it exactly once.
                if (DateTime.TryParse(Time, null,
                        System.Globalization.DateTimeStyles.AssumeUniversal |
                        System.Globalization.DateTimeStyles.AdjustToUniversal,
                        out var dt))
                {
                    return dt.ToLocalTime().ToString("HH:mm:ss");
                }
                return Time ?? "";
            }
        }

        /// <summary>
        /// Upper-cases the raw result for display, e.g. nxdomain becomes NXDOMAIN; a null result
        /// shows as empty.
        /// </summary>
        public string ResultDisplay => (Result ?? "").ToUpperInvariant();

        public Brush ResultBrush { get; set; }
    }

    /// <summary>
    /// ViewModel for the Personal DNS Server page. Drives the DNS engine and
    /// administers its zone list and query log.
    /// </summary>
    [Singleton]
    public class PersonalDNSServerPageViewModel : ViewModelBase
    {
        // ── Server state ──
        bool _isServerRunning;
        Brush _serverStatusColor;

        /// <summary>
        /// Setting this also swaps the status brush, LimeGreen when running and Gray when stopped,
        /// and notifies the three properties derived from it, since they have no setters of their
        /// own to raise changes.
        /// </summary>
        public bool IsServerRunning
        {
            get => _isServerRunning;
            set
            {
                Set("IsServerRunning", ref _isServerRunning, value);
                ServerStatusColor = new SolidColorBrush(
                    value ? Colors.LimeGreen : Colors.Gray);
                RaisePropertyChanged("ServerStatusText");
                RaisePropertyChanged("StartButtonVisible");
                RaisePropertyChanged("StopButtonVisible");
            }
        }

        /// <summary>
        /// Localized through Translate; it is re-read only because the IsServerRunning setter
        /// raises a change for it.
        /// </summary>
        public string ServerStatusText =>
            IsServerRunning
                ? XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatusRunning)
                : XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatusStopped);

        public Brush ServerStatusColor
        {
            get => _serverStatusColor;
            set => Set("ServerStatusColor", ref _serverStatusColor, value);
        }

        /// <summary>
        /// These two are always opposite, so exactly one of the start and stop buttons is visible
        /// at a time.
        /// </summary>
        public bool StartButtonVisible => !IsServerRunning;
        public bool StopButtonVisible => IsServerRunning;

        string _listenAddress = "0.0.0.0";
        public string ListenAddress
        {
            get => _listenAddress;
            set => Set("ListenAddress", ref _listenAddress, value);
        }

        /// <summary>
        /// Kept as text for binding; StartServer, Lookup and the resolve debug command parse it and
        /// use 5353 when it is not an integer.
        /// </summary>
        string _listenPort = "5353";
        public string ListenPort
        {
            get => _listenPort;
            set => Set("ListenPort", ref _listenPort, value);
        }

        /// <summary>
        /// Shows init, start and zone-add failures and exception messages; a successful start
        /// clears it.
        /// </summary>
        string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            set => Set("StatusMessage", ref _statusMessage, value);
        }

        bool _isBusy;
        /// <summary>
        /// Read by the debug server through the callback passed in the constructor, which reports
        /// it as 1 or 0.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => Set("IsBusy", ref _isBusy, value);
        }

        // ── Stats ──
        string _statTotal = "0";
        /// <summary>
        /// The stats are kept as text because RefreshAll copies the raw JSON token for each
        /// counter, so a number arrives exactly as the engine wrote it.
        /// </summary>
        public string StatTotal
        {
            get => _statTotal;
            set => Set("StatTotal", ref _statTotal, value);
        }

        string _statLocal = "0";
        public string StatLocal
        {
            get => _statLocal;
            set => Set("StatLocal", ref _statLocal, value);
        }

        string _statForwarded = "0";
        public string StatForwarded
        {
            get => _statForwarded;
            set => Set("StatForwarded", ref _statForwarded, value);
        }

        string _statNxdomain = "0";
        public string StatNxdomain
        {
            get => _statNxdomain;
            set => Set("StatNxdomain", ref _statNxdomain, value);
        }

        string _statUptime = "0s";
        /// <summary>
        /// Already formatted by FormatUptime, e.g. 3725 seconds arrives as 1h 2m.
        /// </summary>
        public string StatUptime
        {
            get => _statUptime;
            set => Set("StatUptime", ref _statUptime, value);
        }

        // ── Query log & zones ──
        public ObservableCollection<DnsQueryLog_Item> QueryLog { get; }
            = new ObservableCollection<DnsQueryLog_Item>();
        /// <summary>
        /// Both collections are cleared and refilled wholesale on every refresh rather than diffed,
        /// so row instances do not survive from one refresh to the next.
        /// </summary>
        public ObservableCollection<DnsZone_Item> Zones { get; }
            = new ObservableCollection<DnsZone_Item>();

        // ── Zone admin ──
        string _newZoneName = string.Empty;
        /// <summary>
        /// Inputs for AddZone; it trims both, and they are cleared only after the engine accepts
        /// the zone.
        /// </summary>
        public string NewZoneName
        {
            get => _newZoneName;
            set => Set("NewZoneName", ref _newZoneName, value);
        }

        string _newZoneIp = string.Empty;
        public string NewZoneIp
        {
            get => _newZoneIp;
            set => Set("NewZoneIp", ref _newZoneIp, value);
        }

        // ── Lookup ──
        string _lookupName = string.Empty;
        /// <summary>
        /// Name used by Lookup; an empty or whitespace-only value makes Lookup return without
        /// querying.
        /// </summary>
        public string LookupName
        {
            get => _lookupName;
            set => Set("LookupName", ref _lookupName, value);
        }

        string _lookupResult = string.Empty;
        /// <summary>
        /// Receives the PrettyResolve output, or the exception message when a lookup throws.
        /// </summary>
        public string LookupResult
        {
            get => _lookupResult;
            set => Set("LookupResult", ref _lookupResult, value);
        }

        // ── Version ──
        string _dllVersion = string.Empty;
        /// <summary>
        /// Filled from dns_version in the constructor, only after EnsureInit succeeds.
        /// </summary>
        public string DllVersion
        {
            get => _dllVersion;
            set => Set("DllVersion", ref _dllVersion, value);
        }

        /// <summary>
        /// Each command is bound in the constructor; all but RemoveZoneCommand ignore their
        /// parameter, while RemoveZoneCommand receives the zone row to delete.
        /// </summary>
        public ICommand StartServerCommand { get; }
        public ICommand StopServerCommand { get; }
        public ICommand AddZoneCommand { get; }
        public ICommand RemoveZoneCommand { get; }
        public ICommand LookupCommand { get; }
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Created only when the global debug setting is on; every use below goes through ?. so
        /// that with no server the broadcasts are simply dropped.
        /// </summary>
        DebugTcpServer _debugTcpServer;

        // persistent debug log
        static readonly string _logPath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.LocalApplicationData),
                "personaldnsserver-debug.log");
        /// <summary>
        /// Appends one timestamped line to the debug log file in local application data; any I/O
        /// error is swallowed so logging never throws into its callers, including the catch blocks
        /// that call it.
        /// </summary>
        static void Log(string msg)
        {
            try
            {
                System.IO.File.AppendAllText(_logPath,
                    $"[{DateTime.Now:HH-mm-ss.fff}] {msg}\n");
            }
            catch { }
        }

        /// <summary>
        /// If init fails, the view model is still built, with DllVersion left empty and the message
        /// in StatusMessage; later commands try init again because EnsureInit records only success.
        /// </summary>
        public PersonalDNSServerPageViewModel()
        {
            Log("VM ctor");
            _serverStatusColor = new SolidColorBrush(Colors.Gray);
            StartServerCommand = new SimpleCommand(_ => StartServer());
            StopServerCommand = new SimpleCommand(_ => StopServer());
            AddZoneCommand = new SimpleCommand(_ => AddZone());
            RemoveZoneCommand = new XamlCommand<DnsZone_Item>(z => RemoveZone(z));
            LookupCommand = new SimpleCommand(_ => Lookup());
            RefreshCommand = new SimpleCommand(_ => RefreshAll());
            try
            {
                EnsureInit();
                // Read only after EnsureInit succeeds, and a failure in either call lands in the
                // same catch.
                DllVersion = DnsInterop.dns_version();
                Log("dns_version = " + DllVersion);
            }
            catch (Exception ex)
            {
                Log("init FAILED: " + ex);
                StatusMessage = ex.Message;
            }

            // TCP debug server — only when enabled in the global settings.
            try
            {
                if (AppGlobalSettings.IsDebuggerTcpEnabled)
                {
                    // The debug server is given HandleDebugCommand for incoming text and a
                    // callback that reports IsBusy as 1 or 0.
                    _debugTcpServer = new DebugTcpServer(
                        19223,
                        HandleDebugCommand,
                        () => IsBusy ? 1 : 0);
                    _debugTcpServer.Start();
                }
                Log("TCP debug server started on 19223");
            }
            catch (Exception ex)
            {
                Log("TCP debug start FAILED: " + ex);
            }
        }

        // ── Engine init ──────────────────────────────────────────────────────
        bool _dnsInitialized;
        /// <summary>
        /// Resolved on each access from the app's local storage folder; this is the zone file
        /// passed to dns_init.
        /// </summary>
        private string ZoneFilePath
        {
            get => System.IO.Path.Combine(
                Windows.Storage.ApplicationData.Current.LocalFolder.Path,
                "dns-zones.conf");
        }

        /// <summary>
        /// Sets the flag only after dns_init returns 0, so a failed init throws and the next caller
        /// attempts it again. The empty zone file is created first so dns_init always receives a
        /// path that exists.
        /// </summary>
        void EnsureInit()
        {
            if (_dnsInitialized) return;
            var zonePath = ZoneFilePath;
            if (!System.IO.File.Exists(zonePath))
            {
                System.IO.File.WriteAllText(zonePath, "");
            }
            // Besides the zone path, the engine gets local and 300; any nonzero return code
            // becomes an InvalidOperationException that carries it.
            int rc = DnsInterop.dns_init(zonePath, "local", 300);
            Log($"dns_init(\"{zonePath}\") = {rc}");
            if (rc != 0)
                throw new InvalidOperationException("DNS engine failed to initialize (rc=" + rc + ")");
            _dnsInitialized = true;
        }

        // ── Server lifecycle ─────────────────────────────────────────────────
        void StartServer()
        {
            // Runs init and the native start on a worker; only the resulting property changes go
            // through IOC.RunAtUI, and any exception ends up in StatusMessage.
            Task.Run(() =>
            {
                try
                {
                    EnsureInit();
                    var bind = string.IsNullOrWhiteSpace(ListenAddress) ? "0.0.0.0" : ListenAddress.Trim();
                    int port = int.TryParse(ListenPort, out var p) ? p : 5353;
                    int rc = DnsInterop.dns_server_start(bind, port);
                    Log($"dns_server_start({bind},{port}) = {rc}");
                    IOC.RunAtUI(() =>
                    {
                        // Only rc 0 counts as started, and only then does the refresh timer begin
                        // polling.
                        if (rc == 0)
                        {
                            IsServerRunning = true;
                            StatusMessage = string.Empty;
                            StartRefreshTimer();
                        }
                        else
                        {
                            StatusMessage = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StartFailed);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log("StartServer FAILED: " + ex);
                    IOC.RunAtUI(() => StatusMessage = ex.Message);
                }
            });
        }

        void StopServer()
        {
            // The UI is marked stopped and the timer halted even when dns_server_stop throws,
            // because the RunAtUI call sits outside the try.
            Task.Run(() =>
            {
                try
                {
                    DnsInterop.dns_server_stop();
                    Log("dns_server_stop()");
                }
                catch (Exception ex)
                {
                    Log("StopServer FAILED: " + ex);
                }
                IOC.RunAtUI(() =>
                {
                    IsServerRunning = false;
                    StopRefreshTimer();
                });
            });
        }

        // ── Refresh ──────────────────────────────────────────────────────────
        DispatcherTimer _refreshTimer;

        /// <summary>
        /// Creates the timer and hooks Tick only on first use, so repeated starts reuse one timer
        /// and never attach a second handler; each tick calls RefreshAll.
        /// </summary>
        void StartRefreshTimer()
        {
            if (_refreshTimer == null)
            {
                _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                _refreshTimer.Tick += (s, e) => RefreshAll();
            }
            _refreshTimer.Start();
        }

        void StopRefreshTimer()
        {
            // Before any start the timer is null, and the null-conditional makes this call do
            // nothing.
            _refreshTimer?.Stop();
        }

        /// <summary>
        /// Takes four snapshots from the engine on a worker (stats, up to 100 log entries, the zone
        /// list and the running flag), parses them there, and applies the results in one RunAtUI
        /// batch. Each JSON block has its own empty catch, so a malformed block leaves only its own
        /// part at defaults, such as zero counters or empty lists.
        /// </summary>
        public void RefreshAll()
        {
            // Native calls off the UI thread so they never block the UI.
            Task.Run(() =>
            {
                try
                {
                    if (!_dnsInitialized) return; // engine not up yet — retry next tick
                    var statsJson = DnsInterop.dns_server_stats();
                    var logJson = DnsInterop.dns_server_query_log(100);
                    var zonesJson = DnsInterop.dns_zone_list();
                    // Only a status of 1 counts as running; this overwrites IsServerRunning on
                    // every refresh, so the displayed state follows what the engine reports.
                    bool running = (DnsInterop.dns_server_status() == 1);

                    string total = "0", local = "0", fwd = "0", nx = "0", up = "0s";
                    try
                    {
                        using var d = JsonDocument.Parse(statsJson);
                        var root = d.RootElement;
                        // GetRawText keeps each counter's JSON text verbatim, so 42 stays 42 with
                        // no parsing or reformatting.
                        if (root.TryGetProperty("queries_total", out var v)) total = v.GetRawText();
                        if (root.TryGetProperty("queries_local", out v)) local = v.GetRawText();
                        if (root.TryGetProperty("queries_forwarded", out v)) fwd = v.GetRawText();
                        if (root.TryGetProperty("nxdomain", out v)) nx = v.GetRawText();
                        // Uptime is read as a 64-bit integer, and a non-integer value throws.
                        // Because it is read last, the counters already copied are kept and up
                        // stays 0s.
                        if (root.TryGetProperty("uptime_seconds", out v)) up = FormatUptime(v.GetInt64());
                    }
                    catch { }

                    var logItems = new List<DnsQueryLog_Item>();
                    try
                    {
                        using var d = JsonDocument.Parse(logJson);
                        // Missing keys become empty strings; if an error happens part-way, the
                        // entries added before it are kept.
                        foreach (var e in d.RootElement.EnumerateArray())
                        {
                            logItems.Add(new DnsQueryLog_Item
                            {
                                Time = e.TryGetProperty("time", out var a) ? a.GetString() : "",
                                Client = e.TryGetProperty("client", out var b) ? b.GetString() : "",
                                Name = e.TryGetProperty("name", out var c) ? c.GetString() : "",
                                Type = e.TryGetProperty("type", out var t) ? t.GetString() : "",
                                Result = e.TryGetProperty("result", out var r) ? r.GetString() : ""
                            });
                        }
                    }
                    catch { }
                    logItems.Reverse(); // newest first

                    var zoneItems = new List<DnsZone_Item>();
                    try
                    {
                        using var d = JsonDocument.Parse(zonesJson);
                        foreach (var e in d.RootElement.EnumerateArray())
                        {
                            zoneItems.Add(new DnsZone_Item
                            {
                                Name = e.TryGetProperty("name", out var a) ? a.GetString() : "",
                                Ip = e.TryGetProperty("ip", out var b) ? b.GetString() : "",
                                InternalIp = e.TryGetProperty("internal_ip", out var c) ? c.GetString() : ""
                            });
                        }
                    }
                    catch { }

                    // All bound state changes happen inside this single UI callback, so the
                    // collections are touched only here.
                    IOC.RunAtUI(() =>
                    {
                        StatTotal = total;
                        StatLocal = local;
                        StatForwarded = fwd;
                        StatNxdomain = nx;
                        StatUptime = up;
                        IsServerRunning = running;

                        QueryLog.Clear();
                        foreach (var q in logItems)
                        {
                            // The brush is built in this callback, not on the worker. A result of
                            // local gives SeaGreen, forwarded DodgerBlue and nxdomain DarkOrange;
                            // anything else, including empty or different casing, gives IndianRed.
                            q.ResultBrush = new SolidColorBrush(
                                q.Result switch
                                {
                                    "local" => Colors.SeaGreen,
                                    "forwarded" => Colors.DodgerBlue,
                                    "nxdomain" => Colors.DarkOrange,
                                    _ => Colors.IndianRed
                                });
                            QueryLog.Add(q);
                        }

                        Zones.Clear();
                        foreach (var z in zoneItems)
                            Zones.Add(z);
                    });
                }
                catch (Exception ex)
                {
                    Log("RefreshAll FAILED: " + ex);
                }
            });
        }

        /// <summary>
        /// Uses three ranges. Under a minute shows seconds (45 gives 45s), and under an hour shows
        /// minutes and seconds (125 gives 2m 5s). From an hour up it shows hours and minutes with
        /// seconds dropped (3725 gives 1h 2m).
        /// </summary>
        static string FormatUptime(long secs)
        {
            if (secs < 60) return secs.ToString() + "s";
            if (secs < 3600) return (secs / 60).ToString() + "m " + (secs % 60).ToString() + "s";
            return (secs / 3600).ToString() + "h " + ((secs % 3600) / 60).ToString() + "m";
        }

        // ── Zone admin ───────────────────────────────────────────────────────
        void AddZone()
        {
            // Name and IP are trimmed before Task.Run and captured by the closure; if either is
            // empty, nothing is sent.
            var name = NewZoneName?.Trim();
            var ip = NewZoneIp?.Trim();
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(ip)) return;
            Task.Run(() =>
            {
                try
                {
                    EnsureInit();
                    // The third argument is passed as null, so the zone is added with only a name
                    // and an ip from this page.
                    var rc = DnsInterop.dns_zone_add(name, ip, null);
                    Log($"dns_zone_add({name},{ip}) = {rc}");
                    IOC.RunAtUI(() =>
                    {
                        if (rc == 0)
                        {
                            NewZoneName = string.Empty;
                            NewZoneIp = string.Empty;
                        }
                        else
                        {
                            StatusMessage = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_ZoneAddFailed);
                        }
                    });
                    // Called whether or not the add succeeded, so the zone list reflects the
                    // engine's current state either way.
                    RefreshAll();
                }
                catch (Exception ex)
                {
                    Log("AddZone FAILED: " + ex);
                }
            });
        }

        /// <summary>
        /// Deletes by name only, without calling EnsureInit; the return code is logged but not
        /// shown, and the following refresh makes the list match the engine.
        /// </summary>
        void RemoveZone(DnsZone_Item z)
        {
            if (z == null) return;
            Task.Run(() =>
            {
                try
                {
                    var rc = DnsInterop.dns_zone_remove(z.Name);
                    Log($"dns_zone_remove({z.Name}) = {rc}");
                    RefreshAll();
                }
                catch (Exception ex)
                {
                    Log("RemoveZone FAILED: " + ex);
                }
            });
        }

        // ── Lookup ───────────────────────────────────────────────────────────
        void Lookup()
        {
            var name = LookupName?.Trim();
            if (string.IsNullOrEmpty(name)) return;
            Task.Run(() =>
            {
                try
                {
                    EnsureInit();
                    // Query the engine on loopback when it is running, else the fallback resolver setting.
                    string result;
                    // IsServerRunning is read on the worker; ListenPort falls back to 5353 and the
                    // fallback port setting to 53 when their text is not an integer.
                    if (IsServerRunning)
                    {
                        int port = int.TryParse(ListenPort, out var p) ? p : 5353;
                        result = DnsInterop.DnsResolve(name, "127.0.0.1", port);
                    }
                    else
                    {
                        result = DnsInterop.DnsResolve(name, AppGlobalSettings.DnsLookupFallbackServer,
                            int.TryParse(AppGlobalSettings.DnsLookupFallbackPort, out var fp) ? fp : 53);
                    }
                    Log("lookup " + name + " -> " + result);
                    // The raw JSON goes to the log while the page shows PrettyResolve's condensed
                    // form, and a refresh follows so stats and the query log update.
                    IOC.RunAtUI(() => LookupResult = PrettyResolve(result));
                    RefreshAll();
                }
                catch (Exception ex)
                {
                    Log("Lookup FAILED: " + ex);
                    IOC.RunAtUI(() => LookupResult = ex.Message);
                }
            });
        }

        // Turn {"status":"NOERROR","answers":[{...}]} into a readable line.
        static string PrettyResolve(string json)
        {
            // Null or empty input becomes (no response). Otherwise the status comes first, then
            // each answer as type and value after a bullet separator, e.g. NOERROR  •  A 10.0.0.5.
            // A missing status shows as ?, and JSON that cannot be parsed is returned as-is.
            if (string.IsNullOrEmpty(json)) return "(no response)";
            try
            {
                using var d = JsonDocument.Parse(json);
                var root = d.RootElement;
                var status = root.TryGetProperty("status", out var s) ? s.GetString() : "?";
                var sb = new System.Text.StringBuilder(status);
                if (root.TryGetProperty("answers", out var ans))
                {
                    foreach (var a in ans.EnumerateArray())
                    {
                        var value = a.TryGetProperty("value", out var v) ? v.GetString() : "";
                        var type = a.TryGetProperty("type", out var t) ? t.GetString() : "";
                        sb.Append("  •  ").Append(type).Append(' ').Append(value);
                    }
                }
                return sb.ToString();
            }
            catch { return json; }
        }

        /// <summary>
        /// Stops the server and, only if init succeeded, shuts the engine down. Each call has its
        /// own empty catch, so a failing stop does not prevent the shutdown attempt. The timer and
        /// bound properties are left as they are.
        /// </summary>
        public void Shutdown()
        {
            try { DnsInterop.dns_server_stop(); } catch { }
            try { if (_dnsInitialized) DnsInterop.dns_shutdown(); } catch { }
        }

        /// <summary>
        /// Returns 0 at once and does the work on a worker, so replies go out as broadcast events,
        /// not as the return value: one JSON payload then a done event, or a single error event if
        /// anything throws. The first space-separated word, lower-cased, selects the command, and
        /// later words are its arguments.
        /// </summary>
        private int HandleDebugCommand(string msg)
        {
            _ = Task.Run(() =>
            {
                try
                {
                    var parts = (msg ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var cmd = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
                    string json;
                    switch (cmd)
                    {
                        case "server-start":
                            EnsureInit();
                            int port = parts.Length > 1 && int.TryParse(parts[1], out var p) ? p : 5353;
                            var rc = DnsInterop.dns_server_start("127.0.0.1", port);
                            if (rc == 0) IOC.RunAtUI(() => { ListenPort = port.ToString(); IsServerRunning = true; StartRefreshTimer(); });
                            json = $"{{\"type\":\"server-start\",\"rc\":{rc}}}";
                            break;
                        case "server-stop":
                            DnsInterop.dns_server_stop();
                            IOC.RunAtUI(() => { IsServerRunning = false; StopRefreshTimer(); });
                            // The reply carries a fixed rc of 0 regardless of what the native stop
                            // did.
                            json = "{\"type\":\"server-stop\",\"rc\":0}";
                            break;
                        case "server-status":
                            // Embeds the raw status number, so running is whatever integer the
                            // engine returns.
                            json = $"{{\"type\":\"server-status\",\"running\":{DnsInterop.dns_server_status()}}}";
                            break;
                        case "stats":
                            json = DnsInterop.dns_server_stats();
                            break;
                        case "zone-add":
                            EnsureInit();
                            // With fewer than two arguments the engine is not called and rc is
                            // reported as -1.
                            var zr = parts.Length > 2 ? DnsInterop.dns_zone_add(parts[1], parts[2], null) : -1;
                            RefreshAll();
                            json = $"{{\"type\":\"zone-add\",\"rc\":{zr}}}";
                            break;
                        case "zone-list":
                            json = DnsInterop.dns_zone_list();
                            break;
                        case "query-log":
                            json = DnsInterop.dns_server_query_log(100);
                            break;
                        case "resolve":
                            EnsureInit();
                            var rport = int.TryParse(ListenPort, out var rp) ? rp : 5353;
                            // Resolves against the local server at ListenPort; a missing name and
                            // a null result both produce the no response error payload.
                            json = (parts.Length > 1 ? DnsInterop.DnsResolve(parts[1], "127.0.0.1", rport) : null)
                                ?? "{\"type\":\"error\",\"content\":\"no response\"}";
                            break;
                        case "version":
                            // The version string is serialized so that quotes or backslashes in it
                            // still yield valid JSON.
                            json = "{\"type\":\"version\",\"value\":" + System.Text.Json.JsonSerializer.Serialize(DnsInterop.dns_version()) + "}";
                            break;
                        default:
                            json = "{\"type\":\"error\",\"content\":\"unknown command\"}";
                            break;
                    }
                    _debugTcpServer?.BroadcastEvent(json);
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"done\"}");
                }
                catch (Exception ex)
                {
                    // The exception message is serialized for the same reason, and no done event
                    // follows an error.
                    _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":" + System.Text.Json.JsonSerializer.Serialize(ex.Message) + "}");
                }
            });
            return 0;
        }
    }
}
