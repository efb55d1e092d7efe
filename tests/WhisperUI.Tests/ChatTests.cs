/*
 * Exercises three chat view models against a StandInServer started by each test:
 * AIPowerShellPageViewModel and AIImageQnAPageViewModel over ChatbotService, and
 * AssistantMaxPageViewModel over the record and listen clients from the container. Each test
 * points the matching AppGlobalSettings URL at the server's address before it asks anything, and
 * it stops the server in finally so that a failed assertion doesn't leave the server running. The
 * main paths check the sequence of message roles. The branch tests cover empty input, a failing
 * command, cleared history and a service that is down. The settings are static, so the shared
 * collection keeps these tests from running in parallel.
 */
using ServiceStandIns;
using WhisperUI.Services;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>The chat jobs, each against the service stand-ins started by the test.</summary>
[Collection("Chat service")]
public class ChatTests
{
    /// <summary>
    /// Each call gives a fresh folder under the temp directory, named by a GUID, so that files
    /// written or listed by one test cannot show up in another test's output.
    /// </summary>
    static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "chat-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public async Task PowerShellRequestBecomesACommandThatRunsAndShowsItsOutput()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            // The URL is a static setting, so it must point at this test's server before any
            // request is made.
            AppGlobalSettings.ChatbotServiceUrl = app.Address();
            var dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "alpha.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "beta.log"), "b");
            var vm = new AIPowerShellPageViewModel(new ChatbotService());

            vm.UserInput = "list files in " + dir;
            await vm.GenerateCommandAsync();

            Assert.True(vm.ShowCommandPreview);
            // The generated command quotes the folder with -LiteralPath, and a successful generate
            // clears UserInput for the next request.
            Assert.Equal($"Get-ChildItem -LiteralPath '{dir}'", vm.GeneratedCommand);
            Assert.Equal(string.Empty, vm.UserInput);

            // Running the previewed command appends its output as a third message with role output
            // and hides the preview again.
            await vm.ExecuteCommandAsync();

