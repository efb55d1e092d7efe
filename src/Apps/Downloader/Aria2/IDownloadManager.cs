/*
 * Drives a local aria2 engine through JSON-RPC over HTTP. Aria2DownloadManager keeps one
 * Aria2DLItem per gid, and list and status calls update those same objects in place, so views
 * holding an item see it change. Start and Stop refresh the status first and choose their calls
 * from it. Start re-adds a failed or removed download from the URIs or torrent path it remembers.
 * Delete stops a download, then clears its result from the engine and from the cache.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WhisperUI;

/// <summary>The aria2 engine started by DownloaderHttpStartServer, over its JSON-RPC.</summary>
public interface IDownloadManager
{
    /// <summary>Waits until the engine at GlobalApp.Host answers; gives its version.</summary>
    Task<string> InitAsync();
    /// <summary>Adds an http(s)/ftp URL or a magnet link.</summary>
    Task<IDLItem> AddUriAsync(string uri, string? dir = null);
    Task<IDLItem> AddTorrentAsync(string torrentFile, string? dir = null);
    /// <summary>All downloads: active, waiting (and paused) and stopped.</summary>
    Task<IList<IDLItem>> GetItemsAsync();
    Task RefreshAsync(IDLItem item);
    /// <summary>The peers (BitTorrent) of the download: "ip:port" each.</summary>
    Task<IList<string>> GetPeersAsync(IDLItem item);
    Task PauseAsync(IDLItem item);
    /// <summary>Resumes a paused download, or starts a stopped or failed one again.</summary>
    Task StartAsync(IDLItem item);
    /// <summary>Stops the download; its partly downloaded file stays for a later start.</summary>
    Task StopAsync(IDLItem item);
    /// <summary>Removes the download from the list (stopping it first).</summary>
    Task DeleteAsync(IDLItem item);
}

public class Aria2DownloadManager : IDownloadManager
{
    static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(10) };
    /// <summary>
    /// The status fields requested on every tellStatus, tellActive, tellWaiting and tellStopped
    /// call.
    /// </summary>
    static readonly string[] Keys = { "gid", "status", "totalLength", "completedLength", "uploadLength", "downloadSpeed", "uploadSpeed",
        "connections", "bitfield", "infoHash", "dir", "errorCode", "errorMessage", "files", "bittorrent" };

    /// <summary>
    /// Maps each gid to its item and is guarded by its own lock; an entry goes when that download's
    /// result is removed.
    /// </summary>
    readonly Dictionary<string, Aria2DLItem> items = new();
    int id;

    /// <summary>One JSON-RPC call to GlobalApp.Host with the secret; gives the result, or throws aria2's error.</summary>
    public async Task<JToken> CallAsync(string method, params object[] parameters)
    {
        // aria2 takes the secret as the first parameter, in the form token:secret, ahead of the
        // method's own parameters.
        var request = new JObject
        {
            ["jsonrpc"] = "2.0",
            ["id"] = Interlocked.Increment(ref id).ToString(),
            ["method"] = method,
            ["params"] = new JArray(new object[] { "token:" + GlobalApp.RpcSecret }.Concat(parameters).Select(p => JToken.FromObject(p))),
        };
        using var response = await http.PostAsync(GlobalApp.Host, new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json"));
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        if (body["error"] is JObject error) throw new InvalidOperationException((string?)error["message"] ?? "aria2 error");
        return body["result"]!;
    }

    public async Task<string> InitAsync()
    {
        // Up to 51 attempts are made: the first 50 failures each wait 200 ms (10 s in all), and
        // the 51st failure is thrown to the caller.
        for (var i = 0; ; i++)
        {
            try
            {
                return (string)(await CallAsync("aria2.getVersion"))["version"]!;
            }
            catch (Exception) when (i < 50)
            {
                await Task.Delay(200);
            }
        }
    }

    Aria2DLItem ItemOf(string gid)
    {
        lock (items)
        {
            if (!items.TryGetValue(gid, out var item)) items[gid] = item = new Aria2DLItem(gid);
            return item;
        }
    }

    static Dictionary<string, string> Options(string? dir) => dir.IsNotEmptyItems() ? new() { ["dir"] = dir! } : new();

    public async Task<IDLItem> AddUriAsync(string uri, string? dir = null)
    {
        var gid = (string)(await CallAsync("aria2.addUri", new[] { uri }, Options(dir)))!;
        var item = ItemOf(gid);
        // The URI is remembered so StartAsync can add the download again after it fails or is
        // removed.
        item.Uris.Add(uri);
        await RefreshAsync(item);
        return item;
    }

    public async Task<IDLItem> AddTorrentAsync(string torrentFile, string? dir = null)
    {
        // aria2.addTorrent takes the torrent's content base64-encoded; the empty array means no
        // extra web seed URIs.
        var torrent = Convert.ToBase64String(await File.ReadAllBytesAsync(torrentFile));
        var gid = (string)(await CallAsync("aria2.addTorrent", torrent, Array.Empty<string>(), Options(dir)))!;
        var item = ItemOf(gid);
        item.TorrentFile = torrentFile;
        await RefreshAsync(item);
        return item;
    }

    public async Task<IList<IDLItem>> GetItemsAsync()
    {
        // The cast passes Keys as a single parameter. A bare string[] would become the params
        // array itself, and each key would then be sent as a separate parameter.
        var active = await CallAsync("aria2.tellActive", (object)Keys);
        // Offset 0 and at most 1000 entries from each of the waiting and stopped lists.
        var waiting = await CallAsync("aria2.tellWaiting", 0, 1000, Keys);
        var stopped = await CallAsync("aria2.tellStopped", 0, 1000, Keys);
        var result = new List<IDLItem>();
        foreach (var status in active.Concat(waiting).Concat(stopped).OfType<JObject>())
        {
            var item = ItemOf((string)status["gid"]!);
            item.Update(status);
            // A download moving between the lists while they are read shows up once.
            if (!result.Contains(item)) result.Add(item);
        }
        return result;
    }

    public async Task RefreshAsync(IDLItem item)
    {
        ((Aria2DLItem)item).Update((JObject)await CallAsync("aria2.tellStatus", item.Gid, Keys));
    }

    public async Task<IList<string>> GetPeersAsync(IDLItem item)
    {
        var peers = await CallAsync("aria2.getPeers", item.Gid);
        return peers.Select(p => $"{(string?)p["ip"]}:{(string?)p["port"]}").ToList();
    }

    public async Task PauseAsync(IDLItem item)
    {
        await CallAsync("aria2.forcePause", item.Gid);
        await RefreshAsync(item);
    }

    public async Task StartAsync(IDLItem item)
    {
        await RefreshAsync(item);
        if (item.State == "paused")
        {
            await CallAsync("aria2.unpause", item.Gid);
            await RefreshAsync(item);
            return;
        }
        // A failed or removed download has its old result dropped and is added again under a new
        // gid; complete, active and waiting downloads are left as they are.
        if (item.State is "removed" or "error" && item is Aria2DLItem stopped)
        {
            await CallAsync("aria2.removeDownloadResult", item.Gid);
            lock (items) items.Remove(item.Gid);
            var again = stopped.TorrentFile != null
                ? await AddTorrentAsync(stopped.TorrentFile, stopped.Dir)
                : await AddUriAsync(stopped.Uris.First(), stopped.Dir);
            // Only the first URI is sent to aria2; the others are only recorded on the new item
            // for later restarts.
            foreach (var uri in stopped.Uris.Skip(1)) ((Aria2DLItem)again).Uris.Add(uri);
        }
    }

    public async Task StopAsync(IDLItem item)
    {
        await RefreshAsync(item);
        // Only live downloads need forceRemove; stopped ones go straight to the wait.
        if (item.State is "active" or "waiting" or "paused") await CallAsync("aria2.forceRemove", item.Gid);
        await WaitStoppedAsync(item);
    }

    public async Task DeleteAsync(IDLItem item)
    {
        await StopAsync(item);
        await CallAsync("aria2.removeDownloadResult", item.Gid);
        lock (items) items.Remove(item.Gid);
    }

    async Task WaitStoppedAsync(IDLItem item)
    {
        // Polls up to 50 times, 100 ms apart (about 5 s), and returns without error even if no
        // final state was reached.
        for (var i = 0; i < 50; i++)
        {
            await RefreshAsync(item);
            if (item.State is "removed" or "error" or "complete") return;
            await Task.Delay(100);
        }
    }
}
