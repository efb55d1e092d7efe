/*
 * Tests Llama2ChatPageViewModel end to end against a server that StandInServer starts for each
 * test and stops in a finally block. Each test points AppGlobalSettings.ChatbotServiceUrl at that
 * server, then builds a view model from the IOC container. The settings are static and shared, so
 * each test sets the values it relies on before building a view model. The "Chat service"
 * collection keeps xUnit from running these tests in parallel with the others in that collection.
 * Commands are fired without being awaited, so WaitUntil polls view-model properties until the
 * result shows.
 */
using System.Collections.Specialized;
using ServiceStandIns;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>The local LLM chat: typed prompts through Llama2ChatPageViewModel and its local server, answered by the chat stand-in.</summary>
[Collection("Chat service")]
public class LocalChatTests
{
    /// <summary>
    /// Creates a four-byte file always named tiny-chat-q4.gguf inside a new GUID-named temp folder.
    /// The folder keeps each path distinct, while the fixed file name is what the expected answer
    /// text quotes.
    /// </summary>
    static async Task<string> NewModelFileAsync()
    {
        var path = Path.Combine(Path.GetTempPath(), "local-chat-" + Guid.NewGuid().ToString("N"), "tiny-chat-q4.gguf");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllBytesAsync(path, [0x47, 0x47, 0x55, 0x46]);
        return path;
    }

    /// <summary>
    /// Clears AppInfo.PackageFamilyName before resolving from the container. The XAML root callback
    /// is given one that returns null, since the tests open no window.
    /// </summary>
    static Llama2ChatPageViewModel NewViewModel()
    {
        // Other tests start the program as other apps: the chat page is tested as the program started without one.
        AppInfo.PackageFamilyName = string.Empty;
        var vm = IOC.Container.GetInstance<Llama2ChatPageViewModel>();
        vm.GetXamlRootCallback = () => null;
        return vm;
    }

    /// <summary>
    /// Polls every 50 ms, so seconds * 20 tries span about the given time; for example, 30 s gives
    /// 600 tries. The final Assert.True checks the condition once more, so a timeout fails the test
    /// instead of returning quietly.
    /// </summary>
    static async Task WaitUntil(Func<bool> done, int seconds = 30)
    {
        for (var i = 0; i < seconds * 20 && !done(); i++) await Task.Delay(50);
        Assert.True(done());
    }

    /// <summary>
    /// Dropping a model file loads the chat. Then two prompts are sent, checking that the answer
    /// streams word by word through MessageGenerator, that the finished text replaces the
    /// generator, and that the second prompt counts as message 2.
    /// </summary>
    [Fact]
    public async Task TypedPromptIsAnsweredWordByWordThroughTheHub()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.ChatbotServiceUrl = app.Address();
            var vm = NewViewModel();
            // Dropping a .gguf switches the model and reloads the chat.
            await vm.TryAddStorageItem(await StorageFile.GetFileFromPathAsync(await NewModelFileAsync()));
            Assert.True(vm.IsReady);
            Assert.Equal("tiny-chat-q4.gguf", Path.GetFileName(AppGlobalSettings.ModelFilePathForLLM));