            var output = vm.ChatMessages.Last();
            Assert.Equal("output", output.Role);
            Assert.Contains("alpha.txt", output.Content);
            Assert.Contains("beta.log", output.Content);
            Assert.False(vm.ShowCommandPreview);
            Assert.Equal(["user", "assistant", "output"], vm.ChatMessages.Select(m => m.Role));
        }
        finally { await app.StopAsync(); }
    }

    [Fact]
    public async Task PowerShellBranches()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.ChatbotServiceUrl = app.Address();
            var vm = new AIPowerShellPageViewModel(new ChatbotService());

            // Empty request: nothing is asked.
            vm.UserInput = "   ";
            await vm.GenerateCommandAsync();
            Assert.Empty(vm.ChatMessages);

            // An answer without a command is shown as text, with no command to run.
            vm.UserInput = "compose a poem about tea";
            await vm.GenerateCommandAsync();
            Assert.False(vm.ShowCommandPreview);
            Assert.Equal("assistant", vm.ChatMessages.Last().Role);
            Assert.Contains("stand-in", vm.ChatMessages.Last().Content);

            // A failing command shows its exit code and error.
            vm.GeneratedCommand = "Get-Content -LiteralPath '/no/such/file'";
            // GeneratedCommand was set directly, so the command runs without asking the service;
            // reading a path that doesn't exist makes the command end with exit code 1.
            await vm.ExecuteCommandAsync();
            Assert.Equal("error", vm.ChatMessages.Last().Role);
            Assert.StartsWith("Exit code 1", vm.ChatMessages.Last().Content);

            // Clearing the history empties the chat.
            vm.ClearHistoryCommand.Execute(null);
            Assert.Empty(vm.ChatMessages);
        }
        finally { await app.StopAsync(); }

        // Service down: the error is shown in the chat.
        var down = new AIPowerShellPageViewModel(new ChatbotService());
        // The server was already stopped in finally, so the URL points nowhere; the generate must
        // fail into an error message and still clear IsBusy.
        down.UserInput = "list files";
        await down.GenerateCommandAsync();
        Assert.Equal("error", down.ChatMessages.Last().Role);
        Assert.False(down.IsBusy);
    }

    [Fact]
    public async Task ImageQuestionIsAnsweredFromTheAttachedImage()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.ChatbotServiceUrl = app.Address();
            var path = Path.Combine(NewFolder(), "flag.png");
            // The image is 120 × 80 red, and its last 30 columns are painted blue: 30 of 120
            // columns is 25% blue and the other 90 are 75% red, which are the shares the answer
            // must report.
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(120, 80, new SixLabors.ImageSharp.PixelFormats.Rgba32(220, 30, 30)))
            {
                for (var y = 0; y < 80; y++) for (var x = 90; x < 120; x++) image[x, y] = new SixLabors.ImageSharp.PixelFormats.Rgba32(40, 70, 220);
                await SixLabors.ImageSharp.ImageExtensions.SaveAsPngAsync(image, path);
            }
            var vm = new AIImageQnAPageViewModel(new ChatbotService());
            vm.SelectedImagePath = path;
            vm.Question = "What size is it and which colours does it have?";

            await vm.AskQuestionAsync();

            Assert.Equal(2, vm.Conversation.Count);
            Assert.Equal("What size is it and which colours does it have?", vm.Conversation[0].Content);
            var answer = vm.Conversation[1].Content;
            Assert.Contains("120 × 80", answer);
            Assert.Contains("red (75%)", answer);
            Assert.Contains("blue (25%)", answer);
            Assert.Equal(string.Empty, vm.Question);
            Assert.False(vm.IsBusy);
        }
        finally { await app.StopAsync(); }
    }

    [Fact]
    public async Task ImageQuestionBranches()
    {
        var path = Path.Combine(NewFolder(), "gray.png");
        // The image only has to exist as the selected file; none of these branches reaches an
        // answer about its pixels.
        using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(10, 10))
            await SixLabors.ImageSharp.ImageExtensions.SaveAsPngAsync(image, path);
        var vm = new AIImageQnAPageViewModel(new ChatbotService());

        // No image, or an empty question: nothing is asked.
        vm.Question = "what colour is it?";
        // With a question but no image, dropping is allowed and asking isn't, so AskQuestionAsync
        // must add nothing here.
        Assert.True(vm.CanDrop);
        Assert.False(vm.CanAskQuestion);
        await vm.AskQuestionAsync();
        vm.SelectedImagePath = path;
        vm.Question = "  ";
        Assert.False(vm.CanAskQuestion);
        await vm.AskQuestionAsync();
        Assert.Empty(vm.Conversation);

        // Service down: the question stays in the conversation, the error in the status line.
        AppGlobalSettings.ChatbotServiceUrl = "http://127.0.0.1:9";
        vm.Question = "what colour is it?";
        await vm.AskQuestionAsync();
        Assert.Single(vm.Conversation);
        Assert.NotEqual("Ready", vm.StatusText);
        Assert.False(vm.IsBusy);

        vm.ClearConversationCommand.Execute(null);
        Assert.Empty(vm.Conversation);
    }

    /// <summary>
    /// Builds a new view model from the container's record and listen clients, because each
    /// AssistantMax test changes AgenticTerminalApiUrl first and then needs its own instance.
    /// </summary>
    static AssistantMaxPageViewModel NewAssistantMax() => new(IOC.Container.GetInstance<global::Apps.ChatGPT.Services.IRecordClient>(),
        IOC.Container.GetInstance<global::Apps.ChatGPT.Services.IListenClient>());

    [Fact]
    public async Task AssistantMaxSendsTheRecordedWords()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.AgenticTerminalApiUrl = app.Address();
            // The microphone setting points at a file of spoken words that TestAudio writes, so
            // the recorded words end up in the first user message; the setting is cleared in
            // finally so that later tests don't record from it.
            AppGlobalSettings.MicrophoneAudioFile = TestAudio.Speech(NewFolder(), "the weather is nice today");
            var vm = NewAssistantMax();
            await vm.LoadAsync();

            // The first Execute starts recording and the second stops it, so the test waits for
            // IsRecording in between; stopping is what sends the words and brings the assistant
            // reply.
            vm.RecordCommand.Execute(null);
            TestAudio.WaitFor(() => vm.IsRecording);
            vm.RecordCommand.Execute(null);
            TestAudio.WaitFor(() => vm.ChatMessages.Any(m => m.Role == "assistant"));

            Assert.Equal("user", vm.ChatMessages[0].Role);
            Assert.Contains("weather", vm.ChatMessages[0].Content);
            Assert.False(vm.IsRecording);
        }
        finally { AppGlobalSettings.MicrophoneAudioFile = string.Empty; await app.StopAsync(); }
    }

    [Fact]
    public async Task AssistantMaxAsksTheTerminalAgentAndShowsItsReplies()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.AgenticTerminalApiUrl = app.Address();
            var dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "notes.md"), "n");
            var vm = NewAssistantMax();
            await vm.LoadAsync();
            Assert.True(vm.IsReady);

            vm.CurrentMessage = "list files in " + dir;
            await vm.SendMessageAsync();

            // The agent's command appears as a thinking message prefixed with $, before the
            // assistant message that carries the listing.
            Assert.Equal(["user", "thinking", "assistant"], vm.ChatMessages.Select(m => m.Role));
            Assert.Equal($"$ ls -la '{dir}'", vm.ChatMessages[1].Content);
            Assert.Contains("notes.md", vm.ChatMessages[2].Content);
            Assert.False(vm.IsResponding);
            Assert.Equal(string.Empty, vm.CurrentMessage);
        }
        finally { await app.StopAsync(); }
    }

    [Fact]
    public async Task AssistantMaxBranches()
    {
        // Service not reachable: not ready, the error shown, and a message isn't sent.
        AppGlobalSettings.AgenticTerminalApiUrl = "http://127.0.0.1:9";
        var down = NewAssistantMax();
        await down.LoadAsync();
        // LoadAsync against an address with no server leaves IsReady false with one error message,
        // and a later send adds nothing to it.
        Assert.False(down.IsReady);
        Assert.Equal("error", down.ChatMessages.Single().Role);
        down.CurrentMessage = "list files";
        await down.SendMessageAsync();
        Assert.Single(down.ChatMessages);

        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.AgenticTerminalApiUrl = app.Address();
            var vm = NewAssistantMax();
            await vm.LoadAsync();

            // Empty message: nothing is asked.
            vm.CurrentMessage = "  ";
            await vm.SendMessageAsync();
            Assert.Empty(vm.ChatMessages);

            // The instance is gone on the service's side: the ask fails and says so.
            await app.StopAsync();
            app = await StandInServer.StartAsync(new Uri(app.Address()).Port);
            vm.CurrentMessage = "what time is it";
            await vm.SendMessageAsync();
            Assert.Equal("error", vm.ChatMessages.Last().Role);
            Assert.False(vm.IsResponding);
        }
        finally { await app.StopAsync(); }
    }
}
