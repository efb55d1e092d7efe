/*
 * Runs a small local web server over a folder of Python scripts. The view model keeps the site
 * folder and port in local settings, counts the scripts and starts or stops the engine. The engine
 * listens on loopback, turns each request path into a script file, runs that script with python3
 * for at most 30 seconds, and sends back its output split into headers and body. Setters persist
 * values as they change. The constructor reads them straight into the backing fields, so loading
 * writes nothing back.
 */
using System.Net;
using System.Text;
using System.Windows.Input;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;

namespace WhisperUI;

/// <summary>
/// ViewModel for the Personal Web Server page: a folder of Python scripts served on this
/// machine, one route per .py file (index.py answers on /).
/// </summary>
[Singleton]
public class PersonalWebServerPageViewModel : ViewModelBase
{
    /// <summary>
    /// One engine per view model, so Start and Stop always act on the same listener.
    /// </summary>
    readonly PersonalWebServerEngine _engine = new PersonalWebServerEngine();

    bool _isServerRunning;
    public bool IsServerRunning
    {
        get => _isServerRunning;
        set
        {
            // ServerStatusText and the three visibility flags are computed from this value and
            // have no change events of their own, so the setter raises them here together with a
            // new status brush.
            Set(nameof(IsServerRunning), ref _isServerRunning, value);
            ServerStatusColor = new SolidColorBrush(value ? Colors.LimeGreen : Colors.Gray);
            RaisePropertyChanged(nameof(ServerStatusText), nameof(StartButtonVisible), nameof(StopButtonVisible), nameof(UrlCardVisible));
        }
    }

    public string ServerStatusText => IsServerRunning
        ? Extension.Translate("PersonalWebServer_Running")
        : Extension.Translate("PersonalWebServer_Stopped");

    Brush _serverStatusColor = new SolidColorBrush(Colors.Gray);
    public Brush ServerStatusColor { get => _serverStatusColor; set => Set(nameof(ServerStatusColor), ref _serverStatusColor, value); }

    public bool StartButtonVisible => !IsServerRunning;
    public bool StopButtonVisible => IsServerRunning;
    /// <summary>
    /// The card also shows while a message is set, so a start failure stays visible while the
    /// server is stopped. StopServer clears the message, which hides the card again.
    /// </summary>
    public bool UrlCardVisible => IsServerRunning || !string.IsNullOrEmpty(StatusMessage);

    string _rootFolder = string.Empty;
    public string RootFolder
    {
        get => _rootFolder;
        set
        {
            Set(nameof(RootFolder), ref _rootFolder, value);
            ApplicationData.Current.LocalSettings.Values["PWS_RootFolder"] = value;
            RaisePropertyChanged(nameof(RootFolderDisplay));
            // Recounting here keeps ScriptCount in step with whichever folder was just picked.
            UpdateScriptCount();
        }
    }

    public string RootFolderDisplay => string.IsNullOrEmpty(RootFolder)
        ? Extension.Translate("PersonalWebServer_NoFolderSelected")
        : Extension.Translate("PersonalWebServer_SiteFolderHint") + ": " + RootFolder;

    string _scriptCount = string.Empty;
    public string ScriptCount { get => _scriptCount; set => Set(nameof(ScriptCount), ref _scriptCount, value); }

    /// <summary>
    /// Held as text because it comes from a text box. It is parsed only in StartServer, and the URL
    /// is built from the raw text.
    /// </summary>
    string _listenPort = "8080";
    public string ListenPort
    {
        get => _listenPort;
        set
        {
            Set(nameof(ListenPort), ref _listenPort, value);
            ApplicationData.Current.LocalSettings.Values["PWS_ListenPort"] = value;
            RaisePropertyChanged(nameof(ServerUrl));
        }
    }

    public string ServerUrl => $"http://localhost:{ListenPort}/";

