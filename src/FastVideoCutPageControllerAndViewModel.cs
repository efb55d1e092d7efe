/*
 * Drives a fast video trimming screen on top of a native cutting engine reached through P/Invoke.
 * Opening a file probes it through the engine, and the JSON reply fills in the duration, the
 * keyframe list and a media summary. In and out points are taken from the preview position and
 * kept at least 100 ms apart. Starting a cut opens an engine session and polls its status and
 * progress on a background task. The final result is then handed to the UI thread, which updates
 * the status and frees the session. An optional TCP debug server accepts text commands and
 * broadcasts JSON events to its clients.
 */
using bosxixi.Platform.Environment;
using bosxixi.Platform.Security;
using bosxixi.Platform.System;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using WinRT.Interop;

namespace WhisperUI;

/// <summary>
/// 视频剪辑前端 — "快速视频剪辑" (Fast Video Cut).
/// 本 VM 只负责引擎交互 + UI 状态绑定.
/// </summary>
[Singleton]
public class FastVideoCutPageViewModel : ViewModelBase
{
    private DebugTcpServer _debugTcpServer;
    /// <summary>
    /// Id of the engine session started from the UI, or -1 when none is active; CancelCommand and
    /// Finish depend on this sentinel.
    /// </summary>
    private int _sessionId = -1;
    private string _inputPath;
    private string _inputFileName = "";
    private string _mediaInfoText = "";
    private long _durationMs;
    /// <summary>
    /// Keyframe times from the last probe. SnapToKeyframe expects them in ascending order, because
    /// it stops scanning at the first keyframe past the target.
    /// </summary>
    private long[] _keyframesMs = Array.Empty<long>();
    private string _statusText = "";
    private string _lastOutputPath = "";
    private bool _hasVideo;
    private double _inMs;
    private double _outMs;
    private double _progressPercent;
    private bool _isRunning;
    /// <summary>
    /// Same value as VideocutInterop.STATE_DONE. The polling loops treat any status at or above it,
    /// or below zero, as the end of a session.
    /// </summary>
    private const int STATE_DONE_LOCAL = 3; // VIDEOCUT_STATE_DONE

