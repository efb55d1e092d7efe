/*
 * Holds the downloader page's list of yt-dlp items. DownloadNowCommand splits the query text into
 * URLs, reuses or creates an item per URL, starts all the downloads at once and waits for them.
 * Items remove themselves from Messages through their Deleted callback, and CloseCommand cancels
 * every item before clearing the list.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;

namespace WhisperUI;

[Singleton]
public class YtDlpPageViewModel : ViewModelBase
{
    readonly ICustomEvent customEvent;
    string? _queryText;
    YtDlpItemViewModel? _selectedItem;

    public Func<XamlRoot>? GetXamlRootCallback;
    public SimpleCommand DownloadNowCommand;
    public SimpleCommand CloseCommand;

    public YtDlpPageViewModel(ICustomEvent customEvent)
    {
        this.customEvent = customEvent;
        UseLocalDispather = true;

        DownloadNowCommand = new(async _ =>
        {
            using var op = customEvent.StartOp("YtDlpPageViewModel_DownloadNowCommand");
            // Any whitespace separates URLs, so "a b\nc" gives three; blank text returns before
            // anything changes.
            var urls = (QueryText ?? string.Empty).Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (urls.Length == 0) return;
            op.AddUpdate("urlcount", urls.Length.ToString());
            QueryText = null;

            var folder = await AppGlobalSettings.GetDownloadLocationAsync();
            var downloads = new List<Task>();
            foreach (var url in urls)
            {
                // A finished item for the same URL that has no file (failed or canceled) is run
                // again in place instead of adding a duplicate row; new items go to the top.
                var item = Messages.FirstOrDefault(c => c.Url == url && c.Finished && !c.HasFile);
                if (item == null)
                {
                    item = new YtDlpItemViewModel(url, folder) { GetXamlRootCallback = GetXamlRootCallback, Deleted = c => Messages.Remove(c) };
                    Messages.Insert(0, item);
                }
                SelectedItem = item;
                downloads.Add(item.DownloadAsync());
            }
            using var __ = MakeBusy();
            // Every task is started before this await, so the downloads run concurrently.
            await Task.WhenAll(downloads);
            op.AddUpdate("completed", downloads.Count(c => c.IsCompletedSuccessfully).ToString());
        });

        CloseCommand = new(_ =>
        {
            foreach (var item in Messages) item.CancelCommand.Execute(null);
            Messages.Clear();
        });
    }

    public ObservableCollection<YtDlpItemViewModel> Messages { get; } = new();

    public string? QueryText { get => _queryText; set => Set(ref _queryText, value); }

    public YtDlpItemViewModel? SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }
}
