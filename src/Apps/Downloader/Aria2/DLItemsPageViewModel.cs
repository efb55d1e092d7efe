/*
 * Mirrors the aria2 engine's download list into Items. A load fetches every download, keeps those
 * that match Number and orders them by SortBy. It then edits Items in place on the UI thread, so
 * existing rows stay put. The first load that ends with DispatcherQueue set starts a one-second
 * timer that repeats the load from then on. Start, pause, stop and delete make one manager call
 * per target item, record the last error, then reload.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>
/// The list of the aria2 engine's downloads: Number picks which (0 all, 1 downloading, 2 stopped),
/// SortBy their order; start, pause, stop and delete act on the selected downloads, or on all
/// when none is selected.
/// </summary>
public class DLItemsPageViewModel : ViewModelBase
{
    readonly IDownloadManager downloadManager;
    readonly ICustomEvent customEvent;
    DispatcherQueueTimer? refreshTimer;
    string _sortBy = "Default";

    public DLItemsPageViewModel(IDownloadManager downloadManager, ICustomEvent customEvent)
    {
        this.downloadManager = downloadManager;
        this.customEvent = customEvent;
        UseLocalDispather = true;

        AddNewCommand = new(async p => await AddNewAsync(p as string));
        StartCommand = new(async _ => await ForEachAsync(downloadManager.StartAsync));
        // Only active or waiting downloads are sent a pause; the rest complete at once with no
        // call.
        PauseCommand = new(async _ => await ForEachAsync(c => c.State is "active" or "waiting" ? downloadManager.PauseAsync(c) : Task.CompletedTask));
        StopCommand = new(async _ => await ForEachAsync(downloadManager.StopAsync));
        DeleteCommand = new(async _ => await ForEachAsync(downloadManager.DeleteAsync));
        SelectSortCommand = new(async p =>
        {
            SortBy = p as string ?? "Default";
            await LoadAsync();
        });
    }

    public ObservableCollection<IDLItem> Items { get; } = new();
    public IDLItem[]? SelectedItems { get; set; }
    public int Number { get; set; }
    /// <summary>
    /// Must be set before a load finishes for the refresh timer to start; a later load starts it
    /// once it is set.
    /// </summary>
    public DispatcherQueue? DispatcherQueue { get; set; }

    /// <summary>Why the last action failed, or null.</summary>
    public string? ErrorMessage { get; private set; }

    public string SortBy { get => _sortBy; set => Set(ref _sortBy, value); }

    public SimpleCommand AddNewCommand { get; }
    public SimpleCommand StartCommand { get; }
    public SimpleCommand PauseCommand { get; }
    public SimpleCommand StopCommand { get; }
    public SimpleCommand DeleteCommand { get; }
    public SimpleCommand SelectSortCommand { get; }

    public override async Task LoadAsync()
    {
        using var __ = MakeBusy();
        await LoadItemsAsync();
    }

    async Task LoadItemsAsync()
    {
        try
        {
            var all = await downloadManager.GetItemsAsync();
            // Number 1 keeps paused downloads with the running ones, Number 2 keeps finished,
            // failed and removed ones, and any other value keeps all.
            var shown = Sort(all.Where(c => Number switch
            {
                1 => c.State is "active" or "waiting" or "paused",
                2 => c.State is "complete" or "error" or "removed",
                _ => true,
            })).ToList();
            IOC.RunAtUI(() =>
            {
                lock (Items)
                {
                    // Except and IndexOf find an item again across loads because
                    // Aria2DownloadManager hands back the same object for the same gid.
                    foreach (var gone in Items.Except(shown).ToList()) Items.Remove(gone);
                    // Example: Items [A,B,C] and shown [C,A]. Removing B gives [A,C], then C moves
                    // from 1 to 0 to give [C,A], and A already sits at 1.
                    for (var i = 0; i < shown.Count; i++)
                    {
                        var at = Items.IndexOf(shown[i]);
                        if (at < 0) Items.Insert(i, shown[i]);
                        else if (at != i) Items.Move(at, i);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            customEvent.TrackError(ex);
        }
        // Runs after failures too, so a failed first load still starts the periodic refresh.
        StartRefreshTimer();
    }

    /// <summary>
    /// Unknown keys, Default included, keep the engine's order: active, then waiting, then stopped.
    /// ByRemaining sorts ascending, so a 100 MB download with 90 MB done (10 left) comes before one
    /// with 40 MB done (60 left).
    /// </summary>
    IEnumerable<IDLItem> Sort(IEnumerable<IDLItem> items) => SortBy switch
    {
        "ByFileName" => items.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase),
        "ByFileSize" => items.OrderByDescending(c => c.TotalLength),
        "ByProgress" => items.OrderByDescending(c => c.Progress),
        "ByRemaining" => items.OrderBy(c => c.TotalLength - c.CompletedLength),
        "ByDownloadSpeed" => items.OrderByDescending(c => c.DownloadSpeed),
        "ByUploadSpeed" => items.OrderByDescending(c => c.UploadSpeed),
        _ => items,
    };

    void StartRefreshTimer()
    {
        if (refreshTimer != null || DispatcherQueue == null) return;
        refreshTimer = DispatcherQueue.CreateTimer();
        refreshTimer.Interval = TimeSpan.FromSeconds(1);
        refreshTimer.Tick += async (s, e) => await LoadAsync();
        refreshTimer.Start();
    }

    async Task ForEachAsync(Func<IDLItem, Task> action)
    {
        using var __ = MakeBusy();
        ErrorMessage = null;
        // With no selection this acts on every listed item. ToArray takes a snapshot, so Items
        // changing on the UI thread during the awaits cannot disturb the loop.
        foreach (var item in (SelectedItems is { Length: > 0 } ? SelectedItems : Items.ToArray()))
        {
            try
            {
                // A failure is recorded and the loop goes on, so ErrorMessage ends up holding only
                // the last failure.
                await action(item);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                customEvent.TrackError(ex);
            }
        }
        await LoadItemsAsync();
    }

    /// <summary>Adds the URL, magnet link or .torrent file; asks for one when none is given.</summary>
    async Task AddNewAsync(string? uri)
    {
        using var op = customEvent.StartOp("DLItemsPageViewModel_AddNewCommand");
        // The dialog is only shown when no URI came in and the main window has a XamlRoot to host
        // it.
        if (uri.IsEmptyItems() && App.MainWindow?.Content?.XamlRoot is { } root)
        {
            var box = new TextBox { PlaceholderText = "http(s)/ftp URL, magnet link or .torrent file" };
            var dialog = new ContentDialog { XamlRoot = root, Title = "Add", Content = box, PrimaryButtonText = "Add", CloseButtonText = "Cancel" };
            if (await dialog.ShowAsync() == ContentDialogResult.Primary) uri = box.Text?.Trim();
        }
        if (uri.IsEmptyItems()) return;

        using var __ = MakeBusy();
        ErrorMessage = null;
        try
        {
            // Only an existing local path ending in .torrent is sent as a torrent; anything else,
            // including a web URL ending in .torrent, goes to AddUriAsync.
            if (uri!.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase) && File.Exists(uri)) await downloadManager.AddTorrentAsync(uri);
            else await downloadManager.AddUriAsync(uri);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            op.AddUpdate("error", ex.Message);
        }
        await LoadItemsAsync();
    }
}
