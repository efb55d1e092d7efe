/*
 * Keeps the settings for a single TCP tunnel and starts or stops that tunnel through a native
 * library. Each setting setter raises its change and then saves all settings to local app
 * settings. StartTunnel checks the input on the UI thread, then calls DoStart on a worker thread;
 * DoStart turns the current values into JSON with BuildConfigJson. The result comes back to the UI
 * through IOC.RunAtUI. An optional debug TCP server sends text commands to HandleDebugCommand,
 * which answers by broadcasting JSON events. FrpInterop wraps the native exports and turns the
 * UTF-8 pointers they return into strings, with fallbacks when a pointer is null.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace WhisperUI
{
	/// <summary>
	/// View model of the personal tunnel page: edits the frp client settings
	/// and starts/stops the tunnel through the native frp library.
	///
	/// Settings (PT_* keys) are persisted in ApplicationData.LocalSettings.
	/// </summary>
	[Singleton]
	public class PersonalTunnelPageViewModel : bosxixi.Toolkit14.ViewModelBase
	{
		// ------------------------------------------------------------------
		#region Observable state
		bool _isTunnelRunning;
		/// <summary>
		/// The setter replaces the status brush and raises the dependent read-only properties,
		/// because they have no setters of their own to notify the UI. Background code in this
		/// class only sets it inside IOC.RunAtUI.
		/// </summary>
		public bool IsTunnelRunning
		{
			get => _isTunnelRunning;
			set 
			{ 
				Set(nameof(IsTunnelRunning), ref _isTunnelRunning, value); 
				TunnelStatusColor = new SolidColorBrush(value ? Microsoft.UI.Colors.LimeGreen : Microsoft.UI.Colors.Gray);
				RaisePropertyChanged(nameof(TunnelStatusText));
				RaisePropertyChanged(nameof(StartButtonVisible));
				RaisePropertyChanged(nameof(StopButtonVisible));
				RaisePropertyChanged(nameof(PublicUrl));
				RaisePropertyChanged(nameof(UrlCardVisible));
			}
		}

		public string TunnelStatusText => IsTunnelRunning
			? Extension.Translate("PersonalTunnel_Connected")
			: Extension.Translate("PersonalTunnel_Disconnected");

		Brush _tunnelStatusColor;
		public Brush TunnelStatusColor
		{
			get => _tunnelStatusColor;
			set => Set(nameof(TunnelStatusColor), ref _tunnelStatusColor, value);
		}

		public bool StartButtonVisible => !IsTunnelRunning;
		public bool StopButtonVisible => IsTunnelRunning;
		public bool UrlCardVisible => IsTunnelRunning;

		/// <summary>
		/// These initial values stay in place for any key that LoadSettings does not find.
		/// </summary>
		string _serverAddr = string.Empty, _serverPort = "7000";
		public string ServerAddr
		{
			get => _serverAddr;
			// The public URL is rebuilt from this value, so it is raised as well. Each change
			// rewrites all seven stored settings.
			set { Set(nameof(ServerAddr), ref _serverAddr, value); RaisePropertyChanged(nameof(PublicUrl)); SaveSettings(); }
		}
		public string ServerPort { get => _serverPort; set { Set(nameof(ServerPort), ref _serverPort, value); SaveSettings(); } }

		string _token = string.Empty, _proxyName = "my-tunnel",
			_localIp = "127.0.0.1", _localPort = "8080", _remotePort = "6001";
		public string Token { get => _token; set { Set(nameof(Token), ref _token, value); SaveSettings(); } }
		public string ProxyName { get => _proxyName; set { Set(nameof(ProxyName), ref _proxyName, value); SaveSettings(); } }
		public string LocalIp { get => _localIp; set { Set(nameof(LocalIp), ref _localIp, value); SaveSettings(); } }
		public string LocalPort { get => _localPort; set { Set(nameof(LocalPort), ref _localPort, value); SaveSettings(); } }
		public string RemotePort
		{
			get => _remotePort;
			set { Set(nameof(RemotePort), ref _remotePort, value); RaisePropertyChanged(nameof(PublicUrl)); SaveSettings(); }
		}

		public string PublicUrl => $"{ServerAddr}:{RemotePort}";

		string _statusMessage = string.Empty;
		public string StatusMessage { get => _statusMessage; set => Set(nameof(StatusMessage), ref _statusMessage, value); }

		bool _isBusy;
		/// <summary>
		/// The debug server reads this through a callback that turns it into 1 or 0.
		/// </summary>
		public bool IsBusy { get => _isBusy; set => Set(nameof(IsBusy), ref _isBusy, value); }

		string _engineVersion = "-";
		public string EngineVersion { get => _engineVersion; set => Set(nameof(EngineVersion), ref _engineVersion, value); }
		#endregion Observable state

		// ------------------------------------------------------------------
		#region Commands
		public System.Windows.Input.ICommand StartTunnelCommand { get; }
		public System.Windows.Input.ICommand StopTunnelCommand { get; }
		public System.Windows.Input.ICommand CopyUrlCommand { get; }
		#endregion Commands

		// ------------------------------------------------------------------
		public PersonalTunnelPageViewModel()
		{
			Log("VM ctor");
			_tunnelStatusColor = new SolidColorBrush(Microsoft.UI.Colors.Gray);

			StartTunnelCommand = new SimpleCommand(_ => StartTunnel());
			StopTunnelCommand = new SimpleCommand(_ => StopTunnel());
			// The status message is set only when the copy succeeds; any clipboard exception is
			// ignored without a message.
			CopyUrlCommand = new SimpleCommand(_ =>
			{
				try
				{
					var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
					dp.SetText(PublicUrl);
					Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
					StatusMessage = Extension.Translate("PersonalTunnel_UrlCopied");
				}
				catch { }
			});

			// Settings load before anything else reads them. Because it fills backing fields
			// directly, no change events or saves are triggered.
			LoadSettings();
			// The version is read once. If the native call throws, EngineVersion keeps "-".
			try { EngineVersion = FrpInterop.frp_version(); }
			catch (Exception ex) { Log("frp_version FAILED: " + ex); }

			// Optional TCP debug port 19225, only when enabled in the global
			// settings; it can start/stop the tunnel.
			try
			{
				if (AppGlobalSettings.IsDebuggerTcpEnabled)
				{
					// The server gets the command handler and a probe that reports 1 while a start
					// or stop is in progress.
					_debugTcpServer = new DebugTcpServer(19225, HandleDebugCommand, () => IsBusy ? 1 : 0);
					_debugTcpServer.Start();
					Log("TCP debug server started on 19225");
				}
			}
			catch (Exception ex) { Log("TCP debug start FAILED: " + ex); }
		}

		DebugTcpServer _debugTcpServer;

		/// <summary>Handles a debug TCP command:
		/// version/tunnel-start/tunnel-stop/tunnel-status/config/last-error.</summary>
		int HandleDebugCommand(string msg)
		{
			_ = Task.Run(() =>
			{
				try
				{
					var parts = (msg ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
					string head = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
					string json;
					switch (head)
					{
						case "version":
							json = "{\"type\":\"version\",\"value\":"
								+ JsonSerializer.Serialize(FrpInterop.frp_version()) + "}";
							break;
						case "tunnel-start":
							// "tunnel-start host port token localPort remotePort"
							if (parts.Length >= 6)
							{
								using var applied = new System.Threading.ManualResetEventSlim(false);
								IOC.RunAtUI(() =>
								{
									try
									{
										ServerAddr = parts[1]; ServerPort = parts[2]; Token = parts[3];
										LocalPort = parts[4]; RemotePort = parts[5];
									}
									finally { applied.Set(); }
								});
								// Waiting here makes sure DoStart reads the new values. The
								// finally above sets the event even if a setter throws, so this
								// wait cannot hang on that.
								applied.Wait();
							}
							int rcS = DoStart();
							// Only a return code of 0 marks the tunnel as running.
							if (rcS == 0) IOC.RunAtUI(() => IsTunnelRunning = true);
							json = "{\"type\":\"tunnel-start\",\"rc\":" + rcS + ",\"err\":"
								+ JsonSerializer.Serialize(FrpInterop.frp_last_error()) + "}";
							break;
						case "tunnel-stop":
							FrpInterop.frp_stop();
							IOC.RunAtUI(() => IsTunnelRunning = false);
							json = "{\"type\":\"tunnel-stop\",\"rc\":0}";
							break;
						case "tunnel-status":
							// The status integer from the library is placed into the JSON as is.
							json = "{\"type\":\"tunnel-status\",\"running\":"
								+ FrpInterop.frp_status() + "}";
							break;
						case "config":
							// The library's config string is sent unchanged, without the type
							// wrapper the other replies have.
							json = FrpInterop.frp_get_config();
							break;
						case "last-error":
							json = "{\"type\":\"last-error\",\"value\":"
								+ JsonSerializer.Serialize(FrpInterop.frp_last_error()) + "}";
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
					// A failure sends an error event and no "done" event.
					Log("HandleDebugCommand FAILED: " + ex);
					_debugTcpServer?.BroadcastEvent("{\"type\":\"error\",\"content\":"
						+ JsonSerializer.Serialize(ex.Message) + "}");
				}
			});
			return 0;
		}

		// ------------------------------------------------------------------
		#region Tunnel control
		string BuildConfigJson()
		{
			return JsonSerializer.Serialize(new
			{
				serverAddr = ServerAddr.Trim(),
				serverPort = int.TryParse(ServerPort, out var sp) ? sp : 7000,
				token = Token,
				proxyName = string.IsNullOrWhiteSpace(ProxyName) ? "my-tunnel" : ProxyName.Trim(),
				type = "tcp",
				localIp = string.IsNullOrWhiteSpace(LocalIp) ? "127.0.0.1" : LocalIp.Trim(),
				localPort = int.TryParse(LocalPort, out var lp) ? lp : 0,
				remotePort = int.TryParse(RemotePort, out var rp) ? rp : 0
			});
		}

		int DoStart()
		{
			var json = BuildConfigJson();
			// The token is masked in the log by replacing its JSON-quoted form. A token abc turns
			// "abc" into "***"; an empty token leaves nothing to mask.
			var logged = string.IsNullOrEmpty(Token) ? json : json.Replace(JsonSerializer.Serialize(Token), "\"***\"");
			Log("frp_start(" + logged + ")");
			int rc = FrpInterop.frp_start(json);
			Log($"start rc = {rc} err = {FrpInterop.frp_last_error()}");
			return rc;
		}

		void StartTunnel()
		{
			// Every check happens before any background work starts. The local and remote ports
			// must parse into 1..65535, so "0" or "70000" stops here with a message. ServerPort is
			// not checked; BuildConfigJson uses 7000 for it if it doesn't parse.
			if (IsTunnelRunning) return;
			if (string.IsNullOrWhiteSpace(ServerAddr))
			{
				StatusMessage = Extension.Translate("PersonalTunnel_ServerAddrFirst");
				return;
			}
			if (!int.TryParse(LocalPort, out var lp) || lp <= 0 || lp > 65535)
			{
				StatusMessage = Extension.Translate("PersonalTunnel_BadLocalPort");
				return;
			}
			if (!int.TryParse(RemotePort, out var rp) || rp <= 0 || rp > 65535)
			{
				StatusMessage = Extension.Translate("PersonalTunnel_BadRemotePort");
				return;
			}

			IsBusy = true;
			StatusMessage = Extension.Translate("PersonalTunnel_Connecting");
			Task.Run(() =>
			{
				// rc starts at -1, so an exception thrown by DoStart is still reported as a
				// failure.
				int rc = -1;
				string err = null;
				try
				{
					rc = DoStart();
					if (rc != 0) err = FrpInterop.frp_last_error();
				}
				catch (Exception ex)
				{
					err = ex.Message;
					Log("StartTunnel FAILED: " + ex);
				}
				IOC.RunAtUI(() =>
				{
					IsBusy = false;
					if (rc == 0)
					{
						IsTunnelRunning = true;
						StatusMessage = string.Empty;
					}
					else
					{
						// The library's error text is shown first. Only when it is empty does a
						// translated message with the return code appear.
						StatusMessage = string.IsNullOrEmpty(err)
							? string.Format(Extension.Translate("PersonalTunnel_StartFailed"), rc) : err;
					}
				});
			});
		}

		void StopTunnel()
		{
			// The tunnel is marked stopped on the UI thread whether or not frp_stop throws.
			if (!IsTunnelRunning) return;
			IsBusy = true;
			Task.Run(() =>
			{
				try { FrpInterop.frp_stop(); }
				catch (Exception ex) { Log("StopTunnel FAILED: " + ex); }
				IOC.RunAtUI(() =>
				{
					IsBusy = false;
					IsTunnelRunning = false;
					StatusMessage = string.Empty;
				});
			});
		}

		/// <summary>Stops the tunnel if it is still running.</summary>
		public void Shutdown()
		{
			try
			{
				// This asks the native library for its status (1 means running) instead of reading
				// IsTunnelRunning. Any exception is ignored.
				if (FrpInterop.frp_status() == 1) FrpInterop.frp_stop();
			}
			catch { }
		}
		#endregion Tunnel control

		// ------------------------------------------------------------------
		#region Settings (PT_* keys)
		bool _loadingSettings;

		/// <summary>
		/// A stored value that is not a string falls back to that field's default through "as". A
		/// missing key leaves the initial value unchanged.
		/// </summary>
		void LoadSettings()
		{
			_loadingSettings = true;
			try
			{
				var v = Windows.Storage.ApplicationData.Current.LocalSettings.Values;
				if (v.TryGetValue("PT_ServerAddr", out var a)) _serverAddr = a as string ?? "";
				if (v.TryGetValue("PT_ServerPort", out var b)) _serverPort = b as string ?? "7000";
				if (v.TryGetValue("PT_Token", out var c)) _token = c as string ?? "";
				if (v.TryGetValue("PT_ProxyName", out var d)) _proxyName = d as string ?? "my-tunnel";
				if (v.TryGetValue("PT_LocalIp", out var e)) _localIp = e as string ?? "127.0.0.1";
				if (v.TryGetValue("PT_LocalPort", out var f)) _localPort = f as string ?? "8080";
				if (v.TryGetValue("PT_RemotePort", out var g)) _remotePort = g as string ?? "6001";
			}
			catch (Exception ex) { Log("LoadSettings FAILED: " + ex); }
			// The flag is cleared after the try, so a failed load does not turn saving off.
			_loadingSettings = false;
		}

		void SaveSettings()
		{
			// This guard stops saves while loading is in progress.
			if (_loadingSettings) return;
			try
			{
				var v = Windows.Storage.ApplicationData.Current.LocalSettings.Values;
				v["PT_ServerAddr"] = ServerAddr;
				v["PT_ServerPort"] = ServerPort;
				v["PT_Token"] = Token;
				v["PT_ProxyName"] = ProxyName;
				v["PT_LocalIp"] = LocalIp;
				v["PT_LocalPort"] = LocalPort;
				v["PT_RemotePort"] = RemotePort;
			}
			catch (Exception ex) { Log("SaveSettings FAILED: " + ex); }
		}
		#endregion Settings

		// ------------------------------------------------------------------
		#region Diag
		static readonly string _logPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"personaltunnel-debug.log");

		/// <summary>
		/// Each line is appended to a file in local app data with an HH-mm-ss.fff time stamp. Write
		/// failures are ignored, so logging never throws to its callers.
		/// </summary>
		static void Log(string msg)
		{
			try { File.AppendAllText(_logPath, $"[{DateTime.Now:HH-mm-ss.fff}] {msg}\n"); }
			catch { }
		}
		#endregion Diag
	}

	// ------------------------------------------------------------------
	// P/Invoke bridge to the native frp client library.
	#region FrpInterop
	public static class FrpInterop
	{
		const string DLL = "ixrevik-frp.dll";
		/// <summary>
		/// The native library is searched for in the assembly directory and the application
		/// directory. Its dependencies are resolved through the DLL directory.
		/// </summary>
		const DllImportSearchPath SearchPaths = DllImportSearchPath.AssemblyDirectory | DllImportSearchPath.UseDllDirectoryForDependencies | DllImportSearchPath.ApplicationDirectory;

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "frp_version")]
		[DefaultDllImportSearchPaths(SearchPaths)]
		static extern IntPtr frp_version_raw();

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "frp_last_error")]
		[DefaultDllImportSearchPaths(SearchPaths)]
		static extern IntPtr frp_last_error_raw();

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "frp_start")]
		[DefaultDllImportSearchPaths(SearchPaths)]
		public static extern int frp_start([MarshalAs(UnmanagedType.LPUTF8Str)] string configJson);

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "frp_stop")]
		[DefaultDllImportSearchPaths(SearchPaths)]
		public static extern int frp_stop();

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "frp_status")]
		[DefaultDllImportSearchPaths(SearchPaths)]
		public static extern int frp_status();

		[DllImport(DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "frp_get_config")]
		[DefaultDllImportSearchPaths(SearchPaths)]
		static extern IntPtr frp_get_config_raw();

		/// <summary>
		/// A null pointer from the library becomes "?" here, "" for the last error and "{}" for the
		/// config.
		/// </summary>
		public static string frp_version()
		{
			return Marshal.PtrToStringUTF8(frp_version_raw()) ?? "?";
		}

		public static string frp_last_error()
		{
			return Marshal.PtrToStringUTF8(frp_last_error_raw()) ?? "";
		}

		public static string frp_get_config()
		{
			return Marshal.PtrToStringUTF8(frp_get_config_raw()) ?? "{}";
		}
	}
	#endregion FrpInterop
}
