/*
 * Checks that the video player view model's reset command empties the input and translated text
 * and gives it a new GUID session ID each time.
 */
using Xunit;

namespace WhisperUI.Tests;

public class VideoPlayerTests
{
    [Fact]
    public void Reset_clears_the_input_and_starts_a_new_ready_session()
    {
        var vm = IOC.Container.GetInstance<WhisperUI.Apps.ChatGPT.VideoPlayerPageViewModel>();
        vm.InputMessage = "play the trailer";
        vm.TranslatedText = "la bande-annonce";

        vm.ResetCommand.Execute(null);
        // Reset finishes asynchronously, so the test waits for ready and not busy before checking
        // fields.
        TestAudio.WaitFor(() => vm.IsReady && !vm.IsBusy, 10);
        var first = vm.SessionID;

        Assert.Equal(string.Empty, vm.InputMessage);
        Assert.Equal(string.Empty, vm.TranslatedText);
        Assert.True(Guid.TryParse(first, out _));

        vm.ResetCommand.Execute(null);
        // A second reset must replace the first session ID.
        TestAudio.WaitFor(() => vm.SessionID != first && !vm.IsBusy, 10);
        Assert.True(Guid.TryParse(vm.SessionID, out _));
    }
}
