using System.Runtime.InteropServices;
using bosxixi.Toolkit14;
using ServiceStandIns;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>
/// The quick translator and the coding agent, through their view models, driving the engine
/// library (libsx) against the service stand-ins. The engine is one per process: these run one at a time.
/// </summary>
[Collection("Scorpiox engine")]
public class AgentTests
{
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Home (where the engine and the profile helper keep their files) is a folder of the test run:
    /// for the engine, and for the profile helper, which takes it once; the rest of the process keeps its own.
    /// </summary>
    static readonly string Home = MakeHome();

    static string MakeHome()
    {
        var home = Path.Combine(Path.GetTempPath(), "agent-tests-home-" + Environment.ProcessId);
        Directory.CreateDirectory(home);
        var own = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        Assert.StartsWith(home, ScorpioxProfileHelper.GetProfilePath("any"));
        Environment.SetEnvironmentVariable("HOME", own);
        setenv("HOME", home, 1);
        return home;
    }

    /// <summary>Sets a variable for the engine too; an empty value reads as unset there.</summary>
    static void SetEnv(string key, string value)
    {
        Environment.SetEnvironmentVariable(key, value);
        setenv(key, value, 1);
    }

    /// <summary>Waits for condition; a list the dispatcher changed while it was read counts as not yet.</summary>
    static async Task Until(Func<bool> condition, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!Met(condition))
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met in time");
            await Task.Delay(50);
        }
    }

    static bool Met(Func<bool> condition)
    {
        try { return condition(); }
        catch (InvalidOperationException) { return false; }
    }

    static async Task<AIQuickTranslatorViewModel> StartTranslatorAsync(string serverUrl)
    {
        _ = Home;
        AppGlobalSettings.LaunchLlamaServer = false;
        AppGlobalSettings.LlamaServerUrl = serverUrl;
        var vm = new AIQuickTranslatorViewModel(IOC.Container.GetInstance<INavigation>(), IOC.Container.GetInstance<ICustomEvent>());
        vm.SetDispatcherQueue(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
        await vm.LoadAsync();
        Assert.True(vm.IsAgentReady);
        return vm;
    }

    static int TargetIndex(AIQuickTranslatorViewModel vm, string name) =>
        vm.TargetLanguages.ToList().FindIndex(l => l.Name == name);

    [Fact]
    public async Task TranslatorTranslatesTheTextThroughTheEngine()
    {
        var app = await StandInServer.StartAsync();
        var vm = await StartTranslatorAsync(app.Address());
        try
        {
            vm.SourceLanguageIndex = vm.SourceLanguages.ToList().FindIndex(l => l.Name == "English");
            vm.TargetLanguageIndex = TargetIndex(vm, "Spanish");
            vm.SourceText = "The house is big.";

            vm.TranslateCommand.Execute(null);
            await Until(() => vm.TranslatedText == "La casa es grande." && !vm.IsBusy && !vm.IsThinking);

            Assert.Equal("openai", vm.CurrentProvider);
        }
        finally { vm.Shutdown(); await app.StopAsync(); }
    }

    [Fact]
    public async Task TranslatorBranches()
    {
        var app = await StandInServer.StartAsync();
        var vm = await StartTranslatorAsync(app.Address());
        try
        {
            // No text: nothing is sent.
            vm.SourceText = "  ";
            vm.TranslateCommand.Execute(null);
            Assert.Empty(vm.ChatMessages);

            // A pair no offline translator has: the stand-in's marked answer, trimmed when the turn ends.
            vm.SourceLanguageIndex = 0; // Auto-Detect
            vm.TargetLanguageIndex = TargetIndex(vm, "French");
            vm.SourceText = "good night";
            vm.TranslateCommand.Execute(null);
            await Until(() => vm.TranslatedText.StartsWith("[fr] good night") && !vm.IsBusy);
            Assert.Contains("stand-in", vm.TranslatedText);
            Assert.Equal(vm.TranslatedText.Trim(), vm.TranslatedText);

            // Swap puts the translation back as the source.
            var translated = vm.TranslatedText;
            vm.SwapCommand.Execute(null);
            Assert.Equal(translated, vm.SourceText);
            Assert.Equal("good night", vm.TranslatedText);

            // The endpoint gone: the engine's error event is shown in place of the translation.
            await app.StopAsync();
            vm.SourceText = "hello";
            vm.TranslateCommand.Execute(null);
            await Until(() => vm.TranslatedText.StartsWith("Error: ") && !vm.IsBusy);
        }
        finally { vm.Shutdown(); await app.DisposeAsync(); }
    }

    /// <summary>The coding agent on the stand-in through the "openai" profile (the active profile's file).</summary>
    static async Task<ScorpioxCodePageViewModel> StartAgentAsync(string serverUrl)
    {
        _ = Home;
        SetEnv("OPENAI_BASE_URL", "");
        ScorpioxProfileHelper.WriteProfile("openai", new Dictionary<string, string> { ["PROVIDER"] = "openai", ["OPENAI_BASE_URL"] = serverUrl + "/v1", ["OPENAI_API_KEY"] = "test" });
        ScorpioxProfileHelper.SetActiveProfile("openai");
        var vm = new ScorpioxCodePageViewModel(IOC.Container.GetInstance<INavigation>(), IOC.Container.GetInstance<ICustomEvent>());
        vm.SetDispatcherQueue(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
        await vm.LoadAsync();
        Assert.True(vm.IsAgentReady);
        return vm;
    }

    static async Task SendAsync(ScorpioxCodePageViewModel vm, string text)
    {
        int before = vm.ChatMessages.Count;
        vm.UserInput = text;
        vm.SendMessageCommand.Execute(null);
        await Until(() => vm.ChatMessages.Count > before && vm.ChatMessages.Skip(before).Any(m => (m.Role == "assistant" && m.Header != "Usage") || m.Role == "error") && !vm.IsBusy);
    }

    [Fact]
    public async Task CodingAgentRunsAToolCallWithPermissionAndAnswers()
    {
        var app = await StandInServer.StartAsync();
        var vm = await StartAgentAsync(app.Address());
        try
        {
            var dir = Path.Combine(Path.GetTempPath(), "agent-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "alpha.txt"), "a");
            string? asked = null;
            vm.ShowPermissionDialogHandler = (command, tool) => { asked = tool + ": " + command; return Task.FromResult("{\"action\":\"allow\"}"); };

            await SendAsync(vm, "list files in " + dir);

            Assert.Equal($"Bash: ls -la '{dir}'", asked);
            var roles = vm.ChatMessages.Select(m => m.Role).ToList();
            Assert.Equal("user", roles[0]);
            Assert.Contains("tool_call", roles);
            var result = vm.ChatMessages.First(m => m.Role == "tool_result");
            Assert.Contains("alpha.txt", result.Content);
            Assert.Contains("[exit code 0]", result.Content);
            Assert.Contains("alpha.txt", vm.ChatMessages.Last(m => m.Role == "assistant").Content);
            Assert.Contains(vm.ChatMessages, m => m.Header == "Usage" && m.Content.StartsWith("Tokens: in "));
            Assert.Equal("openai", vm.ActiveProfile);
        }
        finally { vm.Shutdown(); await app.StopAsync(); }
    }

    [Fact]
    public async Task CodingAgentBranches()
    {
        var app = await StandInServer.StartAsync();
        var vm = await StartAgentAsync(app.Address());
        try
        {
            // The status event fills the dashboard: token figures after a turn, the profile.
            await SendAsync(vm, "hello there");
            Assert.Contains("stand-in", vm.ChatMessages.Last(m => m.Role == "assistant").Content);
            await Until(() => vm.TokTotal.StartsWith("T:") && vm.StatusText.Contains("openai"));
            Assert.Equal("🔒", vm.SafeModeIcon);

            // No permission handler: the command is denied and not run.
            vm.ShowPermissionDialogHandler = null;
            await SendAsync(vm, "run touch " + Path.Combine(Home, "made-by-agent"));
            Assert.Contains(vm.ChatMessages, m => m.Role == "info" && m.Content.StartsWith("Permission denied: touch"));
            Assert.False(File.Exists(Path.Combine(Home, "made-by-agent")));

            // The dialog's reject: the command is not run and the model is told why.
            vm.ShowPermissionDialogHandler = (command, tool) => Task.FromResult("{\"action\":\"reject\",\"reason\":\"not in my home\"}");
            await SendAsync(vm, "run touch " + Path.Combine(Home, "made-by-agent"));
            Assert.False(File.Exists(Path.Combine(Home, "made-by-agent")));
            Assert.Contains("denied permission to run this command. Reason: not in my home", vm.ChatMessages.Last(m => m.Role == "assistant").Content);

            // An ask-user request reaches the handler with its questions; the answer goes back to the model.
            string? questions = null;
            vm.ShowAskUserDialogHandler = json => { questions = json; return Task.FromResult("{\"cancelled\":false,\"answers\":[\"blue\"]}"); };
            await SendAsync(vm, "ask me which colour [red, blue]");
            using (var doc = System.Text.Json.JsonDocument.Parse(questions!))
            {
                var q = doc.RootElement.GetProperty("questions")[0];
                Assert.Equal("which colour", q.GetProperty("text").GetString());
                Assert.Equal(["red", "blue"], q.GetProperty("options").EnumerateArray().Select(o => o.GetString()));
            }
            Assert.Contains("blue", vm.ChatMessages.Last(m => m.Role == "assistant").Content);

            // Slash commands: suggestions from the engine, /usage gives the session's figures, and
            // /profile off clears the active profile in the user settings file.
            vm.OnUserInputChanged("/us");
            Assert.True(vm.IsSlashMenuOpen);
            Assert.Equal("/usage", vm.SlashCommands.Single().Name);
            vm.ExecuteSlashCommand("/usage");
            await Until(() => vm.ChatMessages.Any(m => m.Header == "Usage" && m.Content.StartsWith("Session tokens:")));
            vm.ExecuteSlashCommand("/profile off");
            await Until(() => vm.ChatMessages.Any(m => m.Content == "Profile turned off."));
            vm.RefreshActiveProfile();
            Assert.Equal("", vm.ActiveProfile);
            Assert.Null(ScorpioxProfileHelper.GetActiveProfile());

            // Clearing the history empties the chat.
            vm.ClearHistoryCommand.Execute(null);
            Assert.Empty(vm.ChatMessages);
        }
        finally { vm.Shutdown(); await app.StopAsync(); }
    }

    [Fact]
    public void ProfileFiles()
    {
        _ = Home;
        // The active profile is read from the user settings file; a missing profile reads empty.
        ScorpioxProfileHelper.SetActiveProfile("work");
        Assert.Equal("work", ScorpioxProfileHelper.GetActiveProfile());
        Assert.Contains("ACTIVE_PROFILE=work", File.ReadAllLines(Path.Combine(Home, ".claude", "scorpiox-env.txt")));
        Assert.False(ScorpioxProfileHelper.ProfileExists("nosuch"));
        Assert.Empty(ScorpioxProfileHelper.ReadProfile("nosuch"));

        // Upserting keeps comments and other keys, replaces changed ones and drops emptied ones.
        ScorpioxProfileHelper.EnsureProfileDir();
        File.WriteAllLines(ScorpioxProfileHelper.GetProfilePath("work"), ["# mine", "MODEL=old", "OPENAI_API_KEY=k"]);
        ScorpioxProfileHelper.UpsertProfileKeys("work", new() { ["MODEL"] = "new", ["OPENAI_API_KEY"] = "", ["STARTUP_DIR"] = "/tmp" });
        Assert.Equal(["# mine", "MODEL=new", "STARTUP_DIR=/tmp"], File.ReadAllLines(ScorpioxProfileHelper.GetProfilePath("work")));

        // The settings dialog loads the active profile's fields and saves the chosen provider as active.
        ScorpioxProfileHelper.SetActiveProfile("openai");
        ScorpioxProfileHelper.WriteProfile("openai", new() { ["OPENAI_BASE_URL"] = "http://x/v1", ["OPENAI_API_KEY"] = "not-needed", ["MODEL"] = "m1" });
        var settings = new ScorpioxCodeSettingsV2DialogViewModel();
        Assert.Equal(1, settings.SelectedProviderIndex);
        Assert.Equal("http://x/v1", settings.OpenAIBaseUrl);
        Assert.Equal("", settings.OpenAIApiKey);
        settings.SelectedProviderIndex = 0; // local: no profile yet, so it is seeded
        settings.Model = " q4 ";
        settings.SaveProviderToProfile();
        Assert.Equal("local", ScorpioxProfileHelper.GetActiveProfile());
        var local = ScorpioxProfileHelper.ReadProfile("local");
        Assert.Equal("q4", local["MODEL"]);
        Assert.Equal("local", local["OPENAI_API_KEY"]);

        // Clearing the active profile removes the line.
        ScorpioxProfileHelper.SetActiveProfile(null);
        Assert.Null(ScorpioxProfileHelper.GetActiveProfile());
    }
}