    string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        set { Set(nameof(StatusMessage), ref _statusMessage, value); RaisePropertyChanged(nameof(UrlCardVisible)); }
    }

    public string EngineVersion => Extension.Translate("PersonalWebServer_EngineLabel") + ": " + PersonalWebServerEngine.Version;

    public ICommand StartServerCommand { get; }
    public ICommand StopServerCommand { get; }
    public ICommand CreateSampleCommand { get; }
    public ICommand OpenFolderCommand { get; }
    public ICommand OpenBrowserCommand { get; }

    public PersonalWebServerPageViewModel()
    {
        StartServerCommand = new SimpleCommand(_ => StartServer());
        StopServerCommand = new SimpleCommand(_ => StopServer());
        CreateSampleCommand = new SimpleCommand(_ => CreateSamples());
        OpenFolderCommand = new SimpleCommand(async _ =>
        {
            if (Directory.Exists(RootFolder)) await Windows.System.Launcher.LaunchFolderPathAsync(RootFolder);
        });
        OpenBrowserCommand = new SimpleCommand(async _ =>
        {
            if (IsServerRunning) await Windows.System.Launcher.LaunchUriAsync(new Uri(ServerUrl));
        });

        // The fields are written directly, not through the setters, so loading neither saves the
        // values again nor raises change events. A stored value that is not a string falls back to
        // the empty folder or to "8080".
        var values = ApplicationData.Current.LocalSettings.Values;
        _rootFolder = values["PWS_RootFolder"] as string ?? string.Empty;
        _listenPort = values["PWS_ListenPort"] as string ?? "8080";
        UpdateScriptCount();
    }

    void UpdateScriptCount()
    {
        // The search recurses into subfolders and skips folders it cannot read. AttributesToSkip =
        // 0 counts hidden and system files too, which the default options would leave out. With
        // two scripts the text is "2 " followed by the translated word.
        int count = Directory.Exists(RootFolder) ? Directory.GetFiles(RootFolder, "*.py", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, MatchType = MatchType.Win32, AttributesToSkip = 0 }).Length : 0;
        ScriptCount = $"{count} " + Extension.Translate("PersonalWebServer_Scripts");
    }

    void StartServer()
    {
        // A second start while running does nothing, so the engine is never restarted under a live
        // status.
        if (IsServerRunning) return;
        if (!Directory.Exists(RootFolder))
        {
            StatusMessage = Extension.Translate("PersonalWebServer_PickFolderFirst");
            return;
        }
        // rc is -1 when the port text is not a number ("80a") or is out of range (70000), 1 when
        // the listener cannot take the port, and 0 on success.
        int rc = int.TryParse(ListenPort, out var port) ? _engine.Start(RootFolder, port) : -1;
        if (rc == 0)
        {
            IsServerRunning = true;
            StatusMessage = Extension.Translate("PersonalWebServer_SiteLiveAt") + " " + ServerUrl;
        }
        else
        {
            // The failure text is a format string, and rc fills its placeholder so the user sees
            // which case occurred.
            StatusMessage = string.Format(Extension.Translate("PersonalWebServer_StartFailed"), rc);
        }
    }

    void StopServer()
    {
        _engine.Stop();
        IsServerRunning = false;
        StatusMessage = string.Empty;
    }

    /// <summary>
    /// Both samples are overwritten if they already exist. Each prints a Content-Type line, a blank
    /// line and then the body, the shape SplitCgiOutput expects. hello.py reads QUERY_STRING as set
    /// by Handle, so /hello?name=you answers "Hello, you!".
    /// </summary>
    void CreateSamples()
    {
        if (!Directory.Exists(RootFolder))
        {
            StatusMessage = Extension.Translate("PersonalWebServer_PickFolderFirst");
            return;
        }
        File.WriteAllText(Path.Combine(RootFolder, "index.py"),
            "import datetime\n" +
            "print(\"Content-Type: text/html; charset=utf-8\")\n" +
            "print()\n" +
            "print(\"<h1>Hello from your own web server</h1>\")\n" +
            "print(\"<p>Served at \" + datetime.datetime.now().strftime(\"%H:%M:%S\") + \" by index.py. Try <a href='/hello?name=you'>/hello</a>.</p>\")\n");
        File.WriteAllText(Path.Combine(RootFolder, "hello.py"),
            "import os, urllib.parse\n" +
            "query = urllib.parse.parse_qs(os.environ.get(\"QUERY_STRING\", \"\"))\n" +
            "name = query.get(\"name\", [\"world\"])[0]\n" +
            "print(\"Content-Type: text/plain; charset=utf-8\")\n" +
            "print()\n" +
            "print(\"Hello, \" + name + \"!\")\n");
        // The count is refreshed because the folder may have gained two scripts.
        UpdateScriptCount();
        StatusMessage = Extension.Translate("PersonalWebServer_SamplesCreated");
    }
}

