using bosxixi.Toolkit14;
using TPlayer.Views;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>The download pages' view models against files served on loopback.</summary>
[Collection("Downloads")]
public class DownloadsTests : IDisposable
{
    readonly LoopbackFileServer server = new();
    readonly string folder = Directory.CreateTempSubdirectory("downloads").FullName;

    public DownloadsTests()
    {
        AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_UseSaveLocation", folder);
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(folder, true);
    }

    static async Task WaitUntil(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            await Task.Delay(50);
        }
    }

    // yt-dlp

    static YtDlpPageViewModel NewYtDlpPage() => new(IOC.Container.GetInstance<ICustomEvent>());

    static async Task<YtDlpItemViewModel> YtDlpDownload(YtDlpPageViewModel vm, string url)
    {
        vm.QueryText = url;
        vm.DownloadNowCommand.Execute(null);
        var item = vm.Messages.First(c => c.Url == url);
        await WaitUntil(() => item.Finished && !item.IsBusy);
        return item;
    }

    [Fact]
    public async Task YtDlpDownloadsServedFileWholeAndResumesAfterCancel()
    {
        var content = LoopbackFileServer.RandomBytes(3 * 1024 * 1024);
        var url = server.Add("clip.mp4", content);
        server.ChunkSize = 64 * 1024;
        server.ChunkDelayMs = 40;
        var vm = NewYtDlpPage();

        vm.QueryText = url;
        vm.DownloadNowCommand.Execute(null);
        var item = vm.Messages.Single();
        await WaitUntil(() => item.ProgressValue > 10);
        item.CancelCommand.Execute(null);
        await WaitUntil(() => item.Finished && !item.IsBusy);
        Assert.True(item.Canceled);
        Assert.False(item.HasFile);

        server.ChunkDelayMs = 0;
        item = await YtDlpDownload(vm, url);

        Assert.Single(vm.Messages);
        Assert.Equal("Completed", item.Status);
        Assert.Equal(Path.Combine(folder, "clip.mp4"), item.FilePath);
        Assert.Equal(content, File.ReadAllBytes(item.FilePath!));
        Assert.Equal("clip", item.DisplayName);
        Assert.Contains("mp4", item.TagValues);
        Assert.True(server.ResumedRequests > 0);
    }

    [Theory]
    [InlineData("not a url")]
    [InlineData("/missing.mp4")]
    [InlineData("/error")]
    public async Task YtDlpFailureEndsWithTheErrorAndNoFile(string path)
    {
        var url = path.StartsWith("/") ? server.Address + path : path;
        var vm = NewYtDlpPage();
        vm.QueryText = url;
        vm.DownloadNowCommand.Execute(null);
        await WaitUntil(() => vm.Messages.Count > 0 && vm.Messages.All(c => c.Finished && !c.IsBusy));

        foreach (var item in vm.Messages)
        {
            Assert.False(item.HasFile);
            Assert.StartsWith("ERROR:", item.Status);
            Assert.Contains("ERROR:", item.Log);
        }
    }

    [Fact]
    public async Task YtDlpDeleteRemovesTheFileAndTheItem()
    {
        var url = server.Add("song.mp4", LoopbackFileServer.RandomBytes(100_000));
        var vm = NewYtDlpPage();
        var item = await YtDlpDownload(vm, url);
        Assert.True(item.HasFile);

        item.DeleteCommand.Execute(null);

        Assert.False(File.Exists(item.FilePath));
        Assert.Empty(vm.Messages);
    }
}
