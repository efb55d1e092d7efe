/*
 * The local model server (llama.cpp's llama-server) the engine pages talk to. StartServerAsync
 * either starts llama-server on a free loopback port with the model and options of the Llama
 * settings and waits until it answers /health, or, when LaunchLlamaServer is off, uses the server
 * already running at LlamaServerUrl. Either way GlobalApp.Host is then the server's
 * OpenAI-compatible base address (…/v1).
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace WhisperUI.HttpStartServers;

public class LlamaCppHttpStartServer : IHttpStartServer
{
    /// <summary>
    /// Shared by every health probe, and each probe gives up after five seconds; a timed-out probe
    /// counts as not ready.
    /// </summary>
    static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
    Process _process;

    public Inssm GetCreateNssm() => null;

    public async Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback) => await StartServerAsync();

    public async Task StartServerAsync()
    {
        if (!AppGlobalSettings.LaunchLlamaServer)
        {
            // Nothing is started or probed here, and trailing slashes are trimmed so "host/"
            // becomes "host/v1".
            GlobalApp.Host = AppGlobalSettings.LlamaServerUrl.TrimEnd('/') + "/v1";
            return;
        }
        // A process that is still running keeps serving, while one that has exited is replaced by
        // a new start.
        if (_process != null && !_process.HasExited) return;

        var exe = string.IsNullOrWhiteSpace(AppGlobalSettings.LlamaServerExePath)
            ? NativeResource.FindTool("llama-server") : AppGlobalSettings.LlamaServerExePath;
        int port = FreePort();
        var psi = new ProcessStartInfo(exe) { UseShellExecute = false, CreateNoWindow = true };
        // ArgumentList passes each item as a separate argument, so a model path with spaces needs
        // no quoting.
        foreach (var arg in new[] { "-m", AppGlobalSettings.LlamaModelFilePath, "--host", "127.0.0.1", "--port", port.ToString() })
            psi.ArgumentList.Add(arg);
        if (AppGlobalSettings.LlamaVisionEnabled && File.Exists(AppGlobalSettings.LlamaVisionFilePath))
        {
            psi.ArgumentList.Add("--mmproj");
            psi.ArgumentList.Add(AppGlobalSettings.LlamaVisionFilePath);
        }
        if (!string.IsNullOrWhiteSpace(AppGlobalSettings.LlamaContextSize)) { psi.ArgumentList.Add("-c"); psi.ArgumentList.Add(AppGlobalSettings.LlamaContextSize.Trim()); }
        if (!string.IsNullOrWhiteSpace(AppGlobalSettings.LlamaGpuLayers)) { psi.ArgumentList.Add("-ngl"); psi.ArgumentList.Add(AppGlobalSettings.LlamaGpuLayers.Trim()); }
        // Extra arguments are split on spaces with empty entries dropped, and quotes are not
        // treated specially.
        foreach (var arg in (AppGlobalSettings.LlamaExtraArgs ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            psi.ArgumentList.Add(arg);
        _process = Process.Start(psi);

        var baseUrl = $"http://127.0.0.1:{port}";
        // Polls /health every half second for up to two minutes and stops early if the process
        // exits; a model that loads in 30 seconds answers after about 60 probes.
        var deadline = DateTime.UtcNow.AddMinutes(2);
        while (DateTime.UtcNow < deadline && !_process.HasExited)
        {
            try
            {
                if ((await Http.GetAsync(baseUrl + "/health")).IsSuccessStatusCode)
                {
                    // Host is set only once the server reports healthy.
                    GlobalApp.Host = baseUrl + "/v1";
                    return;
                }
            }
            catch (HttpRequestException) { }
            catch (TaskCanceledException) { }
            await Task.Delay(500);
        }
        // Reached when two minutes pass or the process exits first.
        throw new InvalidOperationException("llama-server did not start: " + exe);
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS pick a free loopback port, and the listener is stopped at
        // once so llama-server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task CancelAsync()
    {
        // Kill(true) ends the whole process tree, and any error, such as the process exiting in
        // the meantime, is ignored.
        try { if (_process != null && !_process.HasExited) _process.Kill(true); } catch { }
        _process = null;
    }

    /// <summary>
    /// CancelAsync contains no await and so runs to completion synchronously, which means the
    /// process is killed before Dispose returns.
    /// </summary>
    public void Dispose() => CancelAsync();
}
