using WhisperUI.Services;
using Xunit;

namespace WhisperUI.Tests;

[Collection(nameof(AIToolsStandIn))]
public class AIAskTubeTests(AIToolsStandIn standIn)
{
    const string Url = "https://www.youtube.com/watch?v=dQw4w9WgXcQ";

    AIAskTubePageViewModel NewViewModel()
    {
        standIn.Use();
        return new AIAskTubePageViewModel(IOC.Container.GetInstance<IAIAskTubeService>());
    }

    static void Run(AIAskTubePageViewModel vm, System.Windows.Input.ICommand command)
    {
        command.Execute(null);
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
        Assert.Equal(4, vm.Messages.Count);
        Assert.Contains("can't open " + Url, vm.Messages[1].Content);
        Assert.Equal(new AskTubeMessage("AI", "Remember: the speaker says the bridge opened in 1932."), vm.Messages[3]);
    }

    [Fact]
    public void QuestionAboutAnotherVideoThanTheLoadedOneIsRefused()
    {
        var vm = NewViewModel();
        vm.VideoUrl = Url;
        Run(vm, vm.LoadVideoCommand);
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
