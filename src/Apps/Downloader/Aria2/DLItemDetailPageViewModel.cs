/*
 * Shows the live details of one aria2 download as display strings. Setting SelectedItem to a new
 * value starts one refresh, and StartListen runs a background loop that refreshes once a second
 * until StopListen cancels it. Each refresh asks the download manager to update the item from the
 * engine and counts its peers. It then sets every display property together on the UI thread.
 * OpenCommand goes to the file list through GotoFilesCallback when the download has several files,
 * and otherwise opens its folder.
 */
namespace WhisperUI;

/// <summary>The details of one aria2 download: progress, speed, sizes, peers, trackers and files.</summary>
public class DLItemDetailPageViewModel : ViewModelBase
{
    readonly IDownloadManager downloadManager;
    /// <summary>
    /// Token of the running refresh loop; StartListen cancels it before making a new one.
    /// </summary>
    CancellationTokenSource? listening;
    IDLItem? _selectedItem;
    string? _progress, _peers, _speed, _size, _sizeDownload, _sizeUpload, _count, _downloadDir, _bits;
    IReadOnlyList<IDLItemFile> _files = Array.Empty<IDLItemFile>();

    public DLItemDetailPageViewModel(IDownloadManager downloadManager)
    {
        this.downloadManager = downloadManager;
        UseLocalDispather = true;
        OpenCommand = new(async _ =>
        {
            // Two or more files go to the file list; one file or none opens DownloadDir, if it is
            // set.
            if (Files.Count > 1) GotoFilesCallback?.Invoke();
            else if (DownloadDir.IsNotEmptyItems()) await Windows.System.Launcher.LaunchFolderPathAsync(DownloadDir);
        });
    }

    public Action? GotoFilesCallback { get; set; }
    public SimpleCommand OpenCommand { get; }

    public IDLItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            // Refreshes only when Set reports a change; the refresh is not awaited, and its errors
            // are caught inside RefreshAsync.
            if (Set(ref _selectedItem, value)) _ = RefreshAsync();
        }
    }

    public string? Progress { get => _progress; private set => Set(ref _progress, value); }
    public string? Peers { get => _peers; private set => Set(ref _peers, value); }
    public string? Speed { get => _speed; private set => Set(ref _speed, value); }
    public string? Size { get => _size; private set => Set(ref _size, value); }
    public string? SizeDownload { get => _sizeDownload; private set => Set(ref _sizeDownload, value); }
    public string? SizeUpload { get => _sizeUpload; private set => Set(ref _sizeUpload, value); }
    public string? Count { get => _count; private set => Set(ref _count, value); }
    public string? DownloadDir { get => _downloadDir; private set => Set(ref _downloadDir, value); }
    public string? Bits { get => _bits; private set => Set(ref _bits, value); }
    public IReadOnlyList<IDLItemFile> Files { get => _files; private set => Set(ref _files, value); }

    /// <summary>Refreshes the details once a second until StopListen.</summary>
    public void StartListen()
    {
        StopListen();
        // The loop checks its own local token, which StopListen cancels through listening; a later
        // StartListen cancels it before replacing the field.
        var cancellation = listening = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!cancellation.IsCancellationRequested)
            {
                await RefreshAsync();
                // Cancellation is only checked between rounds, so the loop ends after the current
                // refresh and delay finish.
                await Task.Delay(1000);
            }
        });
    }

    public void StopListen() => listening?.Cancel();

    public async Task RefreshAsync()
    {
        if (SelectedItem is not { } item) return;
        try
        {
            await downloadManager.RefreshAsync(item);
            // Downloads with an info hash (BitTorrent) count the peers aria2 reports; others show
            // their connection count instead.
            var peers = item.InfoHash.IsNotEmptyItems() ? (await downloadManager.GetPeersAsync(item)).Count : item.Connections;
            IOC.RunAtUI(() =>
            {
                Progress = $"{item.Progress:0.#}%";
                Peers = peers.ToString();
                Speed = $"↓ {SpeedDownloadItem.FormatBytes(item.DownloadSpeed)}/s  ↑ {SpeedDownloadItem.FormatBytes(item.UploadSpeed)}/s";
                Size = SpeedDownloadItem.FormatBytes(item.TotalLength);
                SizeDownload = SpeedDownloadItem.FormatBytes(item.CompletedLength);
                SizeUpload = SpeedDownloadItem.FormatBytes(item.UploadLength);
                Count = item.Files.Count == 1 ? "1 file" : $"{item.Files.Count} files";
                DownloadDir = item.Dir;
                Bits = item.Bits;
                Files = item.Files;
            });
        }
        catch (Exception ex)
        {
            // A failed refresh is only logged, and the display keeps its last values.
            Debug.WriteLine(ex);
        }
    }
}
