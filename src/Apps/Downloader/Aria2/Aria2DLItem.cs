/*
 * Keeps an aria2 download's state for binding: Update copies one tellStatus JObject into the
 * properties, parsing aria2's string-encoded numbers and working out progress, the tracker list,
 * the file list and a display name. Each change notification goes through IOC.RunAtUI before the
 * base class raises it. Uris gathers every file URI seen, so the download can be added again, and
 * Aria2DLItemFile describes one file entry.
 */
using Newtonsoft.Json.Linq;

namespace WhisperUI;

/// <summary>An aria2 download as the JSON-RPC tellStatus answer describes it; updated in place.</summary>
public class Aria2DLItem : ViewModelBase, IDLItem
{
    string? _name, _state, _bits, _trackers, _infoHash, _dir, _errorMessage;
    double _progress;
    long _totalLength, _completedLength, _uploadLength, _downloadSpeed, _uploadSpeed;
    int _connections;
    IReadOnlyList<IDLItemFile> _files = Array.Empty<IDLItemFile>();

    /// <summary>
    /// Gid is the aria2 id this item stands for; every other property is filled by Update, except
    /// TorrentFile and the initial Uris.
    /// </summary>
    public Aria2DLItem(string gid) => Gid = gid;

    public string Gid { get; }
    /// <summary>The URIs it was added with, to start it again after a stop.</summary>
    public List<string> Uris { get; } = new();
    public string? TorrentFile { get; set; }

    public string? Name { get => _name; private set => Set(ref _name, value); }
    public string? State { get => _state; private set => Set(ref _state, value); }
    public double Progress { get => _progress; private set => Set(ref _progress, value); }
    public string? Bits { get => _bits; private set => Set(ref _bits, value); }
    public string? Trackers { get => _trackers; private set => Set(ref _trackers, value); }
    public string? InfoHash { get => _infoHash; private set => Set(ref _infoHash, value); }
    public string? Dir { get => _dir; private set => Set(ref _dir, value); }
    public string? ErrorMessage { get => _errorMessage; private set => Set(ref _errorMessage, value); }
    public long TotalLength { get => _totalLength; private set => Set(ref _totalLength, value); }
    public long CompletedLength { get => _completedLength; private set => Set(ref _completedLength, value); }
    public long UploadLength { get => _uploadLength; private set => Set(ref _uploadLength, value); }
    public long DownloadSpeed { get => _downloadSpeed; private set => Set(ref _downloadSpeed, value); }
    public long UploadSpeed { get => _uploadSpeed; private set => Set(ref _uploadSpeed, value); }
    public int Connections { get => _connections; private set => Set(ref _connections, value); }
    public IReadOnlyList<IDLItemFile> Files { get => _files; private set => Set(ref _files, value); }

    public override void OnPropertyChanged(string? propertyName = null)
    {
        // Each notification is handed to IOC.RunAtUI instead of being raised directly.
        IOC.RunAtUI(() => base.OnPropertyChanged(propertyName));
    }

    /// <summary>
    /// aria2 sends numbers as JSON strings; the string cast and TryParse turn them into a long and
    /// give 0 for a missing or non-numeric field, e.g. "1048576" gives 1048576 and null gives 0.
    /// </summary>
    static long L(JToken? token) => long.TryParse((string?)token, out var value) ? value : 0;

    public void Update(JObject status)
    {
        State = (string?)status["status"];
        TotalLength = L(status["totalLength"]);
        CompletedLength = L(status["completedLength"]);
        UploadLength = L(status["uploadLength"]);
        DownloadSpeed = L(status["downloadSpeed"]);
        UploadSpeed = L(status["uploadSpeed"]);
        Connections = (int)L(status["connections"]);
        // Percent rounded to one decimal, e.g. 512 of 2048 bytes gives 25.0; with an unknown total
        // (0), a "complete" status reads 100 and any other status reads 0.
        Progress = TotalLength > 0 ? Math.Round(CompletedLength * 100.0 / TotalLength, 1) : State == "complete" ? 100 : 0;
        Bits = (string?)status["bitfield"];
        InfoHash = (string?)status["infoHash"];
        Dir = (string?)status["dir"];
        ErrorMessage = (string?)status["errorMessage"];
        // announceList is a list of tiers, each a list of tracker URLs; flattening it and calling
        // Distinct gives one line per tracker, e.g. [[a,b],[a]] gives a and b. Without a
        // bittorrent section the value is null.
        Trackers = status["bittorrent"]?["announceList"] is JArray tiers
            ? string.Join(Environment.NewLine, tiers.SelectMany(t => t).Select(t => (string?)t).Distinct())
            : null;

        // A missing files array counts as empty; "selected" arrives as the string "true", and only
        // each file's first listed uri is kept.
        var files = (status["files"] as JArray ?? new JArray()).OfType<JObject>().Select(f => new Aria2DLItemFile(
            (int)L(f["index"]), (string?)f["path"] ?? string.Empty, L(f["length"]), L(f["completedLength"]), (string?)f["selected"] == "true",
            f["uris"]?.Select(u => (string?)u["uri"]).FirstOrDefault())).ToList();
        // An answer with no files keeps the previous list rather than clearing it.
        if (files.Count > 0) Files = files;
        // Each new non-empty URI is appended in the order it is first seen, and one already in
        // Uris is not added again.
        foreach (var uri in files.Select(f => f.Uri).Where(u => u.IsNotEmptyItems() && !Uris.Contains(u!))) Uris.Add(uri!);

        // The torrent's name comes first, then the first non-empty file path name, then the first
        // file URI; if none is present, the current Name is kept.
        Name = (string?)status["bittorrent"]?["info"]?["name"]
               ?? files.Select(f => f.Name).FirstOrDefault(n => n.IsNotEmptyItems())
               ?? files.Select(f => f.Uri).FirstOrDefault(u => u.IsNotEmptyItems())
               ?? Name;
    }
}

/// <summary>
/// One file of the download; Name and Progress are computed from the stored fields on each read.
/// </summary>
public record Aria2DLItemFile(int Index, string Path, long Length, long CompletedLength, bool Selected, string? Uri) : IDLItemFile
{
    /// <summary>
    /// An empty path gives an empty Name; otherwise the last path segment is used.
    /// </summary>
    public string Name => Path.IsEmptyItems() ? string.Empty : System.IO.Path.GetFileName(Path);
    /// <summary>
    /// For example, 300 of 1200 bytes gives 25; a zero length gives 0.
    /// </summary>
    public double Progress => Length > 0 ? Math.Round(CompletedLength * 100.0 / Length, 1) : 0;
}