            var words = new List<string>();
            // Starts as a completed task, so awaiting it later still passes if no message with a
            // generator was ever added.
            Task reading = Task.CompletedTask;
            vm.Messages.CollectionChanged += (s, e) =>
            {
                // Only an added item whose MessageGenerator is non-null is read. The words are
                // drained on a pool thread under a lock, because the handler and the reader run on
                // different threads.
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems![0] is MessageItem { MessageGenerator: { } generator })
                    reading = Task.Run(async () => { await foreach (var w in generator) lock (words) words.Add(w); });
            };

            vm.InputMessage = "how are the tides made";
            vm.SendCommand.Execute(null);
            // The answer is finished once it is the second message, is a system message and has
            // had its generator cleared. Awaiting reading afterwards makes sure every streamed
            // word has been collected.
            await WaitUntil(() => vm.Messages.Count == 2 && vm.Messages[1].MessageGenerator == null && vm.Messages[1].IsSystemMessage);
            await reading;

            // "how are the tides made" has 5 words and is the first prompt, hence message 1 with 5
            // words. Splitting the answer on spaces gives the number of streamed pieces, and
            // joining the pieces and trimming gives back the whole answer.
            const string answer = "I am a stand-in of the local model tiny-chat-q4.gguf, which can't run here. Your message 1 has 5 words: \"how are the tides made\"";
            Assert.Equal("how are the tides made", vm.Messages[0].Message);
            Assert.False(vm.Messages[0].IsSystemMessage);
            Assert.Equal(answer, vm.Messages[1].Message);
            Assert.Equal(answer.Split(' ').Length, words.Count);
            Assert.Equal(answer, string.Concat(words).Trim());
            Assert.Equal(string.Empty, vm.InputMessage);
            // The next prompt is sent only once IsResponding is false, so it isn't sent while the
            // first answer still counts as responding.
            await WaitUntil(() => !vm.IsResponding);

            // The next prompt goes on in the same conversation.
            vm.InputMessage = "and the waves";
            vm.SendCommand.Execute(null);
            // Indexes 2 and 3 hold the second prompt and its answer. "and the waves" has 3 words
            // and is the conversation's second message.
            await WaitUntil(() => vm.Messages.Count == 4 && vm.Messages[3].MessageGenerator == null);
            Assert.Contains("Your message 2 has 3 words", vm.Messages[3].Message);
        }
        finally { await app.StopAsync(); }
    }

    /// <summary>
    /// AppGlobalSettings.MicrophoneAudioFile is set to speech made by TestAudio. The first
    /// RecordCommand starts recording and the second stops it, and the spoken words must appear in
    /// both the prompt and the answer.
    /// </summary>
    [Fact]
    public async Task MicrophoneButtonRecordsAndSendsTheSpokenWords()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.ChatbotServiceUrl = app.Address();
            AppGlobalSettings.ModelFilePathForLLM = await NewModelFileAsync();
            AppGlobalSettings.MicrophoneAudioFile = TestAudio.Speech(TestAudio.NewFolder(), "the weather is nice today");
            var vm = NewViewModel();
            await vm.LoadAsync();

            vm.RecordCommand.Execute(null);
            await WaitUntil(() => vm.IsRecording);
            vm.RecordCommand.Execute(null);
            // A 60-second limit covers both turning the recording into a prompt and streaming the
            // answer.
            await WaitUntil(() => vm.Messages.Count == 2 && vm.Messages[1].MessageGenerator == null, 60);

            Assert.Contains("weather", vm.Messages[0].Message);
            Assert.Contains("weather", vm.Messages[1].Message);
            Assert.False(vm.IsRecording);
        }
        finally { AppGlobalSettings.MicrophoneAudioFile = string.Empty; await app.StopAsync(); }
    }

    /// <summary>
    /// Several cases run in order on one view model, so each step inherits the settings the
    /// previous one left. The chatbot URL goes to an unreachable port and back; the model path and
    /// GlobalApp.Host change only for freshly built view models.
    /// </summary>
    [Fact]
    public async Task LocalChatBranches()
    {
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.ChatbotServiceUrl = app.Address();
            AppGlobalSettings.ModelFilePathForLLM = await NewModelFileAsync();
            var vm = NewViewModel();
            await vm.LoadAsync();
            Assert.True(vm.IsReady);

            // An empty prompt sends nothing.
            vm.InputMessage = string.Empty;
            vm.SendCommand.Execute(null);
            // A send that does nothing leaves nothing to wait for, so a fixed 300 ms pause gives
            // any message time to appear before the list is checked.
            await Task.Delay(300);
            Assert.Empty(vm.Messages);
            Assert.False(vm.IsResponding);

            // An error reply (the model service fails): the prompt stays, no answer comes, responding ends.
            AppGlobalSettings.ChatbotServiceUrl = "http://127.0.0.1:1";
            vm.InputMessage = "are you there";
            vm.SendCommand.Execute(null);
            await WaitUntil(() => !vm.IsResponding);
            await Task.Delay(300);
            // Only the prompt is listed. The extra 300 ms after responding ends gives a late
            // answer time to show if one were added.
            Assert.Equal(["are you there"], vm.Messages.Select(m => m.Message));
            AppGlobalSettings.ChatbotServiceUrl = app.Address();

            // Stop while the answer comes in: the answer isn't added to the chat.
            vm.InputMessage = string.Join(" ", Enumerable.Repeat("tides", 60));
            vm.SendCommand.Execute(null);
            await WaitUntil(() => vm.Messages.Count == 3);
            vm.StopRespondingCommand.Execute(null);
            await Task.Delay(3000);
            // A system message with its generator cleared would be a finished answer, so none may
            // exist after Stop.
            Assert.DoesNotContain(vm.Messages, m => m.IsSystemMessage && m.MessageGenerator == null);
            Assert.False(vm.IsResponding);

            // No model file: the chat isn't ready.
            AppGlobalSettings.ModelFilePathForLLM = string.Empty;
            var noModel = NewViewModel();
            await noModel.LoadAsync();
            Assert.False(noModel.IsReady);

            // The server doesn't answer: the chat isn't ready.
            AppGlobalSettings.ModelFilePathForLLM = await NewModelFileAsync();
            // GlobalApp.Host is static, so it is saved here and restored in finally for the tests
            // that run later.
            var host = GlobalApp.Host;
            GlobalApp.Host = "http://127.0.0.1:1";
            try
            {
                var noServer = NewViewModel();
                await noServer.LoadAsync();
                Assert.False(noServer.IsReady);
            }
            finally { GlobalApp.Host = host; }
        }
        finally { await app.StopAsync(); }
    }
}
