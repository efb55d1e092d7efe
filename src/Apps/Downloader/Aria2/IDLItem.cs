namespace WhisperUI;

/// <summary>One download of the aria2 engine, kept up to date by IDownloadManager.</summary>
public interface IDLItem : INotifyPropertyChanged
{
    string Gid { get; }
    string? Name { get; }
    /// <summary>aria2's status: active, waiting, paused, error, complete or removed.</summary>
    string? State { get; }
    /// <summary>Percent done, 0-100.</summary>
    double Progress { get; }
    /// <summary>aria2's piece bitfield in hex (one bit a piece).</summary>
    string? Bits { get; }
    string? Trackers { get; }
    string? InfoHash { get; }
    string? Dir { get; }
    string? ErrorMessage { get; }
    long TotalLength { get; }
    long CompletedLength { get; }
    long UploadLength { get; }
    long DownloadSpeed { get; }
    long UploadSpeed { get; }
    int Connections { get; }
    IReadOnlyList<IDLItemFile> Files { get; }
}

/// <summary>One file of a download.</summary>
public interface IDLItemFile
{
    int Index { get; }
    string Path { get; }
    string Name { get; }
    long Length { get; }
    long CompletedLength { get; }
    double Progress { get; }
    bool Selected { get; }
}
