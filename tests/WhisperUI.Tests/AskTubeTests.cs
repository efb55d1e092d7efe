/*
 * Drives AIAskTubePageViewModel through its commands against the IAIAskTubeService that
 * AIToolsStandIn registers in the container. The tests cover loading a video, answering from its
 * subtitles or from what was said earlier, refusing a question once the URL differs from the
 * loaded one, and rejecting a URL that is not YouTube. Commands finish in the background, so Run
 * polls IsBusy before any assertion reads the view model.
 */
using WhisperUI.Services;
using Xunit;

namespace WhisperUI.Tests;

[Collection(nameof(AIToolsStandIn))]
public class AIAskTubeTests(AIToolsStandIn standIn)
{
    const string Url = "https://www.youtube.com/watch?v=dQw4w9WgXcQ";

    AIAskTubePageViewModel NewViewModel()
    {
        // Use has to come before the container lookup so that the resolved service is the one
        // AIToolsStandIn sets up; the collection attribute keeps these tests from running at the
        // same time as other tests in that collection.
        standIn.Use();
        return new AIAskTubePageViewModel(IOC.Container.GetInstance<IAIAskTubeService>());
    }

    static void Run(AIAskTubePageViewModel vm, System.Windows.Input.ICommand command)
    {
        command.Execute(null);
        // Execute returns before the work ends, so waiting for IsBusy to clear is what lets the
        // assertions that follow see the finished state.
        AIToolsStandIn.WaitFor(() => !vm.IsBusy);
    }

    static void Ask(AIAskTubePageViewModel vm, string question)
    {
        vm.Question = question;
        Run(vm, vm.AskCommand);
    }

    [Fact]
    public void QuestionAboutALoadedVideoIsAnsweredFromWhatWasSaidBefore()
    {
        var vm = NewViewModel();
        vm.VideoUrl = Url;
        Run(vm, vm.LoadVideoCommand);
        Assert.Equal("Loaded YouTube Video", vm.StatusMessage);

        Ask(vm, "Remember: the speaker says the bridge opened in 1932.");
        Ask(vm, "When did the bridge open?");

        Assert.Equal("", vm.StatusMessage);
        // Two questions make four messages, a question and an answer each: index 1 is the first
        // answer, which finds nothing in the subtitles, and index 3 is the second, which repeats
        // the earlier remark.
        Assert.Equal(4, vm.Messages.Count);
        Assert.Contains("nothing in the subtitles of " + Url, vm.Messages[1].Content);
        Assert.Equal(new AskTubeMessage("AI", "Remember: the speaker says the bridge opened in 1932."), vm.Messages[3]);
    }

    [Fact]
    public void QuestionIsAnsweredFromTheVideosSubtitles()
    {
        using var server = new LoopbackFileServer();
        // The page below links talk.vtt by a relative track src, so the cue text that the answer
        // must match comes from this file.
        server.Add("talk.vtt", "WEBVTT\n\n00:00:00.000 --> 00:00:04.000\nThe lighthouse was built in 1874.\n\n00:00:04.000 --> 00:00:08.000\nIts lamp burns oil.\n"u8.ToArray(), "youtube.com/talk.vtt");
        var vm = NewViewModel();
        vm.VideoUrl = server.Add("talk.html", "<html><body><video src=\"talk.mp4\"><track kind=\"subtitles\" srclang=\"en\" src=\"talk.vtt\"></video></body></html>"u8.ToArray(), "youtube.com/talk.html");
        Run(vm, vm.LoadVideoCommand);

        Ask(vm, "When was the lighthouse built?");

        Assert.Equal(new AskTubeMessage("AI", "The lighthouse was built in 1874."), vm.Messages[1]);
    }

    [Fact]
    public void QuestionAboutAnotherVideoThanTheLoadedOneIsRefused()
    {
        var vm = NewViewModel();
        vm.VideoUrl = Url;
        Run(vm, vm.LoadVideoCommand);
        // The URL changes after loading without a reload, which is why the ask is refused and
        // Messages keeps a single entry.
        vm.VideoUrl = "https://youtu.be/other";

        Ask(vm, "What is it about?");

        Assert.Equal("Error: Video must be loaded before asking questions. Call LoadVideoAsync first.", vm.StatusMessage);
        Assert.Single(vm.Messages);
    }

    [Fact]
    public void UrlThatIsNotYouTubeIsRejected()
    {
        var vm = NewViewModel();
        vm.VideoUrl = "https://example.org/watch?v=1";
        Run(vm, vm.LoadVideoCommand);
        Assert.Equal("Error: Invalid YouTube URL", vm.StatusMessage);
    }
}
