/*
 * Tests the downloader pages for yt-dlp, the podcast explorer, the subtitle hub and the speed
 * download manager, against files served by a LoopbackFileServer and, for the search services, a
 * StandInServer. Each test instance gets its own temp folder, which the constructor sets as the
 * save location and Dispose deletes along with the server. Commands finish in the background, so
 * tests poll Finished, IsBusy or Status with WaitUntil before asserting. The search tests set
 * static service URLs and environment variables that name the folders of feeds and subtitles, so
 * the shared collection keeps them sequential.
 */
using bosxixi.Toolkit14;
using ServiceStandIns;
using WhisperUI.Apps.Downloader;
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
        // The save location is process-wide, so it is set for each test; the shared Downloads
        // collection keeps this class from running alongside DownloaderPagesTests, which sets the
        // same key.
        AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_UseSaveLocation", folder);
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Polls every 50 ms until the condition holds and throws TimeoutException after the given
    /// seconds, 60 by default.
    /// </summary>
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
        // Looking the item up by Url picks this request's entry out of any earlier ones, and the
        // helper waits until it has finished and is no longer busy.
        var item = vm.Messages.First(c => c.Url == url);
        await WaitUntil(() => item.Finished && !item.IsBusy);
        return item;
    }

    [Fact]
    public async Task YtDlpDownloadsServedFileWholeAndResumesAfterCancel()
    {
        var content = LoopbackFileServer.RandomBytes(3 * 1024 * 1024);
        var url = server.Add("clip.mp4", content);
        // With 64 KB chunks and a 40 ms pause between them, the 3 MB file takes 48 chunks, about
        // 1.9 s, so cancel can happen once ProgressValue passes 10.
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
        // A cancelled download leaves no file; the second run of the same URL still leaves
        // Messages with a single entry.
        Assert.False(item.HasFile);

        server.ChunkDelayMs = 0;
        item = await YtDlpDownload(vm, url);

        Assert.Single(vm.Messages);
        Assert.Equal("Completed", item.Status);
        Assert.Equal(Path.Combine(folder, "clip.mp4"), item.FilePath);
        Assert.Equal(content, File.ReadAllBytes(item.FilePath!));
        Assert.Equal("clip", item.DisplayName);
        Assert.Contains("mp4", item.TagValues);
        // The server must have counted resumed requests for the second run, and the bytes must
        // still match in full.
        Assert.True(server.ResumedRequests > 0);
    }

    [Theory]
    [InlineData("not a url")]
    [InlineData("/missing.mp4")]
    [InlineData("/error")]
    public async Task YtDlpFailureEndsWithTheErrorAndNoFile(string path)
    {
        // Paths that start with / become URLs on the server, so the three cases are a string that
        // is not a URL, a file the server does not have, and the server's error path; each
        // resulting item must end with an ERROR: status, the same text in its log, and no file.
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

        // The asserts follow Execute with no wait, so Delete must have removed the file and the
        // entry by the time it returns.
        Assert.False(File.Exists(item.FilePath));
        Assert.Empty(vm.Messages);
    }

    // Podcast explorer

    string WriteFeed(string title, params (string episode, string url)[] episodes)
    {
        // Writes one RSS 2.0 file per show into a shared feeds folder and puts that folder in
        // STANDIN_PODCAST_FEEDS; the file name replaces spaces with hyphens. Episode i gets day i
        // + 1 of the month as its pubDate.
        var feeds = Directory.CreateDirectory(Path.Combine(folder, "feeds")).FullName;
        var items = string.Concat(episodes.Select((e, i) =>
            $"<item><title>{e.episode}</title><pubDate>Mon, 0{i + 1} Jan 2024 10:00:00 GMT</pubDate><enclosure url=\"{e.url}\" length=\"1\" type=\"audio/mpeg\" /></item>"));
        var file = Path.Combine(feeds, title.Replace(' ', '-') + ".xml");
        File.WriteAllText(file, $"<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>{title}</title><description>A show</description>{items}</channel></rss>");
        Environment.SetEnvironmentVariable("STANDIN_PODCAST_FEEDS", feeds);
        return file;
    }

    /// <summary>The messages the page's error dialog was shown with.</summary>
    readonly List<string> dialogs = new();

    async Task<PodcastExplorePageViewModel> PodcastSearch(string query)
    {
        var vm = new PodcastExplorePageViewModel(IOC.Container.GetInstance<ICustomEvent>());
        // The page calls this callback for a XAML root when it shows its error dialog; here the
        // callback records ErrorMessage in dialogs each time.
        vm.GetXamlRootCallback = () => { dialogs.Add(vm.ErrorMessage!); return null!; };
        vm.QueryText = query;
        vm.DownloadNowCommand.Execute(null);
        await WaitUntil(() => !vm.IsBusy);
        return vm;
    }

    [Fact]
    public async Task PodcastSearchListsEpisodesAndDownloadsTheSelectedOne()
    {
        var audio = LoopbackFileServer.RandomBytes(200_000);
        WriteFeed("Garden Talk", ("Roses in winter", server.Add("roses.mp3", audio)), ("Tomatoes", server.Add("tomatoes.mp3", audio)));
        WriteFeed("Engine Hour", ("Pistons", server.Add("pistons.mp3", audio)));
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.PodcastSearchServiceUrl = app.Address();
            var vm = await PodcastSearch("garden");

            Assert.Null(vm.ErrorMessage);
            Assert.Equal(new[] { "Roses in winter", "Tomatoes" }, vm.Messages.Select(c => c.Title));
            Assert.All(vm.Messages, c => Assert.Equal("Garden Talk", c.PlaylistName));
            // The tag of the second episode is its pubDate written as year-month-day.
            Assert.Equal("2024-01-02", vm.Messages[1].TagValues.Single());

            // Once an item is selected, DownloadNowCommand downloads that episode, which is saved
            // under the name from its enclosure URL.
            vm.SelectedItem = vm.Messages[1];
            vm.DownloadNowCommand.Execute(null);
            await WaitUntil(() => vm.Messages[1].Finished && !vm.Messages[1].IsBusy);

            Assert.True(vm.Messages[1].HasFile);
            Assert.Equal(audio, File.ReadAllBytes(Path.Combine(folder, "tomatoes.mp3")));
            Assert.Equal("Tomatoes", vm.Messages[1].Title);
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task PodcastFeedUrlListsItsEpisodesWithoutSearch()
    {
        var feed = WriteFeed("Direct Show", ("One", server.Address + "/one.mp3"));
        var url = server.Add("direct.xml", File.ReadAllBytes(feed));
        // The search service URL points at the server's error path, so the episodes can only be
        // listed by reading the feed URL itself.
        AppGlobalSettings.PodcastSearchServiceUrl = server.Address + "/error";

        var vm = await PodcastSearch(url);

        Assert.Equal("One", vm.Messages.Single().Title);
    }

    [Fact]
    public async Task PodcastSearchFailuresLeaveAMessage()
    {
        WriteFeed("Garden Talk", ("Roses", server.Address + "/roses.mp3"));
        var app = await StandInServer.StartAsync();
        try
        {
            AppGlobalSettings.PodcastSearchServiceUrl = app.Address();
            var none = await PodcastSearch("submarines");
            Assert.Empty(none.Messages);
            Assert.Contains("submarines", none.ErrorMessage);

            AppGlobalSettings.PodcastSearchServiceUrl = server.Address + "/error";
            var failed = await PodcastSearch("garden");
            Assert.Empty(failed.Messages);
            Assert.Contains("500", failed.ErrorMessage);

            var missingFeed = await PodcastSearch(server.Address + "/missing.xml");
            Assert.Empty(missingFeed.Messages);
            Assert.NotNull(missingFeed.ErrorMessage);
            // Each failed search showed the dialog once with its ErrorMessage, in order, so
            // dialogs holds exactly those three messages.
            Assert.Equal(new[] { none.ErrorMessage, failed.ErrorMessage, missingFeed.ErrorMessage }, dialogs);
        }
        finally
        {
            await app.StopAsync();
        }
    }

    // Subtitle hub

    async Task<(SubhubPageViewModel vm, Microsoft.AspNetCore.Builder.WebApplication app)> NewSubhubPage(string video)
    {
        // Writes three subtitle files: an eng and a fre one for Big.Buck.Bunny and an eng one for
        // another film. With LanguageIso6392 set to eng, a search for Big.Buck.Bunny should match
        // only the English one.
        var subtitles = Directory.CreateDirectory(Path.Combine(folder, "subtitles")).FullName;
        File.WriteAllText(Path.Combine(subtitles, "Big.Buck.Bunny.eng.srt"), "1\n00:00:01,000 --> 00:00:02,000\nHello rabbit\n");
        File.WriteAllText(Path.Combine(subtitles, "Big.Buck.Bunny.fre.srt"), "1\n00:00:01,000 --> 00:00:02,000\nBonjour lapin\n");
        File.WriteAllText(Path.Combine(subtitles, "Other.Film.eng.srt"), "1\n00:00:01,000 --> 00:00:02,000\nOther\n");
        Environment.SetEnvironmentVariable("STANDIN_SUBTITLES", subtitles);
        var app = await StandInServer.StartAsync();
        AppGlobalSettings.SubtitleServiceUrl = app.Address();
        AppGlobalSettings.LanguageIso6392 = "eng";

        var path = Path.Combine(folder, video);
        // The video's content is random bytes; the search goes by its file name, as the
        // Unknown.Movie case shows in its error message.
        File.WriteAllBytes(path, LoopbackFileServer.RandomBytes(150_000));
        var vm = new SubhubPageViewModel(IOC.Container.GetInstance<ICustomEvent>());
        vm.SelectStorageFile(await Windows.Storage.StorageFile.GetFileFromPathAsync(path));
        return (vm, app);
    }

    static async Task Search(SubhubPageViewModel vm)
    {
        vm.DownloadNowCommand.Execute(null);
        await WaitUntil(() => !vm.IsBusy);
    }

    [Fact]
    public async Task SubhubFindsSubtitlesOfTheVideoInTheLanguageAndDownloadsThemBesideIt()
    {
        var (vm, app) = await NewSubhubPage("Big.Buck.Bunny.mkv");
        try
        {
            await Search(vm);

            // Only the eng file for the video's name matches: the fre file has the wrong language
            // and Other.Film is a different title.
            var item = Assert.Single(vm.Messages);
            Assert.Equal("Big.Buck.Bunny.eng.srt", item.DisplayName);
            Assert.Equal("srt", item.ToFormat);
            item.DownloadCommand.Execute(null);
            await WaitUntil(() => !item.IsBusy);

            // The subtitle is saved beside the video, in the same folder, under the name of the
            // file that was found.
            Assert.Equal(Path.Combine(folder, "Big.Buck.Bunny.eng.srt"), item.FilePath);
            Assert.Contains("Hello rabbit", File.ReadAllText(item.FilePath!));

            item.DeleteCommand.Execute(null);
            Assert.False(File.Exists(item.FilePath));
            Assert.Empty(vm.Messages);
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task SubhubSavesASubtitleFoundByWordsIntoADownloadFolderNotYetMade()
    {
        var (vm, app) = await NewSubhubPage("Other.Film.mp4");
        try
        {
            var downloads = Path.Combine(folder, "Downloads");
            // The new save location doesn't exist yet; after CloseCommand the search goes by
            // QueryText, and the saved name is that text plus the language and the extension.
            AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_UseSaveLocation", downloads);
            vm.CloseCommand.Execute(null);
            vm.QueryText = "Big Buck Bunny";
            await Search(vm);

            var item = Assert.Single(vm.Messages);
            item.DownloadCommand.Execute(null);
            await WaitUntil(() => !item.IsBusy);
            Assert.Contains("Hello rabbit", File.ReadAllText(Path.Combine(downloads, "Big Buck Bunny.eng.srt")));
        }
        finally
        {
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task SubhubSearchFailuresLeaveAMessage()
    {
        var (vm, app) = await NewSubhubPage("Unknown.Movie.mp4");
        try
        {
            await Search(vm);
            Assert.Empty(vm.Messages);
            Assert.Contains("Unknown.Movie", vm.ErrorMessage);

            // Three failures on one view model: no match names the video, the server's error path
            // gives a 500 in the message, and an invalid URL still leaves a message.
            AppGlobalSettings.SubtitleServiceUrl = server.Address + "/error";
            await Search(vm);
            Assert.Empty(vm.Messages);
            Assert.Contains("500", vm.ErrorMessage);

            AppGlobalSettings.SubtitleServiceUrl = "not a url";
            await Search(vm);
            Assert.Empty(vm.Messages);
            Assert.NotNull(vm.ErrorMessage);
        }
        finally
        {
            await app.StopAsync();
        }
    }

    // Speed download manager (aria2)

    SpeedDownloadManagerPageViewModel NewSpeedDownloadManager() => new() { DownloadFolder = Path.Combine(folder, "speed") };

    static async Task<SpeedDownloadItem> AddSpeedDownload(SpeedDownloadManagerPageViewModel vm, string url)
    {
        vm.DownloadUrl = url;
        vm.AddDownloadCommand.Execute(null);
        // The command adds the item in the background, so the helper waits until an entry with
        // this URL exists before returning it.
        await WaitUntil(() => vm.Downloads.Any(d => d.Url == url));
        return vm.Downloads.First(d => d.Url == url);
    }

    static Task WaitForStatus(SpeedDownloadItem item, SpeedDownloadStatus status) => WaitUntil(() => item.Status == status);

    [Fact]
    public async Task SpeedDownloadArrivesWholeAfterPauseAndResume()
    {
        var content = LoopbackFileServer.RandomBytes(4 * 1024 * 1024);
        // The name is percent-encoded in the URL, and the item's FileName shows it decoded with a
        // space.
        var url = server.Add("big%20file.bin", content, "big%20file.bin");
        server.ChunkSize = 32 * 1024;
        // With 32 KB chunks every 20 ms, the 4 MB spreads over 128 chunks, about 2.6 s.
        server.ChunkDelayMs = 20;
        var vm = NewSpeedDownloadManager();

        var item = await AddSpeedDownload(vm, url);
        Assert.Equal("big file.bin", item.FileName);
        await WaitUntil(() => item.BytesReceived > 0 && item.Status == SpeedDownloadStatus.Downloading);

        await WaitUntil(() => vm.ActiveDownloadsDisplay == "1 active" && vm.EmptyStateVisibility == Microsoft.UI.Xaml.Visibility.Collapsed);

        vm.TogglePauseResumeItem(item);
        Assert.Equal(SpeedDownloadStatus.Paused, item.Status);
        Assert.Equal("Paused: big file.bin", vm.StatusText);
        // Waiting 1.5 s while paused checks that the status stays Paused and that the bytes
        // received stay below the full length.
        await Task.Delay(1500);
        Assert.Equal(SpeedDownloadStatus.Paused, item.Status);
        Assert.True(item.BytesReceived < content.Length);

        server.ChunkDelayMs = 0;
        vm.TogglePauseResumeItem(item);
        await WaitForStatus(item, SpeedDownloadStatus.Completed);

        Assert.Equal(Path.Combine(vm.DownloadFolder, "big file.bin"), item.FilePath);
        Assert.Equal(content, File.ReadAllBytes(item.FilePath!));
        Assert.Equal(100, item.Progress);
        Assert.Equal(content.Length, item.TotalBytes);
        Assert.Equal("Download complete: big file.bin", vm.StatusText);
        // After the 4,194,304 bytes complete, the total reads 4 MB and no download is active.
        await WaitUntil(() => vm.TotalDownloadedDisplay == "Total: 4 MB" && vm.ActiveDownloadsDisplay == "0 active");
    }

    [Fact]
    public async Task SpeedDownloadOfAnExistingNameGetsANumberedFile()
    {
        var vm = NewSpeedDownloadManager();
        Directory.CreateDirectory(vm.DownloadFolder);
        // An existing a.bin makes the new download take the numbered name a (1).bin and leaves the
        // older file untouched.
        File.WriteAllText(Path.Combine(vm.DownloadFolder, "a.bin"), "older");
        var content = LoopbackFileServer.RandomBytes(50_000);

        var item = await AddSpeedDownload(vm, server.Add("a.bin", content));
        await WaitForStatus(item, SpeedDownloadStatus.Completed);

        Assert.Equal("a (1).bin", item.FileName);
        Assert.Equal(content, File.ReadAllBytes(item.FilePath!));
        Assert.Equal("older", File.ReadAllText(Path.Combine(vm.DownloadFolder, "a.bin")));
    }

    [Theory]
    [InlineData("")]
    [InlineData("not a url")]
    [InlineData("file:///etc/passwd")]
    public void SpeedDownloadRejectsWhatIsNotAUrl(string url)
    {
        var vm = NewSpeedDownloadManager();
        vm.DownloadUrl = url;
        vm.AddDownloadCommand.Execute(null);

        Assert.Empty(vm.Downloads);
        // An empty URL and an invalid one give different status texts, and a file URL counts as
        // invalid.
        Assert.Equal(url == "" ? "Please enter a URL to download" : "Invalid URL - enter an http, https, ftp or magnet link", vm.StatusText);
    }

    [Theory]
    [InlineData("/missing.bin")]
    [InlineData("/error/file.bin")]
    public async Task SpeedDownloadServerErrorFailsAndRetryCompletesOnceServed(string path)
    {
        var vm = NewSpeedDownloadManager();
        var item = await AddSpeedDownload(vm, server.Address + path);
        await WaitForStatus(item, SpeedDownloadStatus.Failed);
        Assert.NotEmpty(item.ErrorMessage!);
        Assert.StartsWith("Download failed: " + Path.GetFileName(path), vm.StatusText);

        // The missing file is then served, and toggling the failed item starts it again until it
        // completes.
        if (path == "/missing.bin")
        {
            var content = LoopbackFileServer.RandomBytes(30_000);
            server.Add("missing.bin", content);
            vm.TogglePauseResumeItem(item);
            await WaitForStatus(item, SpeedDownloadStatus.Completed);
            Assert.Equal(content, File.ReadAllBytes(item.FilePath!));
        }

        // In the /error case the item is still Failed, so RemoveCompletedCommand clears failed
        // items as well as completed ones, leaving Downloads empty.
        vm.RemoveCompletedCommand.Execute(null);
        Assert.Empty(vm.Downloads);
    }

    [Fact]
    public async Task SpeedDownloadCancelStopsAndRemovesThePartialFile()
    {
        var url = server.Add("slow.bin", LoopbackFileServer.RandomBytes(4 * 1024 * 1024));
        server.ChunkSize = 16 * 1024;
        // With 16 KB chunks every 50 ms, the 4 MB takes 256 chunks, over 12 s, so the cancel lands
        // mid-download.
        server.ChunkDelayMs = 50;
        var vm = NewSpeedDownloadManager();
        var item = await AddSpeedDownload(vm, url);
        await WaitUntil(() => item.BytesReceived > 0);

        vm.SelectedDownload = item;
        // Cancelling the selected item sets Canceled at once; after a short wait, both the partial
        // file and its .aria2 control file must be gone.
        vm.CancelSelectedCommand.Execute(null);

        Assert.Equal(SpeedDownloadStatus.Canceled, item.Status);
        Assert.Equal("Download canceled: slow.bin", vm.StatusText);
        await Task.Delay(500);
        Assert.False(File.Exists(item.FilePath));
        Assert.False(File.Exists(item.FilePath + ".aria2"));
    }
}