    /// <summary>诊断日志 — 写到 %LocalAppData%/fastvideocut-debug.log</summary>
    private static readonly string _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "fastvideocut-debug.log");
    /// <summary>
    /// Logging must never break the caller, so any I/O failure is swallowed. Each entry gets a
    /// local timestamp with milliseconds.
    /// </summary>
    private static void Log(string msg) { try { File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n"); } catch { } }
    /// <summary>
    /// Raised with the file path once a probe succeeds, so a view can point its player at the new
    /// source.
    /// </summary>
    public event Action<string> VideoSourceChanged;
    public event Action<long> SeekRequested;

    /// <summary>
    /// Position written by the view; SetIn and SetOut copy it into the cut range.
    /// </summary>
    public double CurrentPreviewMs { get; set; }

    public SimpleCommand OpenFileCommand { get; }
    public SimpleCommand CutCommand { get; }
    public SimpleCommand CancelCommand { get; }
    public SimpleCommand SetInCommand { get; }
    public SimpleCommand SetOutCommand { get; }

    public string InputPath { get => _inputPath; set => Set(nameof(InputPath), ref _inputPath, value); }
    public string InputFileName { get => _inputFileName; set => Set(nameof(InputFileName), ref _inputFileName, value); }
    public string MediaInfoText { get => _mediaInfoText; set => Set(nameof(MediaInfoText), ref _mediaInfoText, value); }
    public long DurationMs { get => _durationMs; set { Set(nameof(DurationMs), ref _durationMs, value); RaisePropertyChanged(nameof(DurationMsDouble)); } }
    /// <summary>
    /// Falls back to 1 when no duration is known, so a binding never receives 0 here.
    /// </summary>
    public double DurationMsDouble => _durationMs > 0 ? _durationMs : 1;
    public bool HasVideo { get => _hasVideo; set { Set(nameof(HasVideo), ref _hasVideo, value); RaisePropertyChanged(nameof(EditorVisibility)); RaisePropertyChanged(nameof(PlaceholderVisibility)); } }
    public Visibility EditorVisibility => _hasVideo ? Visibility.Visible : Visibility.Collapsed;
    public Visibility PlaceholderVisibility => _hasVideo ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>剪辑入点(ms)</summary>
    public double InMs
    {
        get => _inMs;
        set
        {
            // Keeps the in point in [0, out - 100] once an out point exists. Example: with out at
            // 5000, setting 4950 stores 4900. With out at 50, the upper bound becomes -50 and
            // Math.Max lifts the result to 0.
            var clamped = Math.Max(0, Math.Min(value, _outMs > 0 ? _outMs - 100 : value));
            Set(nameof(InMs), ref _inMs, clamped);
            RaisePropertyChanged(nameof(InTimeText));
            RaisePropertyChanged(nameof(SnapText));
            RaisePropertyChanged(nameof(CutRangeText));
        }
    }

    /// <summary>剪辑出点(ms)</summary>
    public double OutMs
    {
        get => _outMs;
        set
        {
            // Keeps the out point at least 100 ms after the in point, capped at the duration when
            // one is known. Example: with in at 2000 and a duration of 10000, setting 2050 gives
            // 2100 and setting 12000 gives 10000. The duration cap is applied last, so it wins
            // over the 100 ms gap.
            var clamped = Math.Min(_durationMs > 0 ? _durationMs : value, Math.Max(value, _inMs + 100));
            Set(nameof(OutMs), ref _outMs, clamped);
            RaisePropertyChanged(nameof(OutTimeText));
            RaisePropertyChanged(nameof(CutRangeText));
        }
    }

    public string InTimeText => FormatMs((long)_inMs);
    public string OutTimeText => FormatMs((long)_outMs);
    public string SnapText
    {
        get
        {
            // SnapText is empty when the in point already sits on a keyframe or no keyframes are
            // known. Otherwise it shows the earlier keyframe that SnapToKeyframe picks.
            var snapped = SnapToKeyframe((long)_inMs);
            if (snapped == (long)_inMs) return "";
            return string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_SnapInfo), FormatMs(snapped));
        }
    }

    public string CutRangeText =>
        string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Range),
            FormatMs((long)_inMs), FormatMs((long)_outMs), FormatMs((long)(_outMs - _inMs)));

    public string StatusText { get => _statusText; set => Set(nameof(StatusText), ref _statusText, value); }
    public double ProgressPercent { get => _progressPercent; set => Set(nameof(ProgressPercent), ref _progressPercent, value); }
    public bool IsRunning { get => _isRunning; set { Set(nameof(IsRunning), ref _isRunning, value); RaisePropertyChanged(nameof(IsNotRunning)); RaisePropertyChanged(nameof(CutButtonVisibility)); RaisePropertyChanged(nameof(CancelButtonVisibility)); RaisePropertyChanged(nameof(ProgressVisibility)); } }
    public bool IsNotRunning => !_isRunning;
    public Visibility CutButtonVisibility => _isRunning ? Visibility.Collapsed : Visibility.Visible;
    public Visibility CancelButtonVisibility => _isRunning ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ProgressVisibility => _isRunning ? Visibility.Visible : Visibility.Collapsed;
    public string LastOutputPath { get => _lastOutputPath; set => Set(nameof(LastOutputPath), ref _lastOutputPath, value); }

    public FastVideoCutPageViewModel()
    {
        Log("VM ctor");
        // The command is a fire-and-forget async lambda; OpenFileAsync catches its own exceptions.
        OpenFileCommand = new SimpleCommand(async _ => await OpenFileAsync());
        CutCommand = new SimpleCommand(_ => StartCut());
        CancelCommand = new SimpleCommand(_ =>
        {
            // Only asks the engine to cancel. The polling task then sees the cancelled status and
            // runs Finish, which resets the UI.
            if (_sessionId >= 0) VideocutInterop.videocut_cancel(_sessionId);
        });
        SetInCommand = new SimpleCommand(_ => InMs = CurrentPreviewMs);
        SetOutCommand = new SimpleCommand(_ => OutMs = CurrentPreviewMs);

        TryStartDebugTcpServer();

        // Version returns an empty string when the native library cannot be called, and that empty
        // string is what selects the engine failure message.
        var ver = VideocutInterop.Version();
        Log("DLL version: '" + ver + "'");
        StatusText = string.IsNullOrEmpty(ver)
            ? "Engine failed to load"
            : XamarinExtension.Translate(LocalizationUI.FastVideoCut_Ready);
    }

    private async Task OpenFileAsync()
    {
        try
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            foreach (var ext in new[] { ".mp4", ".mkv", ".mov", ".avi", ".webm", ".ts", ".m4v", ".wmv" })
                picker.FileTypeFilter.Add(ext);
            // The picker must be bound to the main window's handle before it can be shown from a
            // desktop app.
            InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
            var file = await picker.PickSingleFileAsync();
            if (file != null) LoadFile(file.Path);
        }
        catch (Exception ex)
        {
            Log($"OpenFile error: {ex.Message}");
            StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Error), ex.Message);
        }
    }

    public void LoadFile(string path)
    {
        Log($"LoadFile: {path}");
        // The probe reply is JSON text; it is logged cut to 300 characters before any parsing.
        var rj = VideocutInterop.Probe(path);
        Log("probe: " + rj.Substring(0, Math.Min(rj.Length, 300)));
        try
        {
            using var doc = JsonDocument.Parse(rj);
            var root = doc.RootElement;
            // A missing or false "ok" field stops loading and leaves the previous video's state
            // untouched.
            if (!root.TryGetProperty("ok", out var okEl) || !okEl.GetBoolean())
            {
                var errMsg = root.TryGetProperty("error", out var e) ? e.GetString() : "unknown";
                StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Error), errMsg);
                return;
            }
            // Only "keyframes_ms" is optional. A missing "duration_ms" or "streams" throws and is
            // reported through the catch below.
            var dur = root.GetProperty("duration_ms").GetInt64();
            var kfList = new List<long>();
            if (root.TryGetProperty("keyframes_ms", out var kfArr))
                foreach (var k in kfArr.EnumerateArray()) kfList.Add(k.GetInt64());
            _keyframesMs = kfList.ToArray();

            var videoCodec = ""; var audioCodec = ""; int w = 0, h = 0; double fps = 0;
            var streams = root.GetProperty("streams");
            foreach (var s in streams.EnumerateArray())
            {
                var type = s.GetProperty("type").GetString();
                // Only the first video stream and the first audio stream are described; later
                // streams of the same type are ignored.
                if (type == "video" && videoCodec == "")
                {
                    videoCodec = s.GetProperty("codec").GetString() ?? "";
                    w = s.GetProperty("width").GetInt32(); h = s.GetProperty("height").GetInt32();
                    fps = s.GetProperty("fps").GetDouble();
                }
                else if (type == "audio" && audioCodec == "")
                {
                    audioCodec = s.GetProperty("codec").GetString() ?? "";
                }
            }
            InputPath = path;
            InputFileName = Path.GetFileName(path);
            // DurationMs must be set before OutMs, because the OutMs setter caps against
            // _durationMs. Example: with an old duration of 5000 and a new one of 20000, the other
            // order would store an out point of 5000.
            DurationMs = dur;
            // Setting InMs to 0 always stores 0, whatever the old out point was, so the whole file
            // becomes the default range.
            InMs = 0;
            OutMs = dur;
            MediaInfoText = $"{videoCodec} {w}x{h} {fps:F2}fps" + (audioCodec != "" ? $" + {audioCodec}" : "")
                + $" • {FormatMs(dur)} • {_keyframesMs.Length} keyframes";
            HasVideo = true;
            StatusText = XamarinExtension.Translate(LocalizationUI.FastVideoCut_Loaded);
            VideoSourceChanged?.Invoke(path);
        }
        catch (Exception ex)
        {
            Log($"LoadFile parse error: {ex}");
            StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Error), ex.Message);
        }
    }

    /// <summary>把 ms 吸附到最近的 keyframe (不超过 ms 的最近一个)</summary>
    private long SnapToKeyframe(long ms)
    {
        // Scans ascending keyframes for the last one not after ms. Example: with [0, 2000, 4000],
        // 3500 snaps to 2000 and 4000 stays 4000.
        if (_keyframesMs.Length == 0) return ms;
        long best = _keyframesMs[0];
        foreach (var k in _keyframesMs)
        {
            if (k <= ms && k > best) best = k;
            if (k > ms) break;
        }
        // When even the first keyframe lies after ms, there is no earlier keyframe and 0 is
        // returned. Example: [500, ...] with ms 300 gives 0.
        return best > ms ? 0 : best;
    }

    private void StartCut()
    {
        // Ignored while a cut runs or before any file is loaded.
        if (IsRunning || string.IsNullOrEmpty(InputPath)) return;
        if (OutMs - InMs < 100) { StatusText = XamarinExtension.Translate(LocalizationUI.FastVideoCut_InvalidRange); return; }

        var dir = Path.GetDirectoryName(InputPath) ?? "";
        var baseName = Path.GetFileNameWithoutExtension(InputPath);
        var ext = Path.GetExtension(InputPath);
        var outPath = Path.Combine(dir, baseName + "_cut" + ext);
        int n = 1;
        while (File.Exists(outPath)) outPath = Path.Combine(dir, $"{baseName}_cut{++n}{ext}");

        Log($"cut: {InputPath} -> {outPath} [{(long)InMs}, {(long)OutMs}]");
        var endMs = (long)OutMs;
        // When the out point reaches the duration, -1 is passed to the engine instead of an end
        // time.
        if (endMs >= DurationMs) endMs = -1;
        var id = VideocutInterop.videocut_start(InputPath, outPath, (long)InMs, endMs);
        // A negative id means the engine refused to start; it is shown in the status and no
        // session state is changed.
        if (id < 0)
        {
            StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Error), $"start {id}");
            return;
        }
        _sessionId = id;
        IsRunning = true;
        ProgressPercent = 0;
        StatusText = XamarinExtension.Translate(LocalizationUI.FastVideoCut_Cutting);

        // The task polls every 150 ms until a terminal or negative status. Progress values are
        // pushed to the UI thread because bound properties are set there.
        _ = Task.Run(() =>
        {
            try
            {
                while (true)
                {
                    var s = VideocutInterop.videocut_status(id);
                    var prog = VideocutInterop.Progress(id);
                    try
                    {
                        // A progress reply that is not valid JSON, or has no "percent" field, is
                        // skipped without stopping the loop.
                        using var d = JsonDocument.Parse(prog);
                        var pct = d.RootElement.GetProperty("percent").GetDouble();
                        IOC.RunAtUI(() => ProgressPercent = pct);
                    }
                    catch { }
                    if (s >= STATE_DONE_LOCAL || s < 0) { Finish(id, s); return; }
                    System.Threading.Thread.Sleep(150);
                }
            }
            catch (Exception ex)
            {
                Log($"poll error: {ex}");
                // A failure while polling is treated as an engine error, so Finish still frees the
                // session and clears IsRunning.
                Finish(id, (int)VideocutInterop.STATE_ERROR);
            }
        });
    }

    private void Finish(int id, int state)
    {
        // Read on the polling thread, before the switch to the UI thread, so the session is still
        // open when its result is read.
        var rj = VideocutInterop.Result(id);
        Log($"finish state={state} result={rj}");
        IOC.RunAtUI(() =>
        {
            try
            {
                // Negative statuses and STATE_ERROR both fall through to the error branch.
                if (state == STATE_DONE_LOCAL)
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(rj);
                        var root = doc.RootElement;
                        var outP = root.GetProperty("out_path").GetString() ?? "";
                        var outSz = root.GetProperty("out_size_bytes").GetInt64();
                        var elapsed = root.GetProperty("elapsed_ms").GetInt64();
                        LastOutputPath = outP;
                        StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Done), Path.GetFileName(outP), FormatBytes(outSz), elapsed);
                    }
                    catch { StatusText = XamarinExtension.Translate(LocalizationUI.FastVideoCut_DoneSimple); }
                    ProgressPercent = 100;
                    // 全局诊断 TCP 事件 (TCP 客户端/控制台收到的广播消息)
                    BroadcastTcp($"{{\"type\":\"done\",\"result\":{rj}}}");
                }
                else if (state == (int)VideocutInterop.STATE_CANCELLED)
                {
                    StatusText = XamarinExtension.Translate(LocalizationUI.FastVideoCut_Cancelled);
                    BroadcastTcp("{\"type\":\"cancelled\"}");
                }
                else
                {
                    string err = "";
                    try { using var d = JsonDocument.Parse(rj); if (d.RootElement.TryGetProperty("error", out var e)) err = e.GetString(); } catch { }
                    StatusText = string.Format(XamarinExtension.Translate(LocalizationUI.FastVideoCut_Error), err);
                    // Double quotes in the message become apostrophes so the hand-built JSON
                    // string stays well formed.
                    BroadcastTcp("{\"type\":\"error\",\"content\":\"" + (err ?? "").Replace("\"", "'") + "\"}");
                }
            }
            finally
            {
                // Runs on every path, so the buttons come back and the native session is freed
                // exactly once per UI cut.
                IsRunning = false;
                VideocutInterop.videocut_free(id);
                _sessionId = -1;
            }
        });
    }

    // ─── helpers ───
    private static string FormatMs(long ms)
    {
        // Shows tenths of a second and adds an hour field only at one hour or more. Example: 65400
        // gives 1:05.4 and 3725400 gives 1:02:05.4.
        var ms2 = TimeSpan.FromMilliseconds(ms);
        return ms2.TotalHours >= 1 ? $"{(int)ms2.TotalHours}:{ms2.Minutes:D2}:{ms2.Seconds:D2}.{ms2.Milliseconds / 100}"
                                   : $"{ms2.Minutes}:{ms2.Seconds:D2}.{ms2.Milliseconds / 100}";
    }
    private static string FormatBytes(long bytes)
    {
        string[] u = { "B", "KB", "MB", "GB" };
        int i = 0; double v = bytes;
        // Divides by 1024 up to GB. Example: 1536 gives 1.5 KB, and anything beyond GB stays in
        // GB, such as 5120.0 GB.
        while (v >= 1024 && i < u.Length - 1) { v /= 1024; i++; }
        return $"{v:F1} {u[i]}";
    }

    // ─── TCP debug server ───
    private void TryStartDebugTcpServer()
    {
        // The server exists only when the global setting enables it. Otherwise _debugTcpServer
        // stays null and BroadcastTcp does nothing.
        if (!AppGlobalSettings.IsDebuggerTcpEnabled) return;
        try
        {
            // The message callback catches handler exceptions and sends them back as error events.
            // The second callback reports 1 while a UI cut is running and 0 otherwise.
            _debugTcpServer = new DebugTcpServer(
                19229,
                (msg) => { try { HandleTcpCommand(msg?.Trim() ?? ""); } catch (Exception ex) { BroadcastTcp("{\"type\":\"error\",\"content\":\"" + ex.Message.Replace("\"", "'") + "\"}"); } return 0; },
                () => IsRunning ? 1 : 0);
            _debugTcpServer.Start();
            Log("TCP debug server on 19229");
        }
        catch (Exception ex) { Log("TCP start failed: " + ex.Message); }
    }

    private void HandleTcpCommand(string msg)
    {
        Log("TCP cmd: " + msg);
        if (msg.StartsWith("probe ", StringComparison.OrdinalIgnoreCase))
        {
            // The text after the six-character "probe " prefix is the path.
            var path = msg[6..].Trim();
            BroadcastTcp("{\"type\":\"probe\",\"result\":" + VideocutInterop.Probe(path) + "}");
        }
        else if (msg.StartsWith("cut ", StringComparison.OrdinalIgnoreCase))
        {
            // cut <in> <out> <startMs> <endMs>  — direct FFI cut
            var parts = msg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 5) { BroadcastTcp("{\"type\":\"error\",\"content\":\"usage: cut <in> <out> <startMs> <endMs>\"}"); return; }
            // This cut has its own session, independent of _sessionId and the UI. It broadcasts
            // raw progress every 300 ms, then the result, then frees the session.
            _ = Task.Run(() =>
            {
                var id = VideocutInterop.videocut_start(parts[1], parts[2], long.Parse(parts[3]), long.Parse(parts[4]));
                if (id < 0) { BroadcastTcp($"{{\"type\":\"error\",\"content\":\"start failed {id}\"}}"); return; }
                while (true)
                {
                    var s = VideocutInterop.videocut_status(id);
                    BroadcastTcp("{\"type\":\"progress\",\"data\":" + VideocutInterop.Progress(id) + "}");
                    if (s >= STATE_DONE_LOCAL || s < 0) break;
                    System.Threading.Thread.Sleep(300);
                }
                BroadcastTcp("{\"type\":\"done\",\"result\":" + VideocutInterop.Result(id) + "}");
                VideocutInterop.videocut_free(id);
            });
        }
        else if (msg.StartsWith("ui-load ", StringComparison.OrdinalIgnoreCase))
        {
            // The text after the eight-character "ui-load " prefix is the path.
            var path = msg[8..].Trim();
            // 诊断: 通过 TCP 注入 UI 加载文件 (模拟文件选择器), 验证 LoadFile/probe/UI 更新链路
            IOC.RunAtUI(() => LoadFile(path));
            BroadcastTcp("{\"type\":\"info\",\"content\":\"ui-load invoked\"}");
        }
        else if (msg.Equals("version", StringComparison.OrdinalIgnoreCase))
        {
            BroadcastTcp("{\"type\":\"info\",\"content\":\"" + VideocutInterop.Version() + "\"}");
        }
        else
        {
            // Any unrecognized command gets the list of supported commands.
            BroadcastTcp("{\"type\":\"info\",\"content\":\"commands: probe <file> | cut <in> <out> <startMs> <endMs> | ui-load <file> | version\"}");
        }
    }

    /// <summary>广播一条 JSON 消息到所有 TCP 客户端。</summary>
    private void BroadcastTcp(string json)
    {
        // Broadcast failures are swallowed so that debug output never affects cutting.
        try { _debugTcpServer?.BroadcastEvent(json); } catch { }
    }
}
/// <summary>Native interop for ixrevik-videocut.dll.</summary>
public static class VideocutInterop
{
    /// <summary>
    /// Every import below uses the Cdecl calling convention, and paths are passed as UTF-8 strings.
    /// </summary>
    const string DLL = "ixrevik-videocut.dll";

