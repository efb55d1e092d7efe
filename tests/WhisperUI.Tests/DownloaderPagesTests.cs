/*
 * Runs the aria2 download list and detail view models against files served by LoopbackFileServer.
 * Aria2EngineFixture starts the engine once for the class and, at the end, stops it and deletes
 * its download folder. Each test adds items through AddNewCommand and then polls, reloading the
 * list through WaitLoaded until an item's state or length shows the expected progress. The server
 * can slow its replies by chunk size and delay, so pause and stop land mid-download before the
 * test removes the delay to finish. A single-file torrent built by hand, with a web seed, covers
 * the detail page.
 */
using System.Security.Cryptography;
using System.Text;
using WhisperUI.HttpStartServers;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>Starts the aria2 engine once, as the downloader shell does, and stops it after the tests.</summary>
public sealed class Aria2EngineFixture : IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("aria2-downloads").FullName;

    public async Task InitializeAsync()
    {
        // The save location is written before the engine starts, so files land in Folder, where
        // the tests read them back.
        AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_UseSaveLocation", Folder);
        await IOC.Container.GetInstance<DownloaderHttpStartServer>().StartServerAsync();
    }

    public async Task DisposeAsync()
    {
        await IOC.Container.GetInstance<DownloaderHttpStartServer>().CancelAsync();
        // The recursive delete runs after the engine is cancelled and removes every file the tests
        // downloaded.
        Directory.Delete(Folder, true);
    }
}

/// <summary>The aria2 download pages' view models against files served on loopback.</summary>
[Collection("Downloads")]
public class DownloaderPagesTests : IClassFixture<Aria2EngineFixture>, IDisposable
{
    readonly Aria2EngineFixture engine;
    readonly LoopbackFileServer server = new();

    public DownloaderPagesTests(Aria2EngineFixture engine) => this.engine = engine;

    public void Dispose() => server.Dispose();

