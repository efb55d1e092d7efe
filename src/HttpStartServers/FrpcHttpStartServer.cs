/*
 * Starts the bundled frpc client and publishes the address it is given in GlobalApp.Host. Debug
 * mode only sets the address; an installed service wrapper gets the address set and is started if
 * not reported active; otherwise a process is launched with a --urls argument on a custom or
 * freshly chosen port. A background task kills that process once CancellationTokenSource is
 * cancelled, and CancelAsync waits for exit.
 */
using bosxixi.Toolkit14;

namespace WhisperUI.HttpStartServers;

public class FrpcHttpStartServer : IHttpStartServer
{
    private System.Diagnostics.Process _process;
    Task _task;
    
    CancellationTokenSource? CancellationTokenSource;
    public void Dispose()
    {
       
    }

    public Inssm GetCreateNssm()
    {
        // A service wrapper exists only for a parseable custom port; otherwise this returns null.
        var port = AppGlobalSettings.HttpStartServerCustomPort;
        if (port != null && int.TryParse(port, out var portValue))
        {
            var url = $"http://{host}:{portValue}";
            return new serviceworker(AppGlobalSettings.HttpStartServerServiceName, frpc, "--urls " + url);            
        }
      
        return null;
        
    }
    
    private static string appxFolder => Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
    private string frpc => Path.Combine(appxFolder,"frpc","frp_0.56.0_windows_amd64", "frpc.exe");

    public async Task CancelAsync()
    {
        CancellationTokenSource?.Cancel();
        // Up to ten one-second checks; _process is kept if it is still running after them.
        for (int i = 0; i < 10; i++)
        {
            if (_process == null || _process.HasExited)
            {
                _process = null;
                break;
            }
            await Task.Delay(1000);
        }
    }

    private string host
    {
        get
        {
            if (!AppGlobalSettings.HttpStartServerAnyIP)
            {
                return "localhost";
            }
            else
            {
                return "0.0.0.0";
            }
        }
    }

    

    /// <summary>
    /// Needs a custom port, since GetCreateNssm returns null without one.
    /// </summary>
    public async Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback)
    {
        if (await WhisperUITools.IsActiveAsync())
        {
            return;
        }
        await GetCreateNssm().Start(callback);
    }
    
    public async Task StartServerAsync()
    {
        if(AppGlobalSettings.WhisperDebug)
        {
            GlobalApp.Host =$"http://{host}:{GetPortOrDefault()}".Replace("0.0.0.0", "localhost");
            return;
        }
        var com = GetCreateNssm();
        if (com !=null && await com.IsInstalledAsync())
        {
            var port = AppGlobalSettings.HttpStartServerCustomPort;
            if (port != null && int.TryParse(port, out var portValue))
            {
                GlobalApp.Host = $"http://{host}:{portValue}".Replace("0.0.0.0", "localhost");
            }
            // Starts the service only when nothing active is reported; the callback ignores its
            // result.
            if (!await WhisperUITools.IsActiveAsync())
            {
                await TryStartAsync(async (obj) =>
                {
                });
            } 
            
            return;
        }

        if (_process == null)
        {
            var log = IOC.Container.GetInstance<ICustomEvent>();
            var dics = new Dictionary<string, string>();
            try
            {
                (var port,var isGenerated) = GetListenPortIsGenerated();
                var listenUrl = $"http://{host}:{port}";
                // Clients get localhost even when frpc listens on 0.0.0.0.
                GlobalApp.Host =   listenUrl.Replace("0.0.0.0","localhost");
                // With a custom port, an active report means nothing is launched; a generated port
                // always launches.
                if (!isGenerated)
                {
                    if (await WhisperUITools.IsActiveAsync())
                    {
                        dics["Skipped"] = true.ToString();
                        return;
                    }
                }
                // The same listen URL goes to frpc, so the process and Host agree on the port.
                var processStartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = frpc,
                    Arguments = "--urls " + listenUrl
                };
                
                dics["FileName"] = processStartInfo.FileName;
                dics["ArgumentList"] = processStartInfo.Arguments;
                dics["WhisperDisplayCLI"] = AppGlobalSettings.WhisperDisplayCLI.ToString();
                if (!AppGlobalSettings.WhisperDisplayCLI)
                {
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                }
                
                
                _process = new System.Diagnostics.Process();
                _process.StartInfo = processStartInfo;
                _process.Start();
                
                CancellationTokenSource = new CancellationTokenSource();
                var token = CancellationTokenSource.Token;
                // Checks the token every second and kills the process once cancellation is
                // requested.
                var process = _process;
                _task = Task.Run(async () =>
                {
                    while (!token.IsCancellationRequested) await Task.Delay(1000);
                    process.Kill();
                });
                dics["Start"]=true.ToString();
            }
            finally
            {
                // Logs on every exit path, including the Skipped return.
                log.TrackEvent("StartServer",dics);
            }
        }
       
    }

    /// <summary>
    /// Unlike the download starter, this does not record GlobalApp.RpcPort.
    /// </summary>
    private (int port, bool isGenerated) GetListenPortIsGenerated()
    {
        var customPort = AppGlobalSettings.HttpStartServerCustomPort;
        if (customPort != null && int.TryParse(customPort, out var customPortValue))
        {
            return (customPortValue, false);
        }
        else
        {

            return (PortHelper.GetTCPPortAvailable(), true);
        }
    }

    /// <summary>
    /// Used by the debug path: the custom port if it parses, otherwise 5107; never picks a free
    /// port.
    /// </summary>
    internal static int GetPortOrDefault()
    {
        var customPort = AppGlobalSettings.HttpStartServerCustomPort;
        if (customPort != null && int.TryParse(customPort, out var customPortValue))
        {
            return customPortValue;
        }
        else
        {

            return 5107;
        }
    }
}