/// <summary>
/// The web server behind the page: an HttpListener on this machine's loopback that maps
/// GET /name to name.py in the site folder (/ to index.py), runs it with python3 in the CGI
/// manner (REQUEST_METHOD, QUERY_STRING and PATH_INFO in the environment, the request body on
/// stdin) and answers with its output: optional header lines, a blank line, then the body.
/// </summary>
public class PersonalWebServerEngine
{
    /// <summary>
    /// Shown on the page through EngineVersion.
    /// </summary>
    public static string Version => "HttpListener + python3";

    /// <summary>
    /// Null while stopped. Start replaces it and Stop resets it.
    /// </summary>
    HttpListener? _listener;
    string _root = string.Empty;

    /// <summary>0 when listening; 1 when the port can't be had (in use, or not allowed).</summary>
    public int Start(string root, int port)
    {
        // -1 for a port outside 1 to 65535, before anything is opened.
        if (port <= 0 || port > 65535) return -1;
        // Any listener still running is closed first, so a restart on a new port leaves a single
        // listener.
        Stop();
        // The absolute root is what RouteScript compares resolved script paths against.
        _root = Path.GetFullPath(root);
        var listener = new HttpListener();
        // Two prefixes, so requests addressed to either loopback host name are accepted on the
        // port.
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        // If the port is taken or not permitted, the half-built listener is closed and 1 is
        // returned, leaving _listener untouched.
        try { listener.Start(); }
        catch (HttpListenerException) { listener.Close(); return 1; }
        catch (System.Net.Sockets.SocketException) { listener.Close(); return 1; }
        _listener = listener;
        // The accept loop runs in the background and is not awaited, so Start returns as soon as
        // the listener is open.
        _ = Task.Run(() => AcceptLoop(listener));
        return 0;
    }

    public void Stop()
    {
        // The field is cleared before closing, so a Start that follows never sees the old
        // listener. Closing makes the pending GetContextAsync fail, and that ends AcceptLoop.
        var listener = _listener;
        _listener = null;
        try { listener?.Close(); } catch { }
    }

