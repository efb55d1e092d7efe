/*
 * Backs the settings screen's bindings: it tracks the selected provider, holds that provider's
 * profile fields in memory and writes them back on request. The constructor maps the active
 * profile name to a provider ID and loads that profile's fields. Changing SelectedProviderIndex
 * reloads the fields and raises change events for every dependent property so the form refreshes.
 * Profile edits stay in memory until SaveProviderToProfile upserts them and marks the profile
 * active. Local server options and safe mode are written straight to global settings or the config
 * store on each set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Printing;
using Windows.Storage;
using Windows.Storage.AccessCache;
using WinUIEx;

namespace WhisperUI
{
	public class ScorpioxCodeSettingsV2DialogViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// ── Provider options bound to ComboBox ──
		/// </summary>
		public List<ProviderOption> ProviderOptions { get; } = new List<ProviderOption>
		{
			new ProviderOption { Id = "local", Name = "Local LLM (bundled)" },
			new ProviderOption { Id = "openai", Name = "OpenAI-compatible" },
			new ProviderOption { Id = "claude_code", Name = "Claude (OAuth)" },
			new ProviderOption { Id = "codex", Name = "Codex (ChatGPT)" },
		};

		// ── OpenAI compatible fields ──
		private string _openAIBaseUrl = "";
		/// <summary>
		/// The endpoint and key fields are filled only while the openai provider is current;
		/// otherwise LoadProfileFields blanks them.
		/// </summary>
		private string _openAIApiKey = "";
		// ── Profile-based runtime fields ──
		private string _model = "";
		private string _contextClearThreshold = "";
		private string _startupDirectory = "";
		/// <summary>
		/// Holds a ProviderOptions Id, not a profile name; ProviderToProfileName converts it
		/// wherever a profile is read or written.
		/// </summary>
		private string _currentProviderId;

		/// <summary>
		/// ── Path references (read-only) ──
		/// </summary>
		private static readonly string HomeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		/// <summary>
		/// Falls back to the executable's base directory when appxFolder is null.
		/// </summary>
		private static readonly string AppRoot = NativeResource.appxFolder ?? AppContext.BaseDirectory;
		public string DefaultFilePath => Path.Combine(AppRoot, "scorpiox-env.txt");
		public string UserFilePath => Path.Combine(HomeDir, ".claude", "scorpiox-env.txt");
		/// <summary>
		/// Resolved against the process's current directory on every read, so the path follows any
		/// change of that directory.
		/// </summary>
		public string ProjectFilePath => Path.Combine(Environment.CurrentDirectory, ".scorpiox", "scorpiox-env.txt");
		public bool DefaultFileExists => File.Exists(DefaultFilePath);

		public ScorpioxCodeSettingsV2DialogViewModel()
		{
			// Map active profile name to provider ID for ComboBox
			string activeProfile = ScorpioxProfileHelper.GetActiveProfile();
			if (!string.IsNullOrEmpty(activeProfile))
			{
				// Profile "claude" maps to the ID "claude_code". Any unrecognised name falls back
				// to local, as does an empty one below.
				_currentProviderId = activeProfile switch
				{
					"local" => "local",
					"openai" => "openai",
					"claude" => "claude_code",
					"codex" => "codex",
					_ => "local",
				};
			}
			else
			{
				_currentProviderId = "local";
			}

			// Load profile fields for the current provider
			LoadProfileFields();
		}

		/// <summary>
		/// Load model, threshold, startup directory and OpenAI fields from the active profile.
		/// </summary>
		private void LoadProfileFields() {
			// Runs on every provider switch, so edits not yet saved under the previous provider
			// are overwritten by the newly selected profile's values.
			var fields = ScorpioxProfileHelper.ReadProfile(ScorpioxProfileHelper.ProviderToProfileName(_currentProviderId));

			// A missing key leaves the out value null, which is turned into an empty string, so a
			// freshly loaded field is never null.
			fields.TryGetValue("MODEL", out var model);
			_model = model ?? "";

			fields.TryGetValue("CONTEXT_CLEAR_THRESHOLD", out var threshold);
			_contextClearThreshold = threshold ?? "";

			fields.TryGetValue("STARTUP_DIR", out var startupDir);
			_startupDirectory = startupDir ?? "";

			if (_currentProviderId == "openai") {
				fields.TryGetValue("OPENAI_BASE_URL", out var baseUrl);
				_openAIBaseUrl = baseUrl ?? "";

				fields.TryGetValue("OPENAI_API_KEY", out var apiKey);
				// A stored "not-needed" key is shown as an empty field.
				_openAIApiKey = apiKey == "not-needed" ? "" : (apiKey ?? "");
			} else {
				_openAIBaseUrl = "";
				_openAIApiKey = "";
			}
		}

		// ── Provider ComboBox index ──
		public int SelectedProviderIndex
		{
			// Linear search of ProviderOptions; an ID not in the list selects index 0.
			get
			{
				for (int i = 0; i < ProviderOptions.Count; i++) {
					if (ProviderOptions[i].Id == _currentProviderId) return i;
				}
				return 0;
			}
			set
			{
				// Out-of-range values, such as the -1 a ComboBox reports when nothing is selected,
				// are ignored and leave the provider unchanged.
				if (value >= 0 && value < ProviderOptions.Count) {
					_currentProviderId = ProviderOptions[value].Id;
					// Fields are reloaded before the notifications below, because each binding
					// reads its new value as soon as its event fires.
					LoadProfileFields();
					OnPropertyChanged(nameof(SelectedProviderIndex));
					OnPropertyChanged(nameof(ShowOpenAISettings));
					OnPropertyChanged(nameof(ShowLocalLLMSettings));
					OnPropertyChanged(nameof(ShowClaudeSettings));
					OnPropertyChanged(nameof(ShowCodexSettings));
					OnPropertyChanged(nameof(Model));
					OnPropertyChanged(nameof(ContextClearThreshold));
					OnPropertyChanged(nameof(StartupDirectory));
					OnPropertyChanged(nameof(OpenAIBaseUrl));
					OnPropertyChanged(nameof(OpenAIApiKey));
					OnPropertyChanged(nameof(ActiveProfilePath));
				}
			}
		}

		// ── Visibility bindings ──
		public Visibility ShowOpenAISettings => _currentProviderId == "openai" ? Visibility.Visible : Visibility.Collapsed;
		public Visibility ShowLocalLLMSettings => _currentProviderId == "local" ? Visibility.Visible : Visibility.Collapsed;
		public Visibility ShowClaudeSettings => _currentProviderId == "claude_code" ? Visibility.Visible : Visibility.Collapsed;
		public Visibility ShowCodexSettings => _currentProviderId == "codex" ? Visibility.Visible : Visibility.Collapsed;

		// ── OpenAI fields ──
		public string OpenAIBaseUrl
		{
			get => _openAIBaseUrl;
			// Raises PropertyChanged only on a real change, so a two-way binding that writes back
			// the same text raises nothing.
			set { if (_openAIBaseUrl != value) { _openAIBaseUrl = value; OnPropertyChanged(); } }
		}

		public string OpenAIApiKey
		{
			get => _openAIApiKey;
			set { if (_openAIApiKey != value) { _openAIApiKey = value; OnPropertyChanged(); } }
		}

		// ── Profile-based runtime fields ──
		public string Model {
			get => _model;
			set { if (_model != value) { _model = value; OnPropertyChanged(); } }
		}

		public string ContextClearThreshold {
			get => _contextClearThreshold;
			set { if (_contextClearThreshold != value) { _contextClearThreshold = value; OnPropertyChanged(); } }
		}

		public string StartupDirectory {
			get => _startupDirectory;
			set { if (_startupDirectory != value) { _startupDirectory = value; OnPropertyChanged(); } }
		}

		/// <summary>
		/// Recomputed from the current provider on each read, which is why the provider setter
		/// raises a change for it.
		/// </summary>
		public string ActiveProfilePath => ScorpioxProfileHelper.GetProfilePath(
			ScorpioxProfileHelper.ProviderToProfileName(_currentProviderId));

		/// <summary>
		/// ── Save current provider + fields to its profile ──
		/// </summary>
		public void SaveProviderToProfile()
		{
			// Collects only the keys to change and hands them to UpsertProfileKeys. The profile
			// then becomes the active one even for providers that add no provider-specific keys.
			string profileName = ScorpioxProfileHelper.ProviderToProfileName(_currentProviderId);
			var updates = new Dictionary<string, string>();

			// Write OpenAI-specific keys
			if (_currentProviderId == "openai") {
				// The endpoint and key are saved as entered, so clearing the key field stores an
				// empty key.
				updates["PROVIDER"] = "openai";
				updates["OPENAI_BASE_URL"] = _openAIBaseUrl ?? "";
				updates["OPENAI_API_KEY"] = _openAIApiKey ?? "";
			} else if (_currentProviderId == "local" && !ScorpioxProfileHelper.ProfileExists("local")) {
				// Seed the local profile when it does not exist yet
				updates["PROVIDER"] = "openai";
				// Seeding happens only while no local profile exists; later saves leave these two
				// keys untouched.
				updates["OPENAI_API_KEY"] = "local";
			}

			// Write profile-based fields
			updates["MODEL"] = _model?.Trim() ?? "";
			// Values are trimmed only in what is written, e.g. " 8000 " is stored as "8000" while
			// the in-memory field keeps its spaces.
			updates["CONTEXT_CLEAR_THRESHOLD"] = _contextClearThreshold?.Trim() ?? "";
			updates["STARTUP_DIR"] = _startupDirectory?.Trim() ?? "";

			if (updates.Count > 0) {
				ScorpioxProfileHelper.UpsertProfileKeys(profileName, updates);
			}

			// Set as active profile
			ScorpioxProfileHelper.SetActiveProfile(profileName);
		}

		/// <summary>
		/// ── Open the active profile file with its default application ──
		/// </summary>
		public void OpenActiveProfileInEditor()
		{
			// A header-only file is created first so the shell has a file to open. Any failure in
			// creating it or in launching is swallowed.
			string path = ActiveProfilePath;
			try {
				if (!File.Exists(path)) {
					ScorpioxProfileHelper.EnsureProfileDir();
					File.WriteAllText(path,
						"# scorpiox profile configuration\r\n" +
						"# KEY=VALUE format, one per line\r\n" +
						"# Lines starting with # are comments\r\n\r\n");
				}

				// UseShellExecute hands the path to the shell, which opens it with the application
				// registered for its file type.
				Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
			} catch { }
		}

		// ── Codex connection status ──
		public bool HasCodexCredentials => File.Exists(Path.Combine(HomeDir, ".codex", "auth.json"));
		/// <summary>
		/// Both visibilities check the file on every read. This class raises no change events for
		/// them, so they show the state at the binding's last read.
		/// </summary>
		public Visibility CodexConnectedVisibility => HasCodexCredentials ? Visibility.Visible : Visibility.Collapsed;
		public Visibility CodexDisconnectedVisibility => HasCodexCredentials ? Visibility.Collapsed : Visibility.Visible;

		public string CodexProfileInfo
		{
			get
			{
				var profile = ScorpioxProfileHelper.ReadProfile("codex");
				// A profile that reads back with no keys is reported as not created.
				if (profile.Count == 0) return "Profile: codex.txt (not created yet)";

				var sb = new List<string> { "Profile: codex.txt" };
				// Each key goes on its own indented line, e.g. "Profile: codex.txt\n  MODEL=x".
				foreach (var kv in profile) sb.Add($"  {kv.Key}={kv.Value}");
				return string.Join("\n", sb);
			}
		}

		// ── Claude connection status ──
		public bool HasClaudeCredentials => File.Exists(Path.Combine(HomeDir, ".claude", ".credentials.json"));
		public Visibility ClaudeConnectedVisibility => HasClaudeCredentials ? Visibility.Visible : Visibility.Collapsed;
		public Visibility ClaudeDisconnectedVisibility => HasClaudeCredentials ? Visibility.Collapsed : Visibility.Visible;

		public string ClaudeProfileInfo
		{
			get
			{
				var profile = ScorpioxProfileHelper.ReadProfile("claude");
				if (profile.Count == 0) return "Profile: claude.txt (not created yet)";

				var sb = new List<string> { "Profile: claude.txt" };
				foreach (var kv in profile) sb.Add($"  {kv.Key}={kv.Value}");
				return string.Join("\n", sb);
			}
		}

		// ── Llama.cpp fields ──
		public int SelectedRuntimeIndex
		{
			get
			{
				// Reads the stored runtime ID each time; an ID not in the list selects index 0
				// without changing what is stored.
				var current = AppGlobalSettings.LlamaRuntime;
				for (int i = 0; i < RuntimeOptions.Count; i++) {
					if (RuntimeOptions[i].Id == current) return i;
				}
				return 0;
			}
			set
			{
				if (value >= 0 && value < RuntimeOptions.Count) {
					// Written straight to global settings, unlike the profile fields, which wait
					// for SaveProviderToProfile.
					AppGlobalSettings.LlamaRuntime = RuntimeOptions[value].Id;
					OnPropertyChanged(nameof(SelectedRuntimeIndex));
				}
			}
		}

		/// <summary>
		/// The Id values are what is stored in LlamaRuntime and matched by SelectedRuntimeIndex;
		/// Name is only the display text.
		/// </summary>
		public List<RuntimeOption> RuntimeOptions { get; } = new List<RuntimeOption>
		{
			new RuntimeOption { Id = "cpu-x64", Name = "CPU (x64)" },
			new RuntimeOption { Id = "cuda-12.4-x64", Name = "CUDA 12.4 (x64)" },
			new RuntimeOption { Id = "vulkan-x64", Name = "Vulkan (x64)" },
			new RuntimeOption { Id = "cpu-arm64", Name = "CPU (ARM64)" }
		};

		// Safe Mode: Bash commands require user confirmation
		public bool SafeMode
		{
			// Only "1" counts as on; any other value, or an exception from the config call, reads
			// as off.
			get { try { return ScorpioxInterop.ConfigGet("PERMISSIONS_BASH") == "1"; } catch { return false; } }
			// Saves at user scope and then refreshes the config. Errors are swallowed, but
			// PropertyChanged still fires, so the toggle re-reads the getter and shows what was
			// actually stored.
			set { try { ScorpioxInterop.ConfigSave("PERMISSIONS_BASH", value ? "1" : "0", "user"); ScorpioxInterop.sx_config_refresh(); } catch { } OnPropertyChanged(); }
		}

		public bool LaunchLlamaServer {
			get => AppGlobalSettings.LaunchLlamaServer;
			// This and the properties below pass reads and writes straight through to
			// AppGlobalSettings and notify only when the value differs.
			set { if (AppGlobalSettings.LaunchLlamaServer != value) { AppGlobalSettings.LaunchLlamaServer = value; OnPropertyChanged(); } }
		}

		public bool DebugMode {
			get => AppGlobalSettings.LlamaDebugMode;
			set { if (AppGlobalSettings.LlamaDebugMode != value) { AppGlobalSettings.LlamaDebugMode = value; OnPropertyChanged(); } }
		}

		public bool VisionEnabled {
			get => AppGlobalSettings.LlamaVisionEnabled;
			set { if (AppGlobalSettings.LlamaVisionEnabled != value) { AppGlobalSettings.LlamaVisionEnabled = value; OnPropertyChanged(); } }
		}

		public bool MtpEnabled {
			get => AppGlobalSettings.LlamaMtpEnabled;
			set { if (AppGlobalSettings.LlamaMtpEnabled != value) { AppGlobalSettings.LlamaMtpEnabled = value; OnPropertyChanged(); } }
		}

		public string ServerExePath {
			get => AppGlobalSettings.LlamaServerExePath;
			set { if (AppGlobalSettings.LlamaServerExePath != value) { AppGlobalSettings.LlamaServerExePath = value; OnPropertyChanged(); } }
		}

		public string ModelFilePath {
			get => AppGlobalSettings.LlamaModelFilePath;
			set { if (AppGlobalSettings.LlamaModelFilePath != value) { AppGlobalSettings.LlamaModelFilePath = value; OnPropertyChanged(); } }
		}

		public string VisionFilePath {
			get => AppGlobalSettings.LlamaVisionFilePath;
			set { if (AppGlobalSettings.LlamaVisionFilePath != value) { AppGlobalSettings.LlamaVisionFilePath = value; OnPropertyChanged(); } }
		}

		public string ContextSize {
			// Kept as a string, so no numeric check is made here; the value is stored as typed.
			get => AppGlobalSettings.LlamaContextSize;
			set { if (AppGlobalSettings.LlamaContextSize != value) { AppGlobalSettings.LlamaContextSize = value; OnPropertyChanged(); } }
		}

		public string GpuLayers {
			get => AppGlobalSettings.LlamaGpuLayers;
			set { if (AppGlobalSettings.LlamaGpuLayers != value) { AppGlobalSettings.LlamaGpuLayers = value; OnPropertyChanged(); } }
		}

		public string ExtraArgs {
			get => AppGlobalSettings.LlamaExtraArgs;
			set { if (AppGlobalSettings.LlamaExtraArgs != value) { AppGlobalSettings.LlamaExtraArgs = value; OnPropertyChanged(); } }
		}


		// ── INotifyPropertyChanged ──
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters call
		/// OnPropertyChanged() with no argument.
		/// </summary>
		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}

	public class ProviderOption
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}


}