    [DllImport(DLL, EntryPoint = "videocut_probe", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr videocut_probe_ptr([MarshalAs(UnmanagedType.LPUTF8Str)] string inPath);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int videocut_start(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string inPath,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outPath,
        long startMs, long endMs);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int videocut_status(int id);

    [DllImport(DLL, EntryPoint = "videocut_progress", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr videocut_progress_ptr(int id);

    [DllImport(DLL, EntryPoint = "videocut_result", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr videocut_result_ptr(int id);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern void videocut_cancel(int id);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern void videocut_free(int id);

    [DllImport(DLL, EntryPoint = "videocut_version", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr videocut_version_ptr();

    /// <summary>
    /// Statuses at or above STATE_DONE are terminal for the polling loops in the view model.
    /// </summary>
    public const int STATE_IDLE = 0, STATE_RUNNING = 2, STATE_DONE = 3, STATE_CANCELLED = 4, STATE_ERROR = 5;

    /// <summary>
    /// Pointer-returning exports are wrapped so callers get UTF-8 text. A null pointer yields null
    /// from PtrToStringUTF8, which becomes an empty string.
    /// </summary>
    public static string Probe(string inPath)
        => Marshal.PtrToStringUTF8(videocut_probe_ptr(inPath)) ?? "";
    public static string Progress(int id)
        => Marshal.PtrToStringUTF8(videocut_progress_ptr(id)) ?? "";
    public static string Result(int id)
        => Marshal.PtrToStringUTF8(videocut_result_ptr(id)) ?? "";
    public static string Version()
    {
        // Any failure to reach the native library, such as a missing DLL, returns an empty string
        // instead of throwing; the constructor relies on this to detect a load failure.
        try { return Marshal.PtrToStringUTF8(videocut_version_ptr()) ?? ""; } catch { return ""; }
    }
}