    /// <summary>
    /// Polls every 100 ms until the condition holds and throws TimeoutException after the given
    /// seconds, 60 by default, so a hung download fails the test instead of blocking it.
    /// </summary>
    static async Task WaitUntil(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            await Task.Delay(100);
        }
    }

    static async Task<IDLItem> Add(DLItemsPageViewModel vm, string uri)
    {
        await vm.LoadAsync();
        // The snapshot taken before adding lets the new item be found as the one not in it; Single
        // fails if the command added none or more than one.
        var before = vm.Items.ToList();
        vm.AddNewCommand.Execute(uri);
        // The wait also ends on an error, so a rejected URL does not wait out the full timeout;
        // the error is then asserted to be null.
        await WaitUntil(() => !vm.IsBusy && (vm.Items.Except(before).Any() || vm.ErrorMessage != null));
        Assert.Null(vm.ErrorMessage);
        return vm.Items.Except(before).Single();
    }

    static Task WaitForState(DLItemsPageViewModel vm, IDLItem item, string state) => WaitLoaded(vm, () => item.State == state);

    /// <summary>Reloads the list until the condition holds.</summary>
    static async Task WaitLoaded(DLItemsPageViewModel vm, Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(60);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            await Task.Delay(100);
            await vm.LoadAsync();
        }
    }

    static async Task Run(DLItemsPageViewModel vm, SimpleCommand command, params IDLItem[] items)
    {
        vm.SelectedItems = items;
        command.Execute(null);
        // The short delay gives the command time to set IsBusy; without it, the wait could see the
        // not-yet-busy state and return before the command has run.
        await Task.Delay(50);
        await WaitUntil(() => !vm.IsBusy);
    }

    [Fact]
    public async Task DownloadArrivesWholeAfterPauseAndStartAgain()
    {
        var content = LoopbackFileServer.RandomBytes(3 * 1024 * 1024);
        var url = server.Add("paused.bin", content);
        // With 32 KB chunks and a 30 ms pause between them, the 3 MB file takes 96 chunks, about
        // 2.9 s, which leaves time for the pause to land mid-download.
        server.ChunkSize = 32 * 1024;
        server.ChunkDelayMs = 30;
        var vm = IOC.Container.GetInstance<DLItemsPageViewModel>();

        var item = await Add(vm, url);
        await WaitLoaded(vm, () => item.CompletedLength > 0);
        await Run(vm, vm.PauseCommand, item);
        Assert.Equal("paused", item.State);

        // The delay is removed before starting again so that the rest arrives quickly; the file on
        // disk must still equal the original bytes.
        server.ChunkDelayMs = 0;
        await Run(vm, vm.StartCommand, item);
        await WaitForState(vm, item, "complete");

        Assert.Equal("paused.bin", item.Name);
        Assert.Equal(100, item.Progress);
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(engine.Folder, "paused.bin")));
    }

    [Fact]
    public async Task StoppedDownloadStartsAgainAndContinuesThenDeleteRemovesIt()
    {
        var content = LoopbackFileServer.RandomBytes(3 * 1024 * 1024);
        var url = server.Add("stopped.bin", content);
        server.ChunkSize = 32 * 1024;
        server.ChunkDelayMs = 30;
        var vm = IOC.Container.GetInstance<DLItemsPageViewModel>();

        var item = await Add(vm, url);
        await WaitLoaded(vm, () => item.CompletedLength > 0);
        await Run(vm, vm.StopCommand, item);
        // Stop leaves the item removed, and Start then makes a new entry under the same name with
        // a different Gid, so the test follows that new entry.
        Assert.Equal("removed", item.State);

        server.ChunkDelayMs = 0;
        await Run(vm, vm.StartCommand, item);
        await WaitLoaded(vm, () => vm.Items.Any(c => c.Name == "stopped.bin" && c.Gid != item.Gid));
        var again = vm.Items.Single(c => c.Name == "stopped.bin" && c.Gid != item.Gid);
        await WaitForState(vm, again, "complete");
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(engine.Folder, "stopped.bin")));
        // The server must have counted resumed requests, so the second download picked up from the
        // stopped one.
        Assert.True(server.ResumedRequests > 0);

        await Run(vm, vm.DeleteCommand, again);
        Assert.DoesNotContain(vm.Items, c => c.Gid == again.Gid);
        // Delete drops the entry from the list but leaves the downloaded file on disk.
        Assert.True(File.Exists(Path.Combine(engine.Folder, "stopped.bin")));
    }

    [Fact]
    public async Task ListsSortAndFilterTheDownloads()
    {
        var vm = IOC.Container.GetInstance<DLItemsPageViewModel>();
        var small = await Add(vm, server.Add("b-small.bin", LoopbackFileServer.RandomBytes(10_000)));
        var large = await Add(vm, server.Add("a-large.bin", LoopbackFileServer.RandomBytes(200_000)));
        await WaitForState(vm, small, "complete");
        await WaitForState(vm, large, "complete");

        vm.SelectSortCommand.Execute("ByFileName");
        await WaitUntil(() => vm.SortBy == "ByFileName" && !vm.IsBusy);
        // By name, a-large.bin comes before b-small.bin, and by size the larger file also comes
        // first, so the same order is expected both times.
        Assert.True(vm.Items.IndexOf(large) < vm.Items.IndexOf(small));
        vm.SelectSortCommand.Execute("ByFileSize");
        await WaitUntil(() => vm.SortBy == "ByFileSize" && !vm.IsBusy);
        Assert.True(vm.Items.IndexOf(large) < vm.Items.IndexOf(small));
        vm.SelectSortCommand.Execute("ByRemaining");
        await WaitUntil(() => vm.SortBy == "ByRemaining" && !vm.IsBusy);
        // Pairing the list with itself shifted by one checks each pair of neighbours: the
        // remaining bytes, total minus completed, must not decrease down the list.
        Assert.All(vm.Items.Zip(vm.Items.Skip(1)), p => Assert.True(p.First.TotalLength - p.First.CompletedLength <= p.Second.TotalLength - p.Second.CompletedLength));

        var downloading = IOC.Container.GetInstance<DLItemsPageViewModel>();
        // Number chooses which list a new view model loads: the finished small file is absent from
        // list 1 and present in list 2.
        downloading.Number = 1;
        await downloading.LoadAsync();
        Assert.DoesNotContain(small, downloading.Items);
        var stopped = IOC.Container.GetInstance<DLItemsPageViewModel>();
        stopped.Number = 2;
        await stopped.LoadAsync();
        Assert.Contains(small, stopped.Items);
    }

    [Fact]
    public async Task BadUrlAndServerErrorAreReported()
    {
        var vm = IOC.Container.GetInstance<DLItemsPageViewModel>();
        await vm.LoadAsync();
        var count = vm.Items.Count;
        // A string that is not a URL must set ErrorMessage and add nothing, whereas the server's
        // /error path does give an item, which later reaches the error state with a message.
        vm.AddNewCommand.Execute("not a url");
        await Task.Delay(50);
        await WaitUntil(() => !vm.IsBusy);
        Assert.NotNull(vm.ErrorMessage);
        Assert.Equal(count, vm.Items.Count);

        var failed = await Add(vm, server.Address + "/error/broken.bin");
        await WaitForState(vm, failed, "error");
        Assert.NotEmpty(failed.ErrorMessage!);
    }

    [Fact]
    public async Task DetailsShowSizesFilesTrackersAndInfoHashOfATorrent()
    {
        var content = LoopbackFileServer.RandomBytes(100_000);
        server.Add("seeded.bin", content);
        var torrent = Path.Combine(engine.Folder, "seeded.torrent");
        // The content can come from the web seed at the server root, where seeded.bin is served;
        // the announce URL is only checked as the Trackers text.
        File.WriteAllBytes(torrent, Torrent("seeded.bin", content, "http://127.0.0.1:9/announce", server.Address + "/"));
        var vm = IOC.Container.GetInstance<DLItemsPageViewModel>();

        var item = await Add(vm, torrent);
        await WaitLoaded(vm, () => item.CompletedLength == content.Length);

        var details = IOC.Container.GetInstance<DLItemDetailPageViewModel>();
        details.SelectedItem = item;
        await details.RefreshAsync();

        Assert.Equal("seeded.bin", item.Name);
        Assert.Equal("http://127.0.0.1:9/announce", item.Trackers);
        // The expected info hash is the SHA-1 of the bencoded info dictionary, built again by the
        // same InfoDictionary call and written as lowercase hex.
        Assert.Equal(Convert.ToHexString(SHA1.HashData(InfoDictionary("seeded.bin", content))).ToLowerInvariant(), item.InfoHash);
        Assert.Equal("100%", details.Progress);
        Assert.Equal("1 file", details.Count);
        Assert.Equal(engine.Folder, details.DownloadDir);
        // 100,000 bytes divided by 1024 is 97.656…, shown with two decimals as 97.66 KB.
        Assert.Equal("97.66 KB", details.Size);
        Assert.Equal("seeded.bin", details.Files.Single().Name);
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(engine.Folder, "seeded.bin")));
    }

    // A single-file .torrent whose content a web seed (url-list) serves.
    static byte[] Torrent(string name, byte[] content, string announce, string webSeed)
    {
        // Writes a bencoded dictionary: d, then key and value pairs, then e. Strings are
        // length-prefixed as length:bytes, so Bytes writes the byte count in ASCII before the
        // data. The keys announce, info and url-list go in sorted order, as bencoding requires.
        var output = new MemoryStream();
        void Str(string s) => Bytes(Encoding.UTF8.GetBytes(s));
        void Bytes(byte[] b) { var len = Encoding.ASCII.GetBytes(b.Length + ":"); output.Write(len); output.Write(b); }
        output.WriteByte((byte)'d');
        Str("announce"); Str(announce);
        // The info dictionary is written as bytes that are already encoded, so its hash matches
        // the one the test computes from the same call.
        Str("info"); output.Write(InfoDictionary(name, content));
        Str("url-list"); Str(webSeed);
        output.WriteByte((byte)'e');
        return output.ToArray();
    }

    static byte[] InfoDictionary(string name, byte[] content)
    {
        // With 16384-byte pieces, 100,000 bytes give six full pieces and a last one of 1,696
        // bytes; each piece is hashed with SHA-1, and the seven 20-byte hashes are joined into the
        // 140-byte pieces string.
        const int pieceLength = 16384;
        var pieces = new MemoryStream();
        for (var i = 0; i < content.Length; i += pieceLength)
            pieces.Write(SHA1.HashData(content.AsSpan(i, Math.Min(pieceLength, content.Length - i))));
        var output = new MemoryStream();
        void Str(string s) => Bytes(Encoding.UTF8.GetBytes(s));
        void Bytes(byte[] b) { output.Write(Encoding.ASCII.GetBytes(b.Length + ":")); output.Write(b); }
        output.WriteByte((byte)'d');
        // Integers are written as i, digits, e, and the keys length, name, piece length and pieces
        // stay in sorted order.
        Str("length"); output.Write(Encoding.ASCII.GetBytes($"i{content.Length}e"));
        Str("name"); Str(name);
        Str("piece length"); output.Write(Encoding.ASCII.GetBytes($"i{pieceLength}e"));
        Str("pieces"); Bytes(pieces.ToArray());
        output.WriteByte((byte)'e');
        return output.ToArray();
    }
}
