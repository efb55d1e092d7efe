/*
 * Starts the bundled aria2c download engine and publishes its JSON-RPC address in GlobalApp.Host.
 * StartServerAsync defers to an installed service wrapper, which only needs the address set;
 * otherwise it picks a port, rewrites the aria2 config with port, RPC secret and download folder,
 * launches the process and initialises the download manager. A background task kills the process
 * once CancellationTokenSource is cancelled; CancelAsync triggers that and waits for exit.
 */
using bosxixi.Toolkit14;
using Windows.ApplicationModel;

namespace WhisperUI.HttpStartServers;

public class DownloaderHttpStartServer : IHttpStartServer
{
    private System.Diagnostics.Process _process;
    Task _task;
    
    CancellationTokenSource? CancellationTokenSource;
    public void Dispose()
    {
       
    }

    public Inssm GetCreateNssm()
    {
        // A wrapper exists only when the custom port parses as an integer; otherwise this returns
        // null.
        var port = AppGlobalSettings.HttpStartServerCustomPort;
        if (port != null && int.TryParse(port, out var portValue))
        {
            return new serviceworker(AppGlobalSettings.HttpStartServerServiceName, aria2c, $"--conf-path={FileSystemService.Aria2cLocations.ConfFile} --rpc-listen-port={portValue} --rpc-secret={GlobalApp.RpcSecret}");            
        }
      
        return null;
        
    }
    
    private string appxFolder => Package.Current.InstalledLocation.Path;
    private string aria2c => NativeResource.Aria2cExecutable;

    public async Task CancelAsync()
    {
        CancellationTokenSource?.Cancel();
        // Waits up to about ten seconds; _process is cleared only if it has exited by then.
        for (int i = 0; i < 10; i++)
        {
            if (_process == null || _process.HasExited)
            {
                if (_task != null) await _task;
                _process?.Dispose();
                _process = null;
                CancellationTokenSource?.Dispose();
                CancellationTokenSource = null;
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
    /// Needs a custom port, because GetCreateNssm returns null without one; after a one-second
    /// pause it skips starting when IsActiveAsync reports true.
    /// </summary>
    public async Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback)
    {
        await Task.Delay(1000);
        if (await WhisperUITools.IsActiveAsync())
        {
            return;
        }

        await GetCreateNssm().Start(callback);
    }
    
    
    public async Task StartServerAsync()
    {
        var com = GetCreateNssm();
        if (com !=null && await com.IsInstalledAsync())
        {
            var port = AppGlobalSettings.HttpStartServerCustomPort;
            if (port != null && int.TryParse(port, out var portValue))
            {
                // Clients always get a localhost address, even when the engine listens on 0.0.0.0.
                GlobalApp.Host = $"http://{host}:{portValue}/jsonrpc".Replace("0.0.0.0", "localhost");    
            }
            
            return;
        }

        // A call made while a process is held does nothing.
        if (_process == null)
        {
            var log = IOC.Container.GetInstance<ICustomEvent>();
            var dics = new Dictionary<string, string>();
            try
            {
                var locations = FileSystemService.Aria2cLocations;
                (var port, bool isGenerated) = GetListenPortIsGenerated();
                GlobalApp.Host = $"http://{host}:{port}/jsonrpc".Replace("0.0.0.0", "localhost");
                // With a custom port, an active report means nothing is launched; a freshly
                // generated port always launches.
                if (!isGenerated)
                {
                    if (await WhisperUITools.IsActiveAsync())
                    {
                        dics["Skipped"] = true.ToString();
                        return;
                    }
                }

                // Config edits only replace existing key lines; keys absent from the file stay
                // absent.
                var modifyResult = File.ReadAllText(locations.ConfFile);
                {
                    modifyResult = ModifyValueByKey(modifyResult, "rpc-listen-port", port.ToString());
                    modifyResult = ModifyValueByKey(modifyResult, "rpc-secret", GlobalApp.RpcSecret);
                }
                
                //Set download save location
                var saveLoc = await GlobalApp.GetFutureAccessListFolderAsync("UseSaveLocation");
                // Folder order: the saved UseSaveLocation folder, then the user's Downloads
                // folder, then the bundled default.
                if (saveLoc.IsNotEmptyItems())
                {
                    modifyResult = ModifyValueByKey(modifyResult, "dir", saveLoc);
                }
                else
                {
                    var downloadFolder = OperatingSystem.IsWindows() ? Windows.Storage.UserDataPaths.GetDefault().Downloads : null;
                    if (downloadFolder.IsEmptyItems())
                    {
                        downloadFolder = locations.DownloadFolder;
                    }
                    
                    modifyResult = ModifyValueByKey(modifyResult, "dir", downloadFolder);   
                }
                 
                File.WriteAllText(locations.ConfFile, modifyResult);
                var processStartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = aria2c,
                    Arguments = $"--conf-path={locations.ConfFile}"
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
                var process = _process;
                // Checks the token once a second and kills the process after cancellation.
                _task = Task.Run(async () =>
                {
                    while (!token.IsCancellationRequested) await Task.Delay(1000);
                    process.Kill();
                });
                dics["Start"]=true.ToString();
                await IOC.Container.GetInstance<IDownloadManager>().InitAsync();
            }
            finally
            {
                // Runs on every exit, including the Skipped return and exceptions, so the event
                // records how far startup got.
                log.TrackEvent("StartServer",dics);
            }
            
        }
    }

    /// <summary>
    /// A parseable custom port wins and is marked not generated; otherwise a free TCP port is
    /// picked. Both branches record the port in GlobalApp.RpcPort.
    /// </summary>
    private (int port, bool isGenerated) GetListenPortIsGenerated()
    {
        var customPort = AppGlobalSettings.HttpStartServerCustomPort;
        if (customPort != null && int.TryParse(customPort, out var customPortValue))
        {
            GlobalApp.RpcPort = customPortValue.ToString();
            return (customPortValue, false);
        }

        var port =  PortHelper.GetTCPPortAvailable();
        GlobalApp.RpcPort = port.ToString();
        return (port, true);
    }


    /// <summary>
    /// Replaces the rest of each line after key=, e.g. "rpc-listen-port=6800" becomes
    /// "rpc-listen-port=51234" for newValue 51234, since . stops at line breaks.
    /// </summary>
    private string ModifyValueByKey(string content, string key, string newValue)
    {
        var regex = new System.Text.RegularExpressions.Regex(key + @"=(.+)");
        return regex.Replace(content, key + @"=" + newValue);
    }
}
