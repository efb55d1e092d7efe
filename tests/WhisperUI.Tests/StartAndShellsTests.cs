/*
 * Checks start-up wiring: the chat and main shells build their menus and frames on load, the
 * sound-wave helper fills its height buffer, the capture-device query gives null when there is no
 * device, and the package identity picks the root page. AppInfo.PackageFamilyName is static, so
 * each test that depends on it sets it first.
 */
using Xunit;

namespace WhisperUI.Tests;

public class StartAndShellsTests
{
    [Fact]
    public async Task ChatShellLoadsItsMenuIntoOneFrameAndOpensNoAbsentPage()
    {
        // Set before building and loading so the view model sees this identity.
        AppInfo.PackageFamilyName = "ChatPDF";
        var vm = new GPTShellPageViewModel();

        await vm.LoadAsync();

        Assert.Equal(["ChatPDF", "Settings"], vm.MenuItems.Select(m => m.Title));
        // Every menu title maps to the one shared Frame, and none of them has navigated it to a
        // page.
        Assert.All(vm.Frames.Values, f => Assert.Same(vm.Frame, f));
        Assert.Null(vm.Frame.Content);
        Assert.False(vm.CanGoBack);
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public async Task ShellLoadedAgainKeepsOneEntryPerTitle()
    {
        var vm = new ShellMainPageViewModel();

        await vm.LoadAsync();
        // A second load must not add duplicate titles, and the Frames keys follow the menu order.
        await vm.LoadAsync();

        Assert.Equal(vm.MenuItems.Count, vm.MenuItems.Select(m => m.Title).Distinct().Count());
        Assert.Equal(vm.MenuItems.Select(m => m.Title), vm.Frames.Keys);
    }

    [Fact]
    public void SoundWaveBufferIsMadeByANullCopyAndThenTakesTheHeights()
    {
        var functions = new UnkownFunctions();

        functions.CopyFromFloats(null);
        functions.CopyFromFloats([1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f]);

        var buffer = Assert.IsType<ComputeSharp.ReadWriteBuffer<float>>(functions.HeightBufferOjbect);
        Assert.Equal([1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f], buffer.Values);
    }

    [Fact]
    public void NoCaptureDeviceGivesNoDeviceList()
    {
        Assert.Null(IOC.Container.GetInstance<IUnkownFunctions>().GetAudioCaptureDevices());
    }

    [Theory]
    [InlineData("DesktopOTPAuthenticator", typeof(DesktopOTPAuthenticatorPage))]
    [InlineData("PersonalDNSServer", typeof(PersonalDNSServerPage))]
    [InlineData("AISQLQueryBuilder", typeof(AISQLQueryBuilderPage))]
    [InlineData("HeicStudio", typeof(HeicShellPage))]
    [InlineData("", typeof(HelloWorldPage))]
    public void IdentityPicksItsRootPage(string identity, Type page)
    {
        AppInfo.PackageFamilyName = identity;

        // An empty identity falls back to HelloWorldPage.
        Assert.Equal(page, AppGlobalSettings.GetRootPage);
    }
}