    async Task AcceptLoop(HttpListener listener)
    {
        // IsListening turns false once the listener is closed. Any failure while waiting for a
        // request also ends the loop.
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch { return; }
            // Each request runs on its own task, so slow scripts do not hold up the next request.
            _ = Task.Run(() => Handle(context));
        }
    }

    /// <summary>The script for a URL path, or null when there is none (or it lies outside the site).</summary>
    public string? RouteScript(string urlPath)
    {
        // The path is unescaped, then its slashes are trimmed. "/" becomes "" and then "index", so
        // it maps to index.py. "/hello.py" loses its extension and maps to hello.py like "/hello".
        // "/sub/page" maps to sub/page.py.
        var route = Uri.UnescapeDataString(urlPath ?? "/").Trim('/');
        if (route.Length == 0) route = "index";
        if (route.EndsWith(".py", StringComparison.OrdinalIgnoreCase)) route = route[..^3];
        var file = Path.GetFullPath(Path.Combine(_root, route + ".py"));
        // The resolved file must lie below the root. For example "/%2E%2E/x" unescapes to "../x",
        // resolves outside the root, and gives null, which leads to a 404.
        if (!file.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) return null;
        return File.Exists(file) ? file : null;
    }

    async Task Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            // A request without a URL is treated as "/".
            var script = RouteScript(context.Request.Url?.AbsolutePath ?? "/");
            if (script == null)
            {
                await Write(response, 404, "text/plain; charset=utf-8", "404 Not Found: no script for " + context.Request.Url?.AbsolutePath);
                return;
            }
            // The script path is quoted so folders with spaces reach python3 as one argument. The
            // working directory is the site root, and all three streams are redirected for the CGI
            // exchange.
            var psi = new ProcessStartInfo(NativeResource.FindTool("python3"), $"\"{script}\"")
            {
                WorkingDirectory = _root,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // The script reads the request through these environment variables. The query is
            // passed without its leading "?".
            psi.Environment["REQUEST_METHOD"] = context.Request.HttpMethod;
            psi.Environment["QUERY_STRING"] = context.Request.Url?.Query.TrimStart('?') ?? "";
            psi.Environment["PATH_INFO"] = context.Request.Url?.AbsolutePath ?? "/";
            psi.Environment["PYTHONIOENCODING"] = "utf-8";
            using var process = Process.Start(psi)!;
            // The request body is copied to stdin, which is then closed so the script sees end of
            // input.
            await context.Request.InputStream.CopyToAsync(process.StandardInput.BaseStream);
            process.StandardInput.Close();
            // Both pipes start draining before the wait. Otherwise a script that fills stdout or
            // stderr could stall and never exit.
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();
            // After 30 seconds the script and its child processes are killed, and the output
            // gathered so far is still read.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            try { await process.WaitForExitAsync(cts.Token); }
            catch (OperationCanceledException) { process.Kill(true); }
            var output = await stdout;
            // A non-zero exit code answers 500 with the script's stderr as the body.
            if (process.ExitCode != 0)
            {
                await Write(response, 500, "text/plain; charset=utf-8", "500 Script error\n\n" + await stderr);
                return;
            }
            var (status, contentType, body) = SplitCgiOutput(output);
            await Write(response, status, contentType, body);
        }
        catch (Exception ex)
        {
            // Any other failure answers 500 with the exception message. If the response is already
            // closed, that write fails too and is ignored.
            try { await Write(response, 500, "text/plain; charset=utf-8", "500 " + ex.Message); } catch { }
        }
    }

    /// <summary>
    /// A script's output: header lines (Content-Type, Status) up to a blank line, then the body;
    /// output with no header block is all body, sent as HTML.
    /// </summary>
    public static (int Status, string ContentType, string Body) SplitCgiOutput(string output)
    {
        // Defaults used when the output sets no Status or Content-Type, or has no header block.
        int status = 200;
        string contentType = "text/html; charset=utf-8";
        // CRLF is normalised so scripts that print Windows line endings are split the same way.
        var text = output.Replace("\r\n", "\n");
        int blank = text.IndexOf("\n\n", StringComparison.Ordinal);
        // Without a blank line, all of the original output is the body.
        if (blank < 0) return (status, contentType, output);
        var headers = text[..blank].Split('\n');
        // Every line before the blank line must contain a colon, or nothing is taken as a header.
        // Output starting with a blank line gives one empty header line, so it is also sent whole.
        if (!headers.All(h => h.Contains(':'))) return (status, contentType, output);
        foreach (var header in headers)
        {
            // Names other than Content-Type and Status are read and then dropped.
            var name = header[..header.IndexOf(':')].Trim();
            var value = header[(header.IndexOf(':') + 1)..].Trim();
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
            else if (name.Equals("Status", StringComparison.OrdinalIgnoreCase) && int.TryParse(value.Split(' ')[0], out var s)) status = s;
        }
        // Example: "Content-Type: text/plain\nStatus: 404 Not Found\n\nmissing" gives (404,
        // "text/plain", "missing"), because only the first word of the Status value is parsed.
        return (status, contentType, text[(blank + 2)..]);
    }

    static async Task Write(HttpListenerResponse response, int status, string contentType, string body)
    {
        // The length is set from the UTF-8 byte count, not the character count, so "é" counts as
        // 2.
        var bytes = Encoding.UTF8.GetBytes(body);
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = bytes.Length;
        await response.OutputStream.WriteAsync(bytes);
        // Closing the response finishes it and releases the connection.
        response.Close();
    }
}
