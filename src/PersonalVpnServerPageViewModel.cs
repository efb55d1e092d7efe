/*
 * Backs the personal VPN server page and drives the native VPN library through VpnInterop. It
 * holds the listen port, pre-shared key and public address that the user edits, and writes them to
 * local app settings on each change. Start and stop run on a thread-pool task so the native calls
 * do not block the UI, then report back through IOC.RunAtUI, where IsServerRunning, IsBusy and
 * StatusMessage are updated. A two-second DispatcherTimer polls the peer count while the server
 * runs. When the debugger setting is on, a TCP debug server on port 19226 accepts text commands
 * that call the same native functions and broadcast JSON replies.
 */
using System.IO;
using System.Text.Json;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;

namespace WhisperUI;

/// <summary>
/// 个人 VPN 服务器页面的 ViewModel。
/// </summary>
[Singleton]
public class PersonalVpnServerPageViewModel : ViewModelBase
{
    // —— 静态 native 日志（始终可用，不受 DebuggerTcp 开关影响）——
    private static readonly string _logPath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "personalvpnserver-debug.log");
    /// <summary>
    /// Appends a timestamped line to a file in local application data. Any I/O error is swallowed,
    /// so logging can never throw into the constructor or the background tasks that call it.
    /// </summary>
    private static void Log(string msg)
    {
        try { File.AppendAllText(_logPath, $"[{DateTime.Now:HH-mm-ss.fff}] {msg}\n"); } catch { }
    }

    // —— 运行状态 ——
    private bool _isServerRunning;
    public bool IsServerRunning
    {
        get => _isServerRunning;
        set
        {
            Set(nameof(IsServerRunning), ref _isServerRunning, value);
            // The derived properties below have no setters of their own. This setter therefore
            // swaps the status brush and raises their change notifications whenever the running
            // state is assigned.
            ServerStatusColor = new SolidColorBrush(value ? Colors.LimeGreen : Colors.Gray);
            RaisePropertyChanged(nameof(ServerStatusText));
            RaisePropertyChanged(nameof(StartButtonVisible));
            RaisePropertyChanged(nameof(StopButtonVisible));
            RaisePropertyChanged(nameof(ClientCardVisible));
        }
    }
    public string ServerStatusText => IsServerRunning ? Extension.Translate("PersonalVpnServer_Running") : Extension.Translate("PersonalVpnServer_Stopped");
    private Brush _serverStatusColor;
    public Brush ServerStatusColor { get => _serverStatusColor; set => Set(nameof(ServerStatusColor), ref _serverStatusColor, value); }
    public bool StartButtonVisible => !IsServerRunning;
    public bool StopButtonVisible => IsServerRunning;
    public bool ClientCardVisible => IsServerRunning;

    // —— Settings ——
    private string _listenPort = AppGlobalSettings.PersonalVpnServerDefaultListenPort;
    public string ListenPort
    {
        get => _listenPort;
        // Each assignment persists all three settings at once through SaveSettings.
        set { Set(nameof(ListenPort), ref _listenPort, value); SaveSettings(); }
    }

    private string _psk = string.Empty;
    public string Psk
    {
        get => _psk;
        set { Set(nameof(Psk), ref _psk, value); SaveSettings(); }
    }

    private string _publicAddr = string.Empty;
    public string PublicAddr
    {
        get => _publicAddr;
        // The client hint depends on the address, so it is regenerated before the settings are
        // saved.
        set { Set(nameof(PublicAddr), ref _publicAddr, value); RefreshHint(); SaveSettings(); }
    }

    private string _clientHintText = string.Empty;
    public string ClientHintText { get => _clientHintText; set => Set(nameof(ClientHintText), ref _clientHintText, value); }

    // —— Stats ——
    private int _peerCount;
    public int PeerCount
    {
        get => _peerCount;
        set { Set(nameof(PeerCount), ref _peerCount, value); RaisePropertyChanged(nameof(PeerCountText)); }
    }
    /// <summary>
    /// The translated resource is used as a format string with PeerCount as its argument. The
    /// PeerCount setter raises the notification for this text.
    /// </summary>
    public string PeerCountText => string.Format(Extension.Translate("PersonalVpnServer_PeerCount"), PeerCount);

    private string _statusMessage = string.Empty;
    public string StatusMessage { get => _statusMessage; set => Set(nameof(StatusMessage), ref _statusMessage, value); }

    private bool _isBusy;
    public bool IsBusy { get => _isBusy; set => Set(nameof(IsBusy), ref _isBusy, value); }

    private string _engineVersion = "-";
    public string EngineVersion { get => _engineVersion; set => Set(nameof(EngineVersion), ref _engineVersion, value); }

    /// <summary>
    /// True only while LoadSettings runs, which makes SaveSettings a no-op during that window.
    /// </summary>
    private bool _loadingSettings;

    // —— 远程调试 ——
    private DebugTcpServer? _debugTcpServer;

    // —— Commands ——
    public ICommand StartServerCommand { get; }
    public ICommand StopServerCommand { get; }
    public ICommand CopyHintCommand { get; }

    // —— 轮询 ——
    private Microsoft.UI.Xaml.DispatcherTimer _pollTimer;

    public PersonalVpnServerPageViewModel()
    {
        Log("VM ctor");
        _serverStatusColor = new SolidColorBrush(Colors.Gray);
        StartServerCommand = new SimpleCommand(_ => StartServer());
        StopServerCommand = new SimpleCommand(_ => StopServer());
        CopyHintCommand = new SimpleCommand(_ =>
        {
            try
            {
                var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(ClientHintText);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
                StatusMessage = Extension.Translate("PersonalVpnServer_HintCopied");
            }
            catch { }
        });

        // Settings are loaded before RefreshHint so the first hint uses the stored public address.
        // The version call is wrapped because a missing or failing native library would otherwise
        // abort construction.
        LoadSettings();
        RefreshHint();
        try { EngineVersion = VpnInterop.vpn_version(); } catch (Exception e) { Log("vpn_version FAILED: " + e); }

        // TCP 远程调试服务器（端口 19226）
        try
        {
            if (AppGlobalSettings.IsDebuggerTcpEnabled)
            {
                // Incoming commands are routed to HandleDebugCommand. The third argument reports
                // the busy state to the debug server as 1 or 0.
                _debugTcpServer = new DebugTcpServer(
                    19226,
                    HandleDebugCommand,
                    () => IsBusy ? 1 : 0);
                _debugTcpServer.Start();
                Log("TCP debug server started on 19226");
            }
        }
        catch (Exception e) { Log("TCP debug start FAILED: " + e); }

        // 轮询 peer 数量
        _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        // Ticks run on the UI thread, so PeerCount can be assigned directly. Polling is skipped
        // while stopped, and a native failure is ignored, which leaves the last count in place.
        _pollTimer.Tick += (s, e) =>
        {
            if (IsServerRunning)
            {
                try { PeerCount = VpnInterop.vpn_peer_count(); } catch { }
            }
        };
        _pollTimer.Start();
    }

    private void RefreshHint()
    {
        // With no address entered, a placeholder is passed so the native side still produces a
        // hint. If the call throws, the previous ClientHintText stays as it was.
        string addr = string.IsNullOrWhiteSpace(PublicAddr) ? "YOUR.PUBLIC.IP" : PublicAddr.Trim();
        try { ClientHintText = VpnInterop.vpn_client_hint(addr); }
        catch (Exception e) { Log("client_hint FAILED: " + e); }
    }

    private string BuildConfigJson()
    {
        // Serializes, for example, ListenPort "4500" and Psk "abc" to
        // {"listen_port":4500,"psk":"abc"}. A ListenPort that does not parse, such as "abc",
        // becomes 500.
        return JsonSerializer.Serialize(new
        {
            listen_port = int.TryParse(ListenPort, out int p) ? p : 500,
            psk = Psk ?? string.Empty,
        });
    }

    /// <summary>启动 native。</summary>
    private int DoStart()
    {
        string cfg = BuildConfigJson();
        Log("vpn_start(listen_port=" + ListenPort + ")");
        int rc = VpnInterop.vpn_start(cfg);
        // The native last-error text is logged after every attempt, including successful ones. The
        // raw code is then returned, and both callers treat 0 as success.
        Log("start rc = " + rc + " err = " + VpnInterop.vpn_last_error());
        return rc;
    }

    /// <summary>开启 VPN 服务器。</summary>
    private void StartServer()
    {
        // Checks run in order: already running, empty key, then a port outside 1–65535 (for
        // example "0" or "70000"). Each rejection only sets a translated status message and starts
        // nothing.
        if (IsServerRunning) return;
        if (string.IsNullOrWhiteSpace(Psk))
        {
            StatusMessage = Extension.Translate("PersonalVpnServer_PskFirst");
            return;
        }
        if (!int.TryParse(ListenPort, out int port) || port <= 0 || port > 65535)
        {
            StatusMessage = Extension.Translate("PersonalVpnServer_BadPort");
            return;
        }

        // IsBusy is set on the UI thread before the task starts and is cleared only inside the UI
        // callback below.
        IsBusy = true;
        StatusMessage = Extension.Translate("PersonalVpnServer_Starting");

        _ = Task.Run(() =>
        {
            // rc starts at -1, so an exception thrown before DoStart returns is still reported as
            // a failure.
            int rc = -1;
            string? err = null;
            try
            {
                rc = DoStart();
                if (rc != 0)
                {
                    // The error text is read right after a non-zero code, on the same thread that
                    // made the failed call.
                    err = VpnInterop.vpn_last_error();
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                Log("StartServer FAILED: " + e);
            }

            // All UI-bound properties are changed only inside RunAtUI, never from the worker
            // thread.
            IOC.RunAtUI(() =>
            {
                IsBusy = false;

                if (rc == 0)
                {
                    IsServerRunning = true;
                    StatusMessage = string.Empty;
                    RefreshHint();
                }
                else
                {
                    // A native or exception message takes priority. Without one, the translated
                    // failure format shows the code, for example -1 when DoStart threw with an
                    // empty message.
                    StatusMessage = string.IsNullOrEmpty(err)
                        ? string.Format(Extension.Translate("PersonalVpnServer_StartFailed"), rc)
                        : err!;
                }
            });
        });
    }

    /// <summary>关闭 VPN 服务器。</summary>
    private void StopServer()
    {
        if (!IsServerRunning) return;

        IsBusy = true;

        _ = Task.Run(() =>
        {
            // Failures here are only logged. The UI callback still resets the page to stopped with
            // zero peers, whatever vpn_stop did.
            try { VpnInterop.vpn_stop(); }
            catch (Exception e) { Log("StopServer FAILED: " + e); }

            IOC.RunAtUI(() =>
            {
                IsBusy = false;
                IsServerRunning = false;
                PeerCount = 0;
                StatusMessage = string.Empty;
            });
        });
    }

    public void Shutdown()
    {
        // Stops the native server only when vpn_status reports 1. Errors are ignored so
        // application shutdown can proceed.
        try { if (VpnInterop.vpn_status() == 1) VpnInterop.vpn_stop(); } catch { }
    }

    // —— 设置持久化 ——

    private void LoadSettings()
    {
        _loadingSettings = true;
        try
        {
            var s = ApplicationData.Current.LocalSettings.Values;
            // Backing fields are assigned directly, so no change notifications fire and no saves
            // are triggered. A stored value that is not a string falls back to the default port or
            // an empty string.
            if (s.TryGetValue("PVS_ListenPort", out var lp)) _listenPort = lp as string ?? AppGlobalSettings.PersonalVpnServerDefaultListenPort;
            if (s.TryGetValue("PVS_Psk", out var psk)) _psk = psk as string ?? "";
            if (s.TryGetValue("PVS_PublicAddr", out var pa)) _publicAddr = pa as string ?? "";
        }
        catch (Exception e) { Log("LoadSettings FAILED: " + e); }
        // This reset sits outside the try, so an exception while reading cannot leave saving
        // disabled for good.
        _loadingSettings = false;
    }

    private void SaveSettings()
    {
        // All three keys are rewritten on each call, whichever property changed.
        if (_loadingSettings) return;
        try
        {
            var s = ApplicationData.Current.LocalSettings.Values;
            s["PVS_ListenPort"] = ListenPort;
            s["PVS_Psk"] = Psk;
            s["PVS_PublicAddr"] = PublicAddr;
        }
        catch (Exception e) { Log("SaveSettings FAILED: " + e); }
    }

    #region 远程调试命令处理

    /// <summary>
    /// Always returns 0 at once; the real outcome goes out as broadcast events. Normally that is
    /// one JSON result followed by {"type":"done"}, or a single error event if an exception is
    /// thrown.
    /// </summary>
    private int HandleDebugCommand(string msg)
    {
        // 注意：必须在这里 Task.Run 返回，避免阻塞 TCP 读取线程
        _ = Task.Run(() =>
        {
            try
            {
                // Splits on spaces, lowercases the first token as the command and keeps the rest
                // as arguments. For example, "VPN-START 4500 secret" gives cmd "vpn-start", port
                // "4500" and key "secret".
                var parts = (msg ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var cmd = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
                string json;
                switch (cmd)
                {
                    case "version":
                        json = "{\"type\":\"version\",\"value\":" + JsonSerializer.Serialize(VpnInterop.vpn_version()) + "}";
                        break;
                    case "vpn-start":
                        if (parts.Length >= 3)
                        {
                            // The port and key are applied through the properties on the UI
                            // thread, so they are also saved and bound. This background task waits
                            // on the event until they are set, so DoStart then builds its config
                            // from the new values. The finally ends the wait even if a setter
                            // throws.
                            using var applied = new System.Threading.ManualResetEventSlim(false);
                            IOC.RunAtUI(() => { try { ListenPort = parts[1]; Psk = parts[2]; } finally { applied.Set(); } });
                            applied.Wait();
                        }
                        int rc = DoStart();
                        // Only success changes the UI state here, and IsBusy is left untouched on
                        // this path.
                        if (rc == 0) IOC.RunAtUI(() => { IsServerRunning = true; RefreshHint(); });
                        json = "{\"type\":\"vpn-start\",\"rc\":" + rc + ",\"err\":" + JsonSerializer.Serialize(VpnInterop.vpn_last_error()) + "}";
                        break;
                    case "vpn-stop":
                        VpnInterop.vpn_stop();
                        // The reply carries a fixed rc of 0; vpn_stop's own return value is not
                        // read.
                        IOC.RunAtUI(() => { IsServerRunning = false; PeerCount = 0; });
                        json = "{\"type\":\"vpn-stop\",\"rc\":0}";
                        break;
                    case "status":
                        json = VpnInterop.vpn_status_json();
                        break;
                    case "peers":
                        json = VpnInterop.vpn_peers_json();
                        break;
                    case "hint":
                        // Uses the second token as the address, or the same placeholder that
                        // RefreshHint uses.
                        json = VpnInterop.vpn_client_hint(parts.Length >= 2 ? parts[1] : "YOUR.PUBLIC.IP");
                        break;
                    case "last-error":
                        json = "{\"type\":\"last-error\",\"value\":" + JsonSerializer.Serialize(VpnInterop.vpn_last_error()) + "}";
                        break;
                    default:
                        json = "{\"type\":\"error\",\"content\":\"unknown command\"}";
                        break;
                }
                // The null-conditional skips broadcasting when no debug server was created.
                _debugTcpServer?.BroadcastEvent(json);
                _debugTcpServer?.BroadcastEvent("{\"type\":\"done\"}");
            }
            catch (Exception e)
            {
                Log("HandleDebugCommand FAILED: " + e);
                _debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":" + JsonSerializer.Serialize(e.Message) + "}");
            }
        });
        return 0;
    }

    #endregion
}
