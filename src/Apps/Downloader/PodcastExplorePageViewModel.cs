/*
 * Finds podcast episodes and downloads them. DownloadNowCommand searches while there is query
 * text, and otherwise downloads the selected episode. A successful search clears the text, so the
 * same button first searches and then downloads. A search takes an http(s) URL as the feed itself,
 * or else asks the podcast directory for feed URLs. It reads each feed and lists every episode
 * that has an enclosure as a YtDlpItemViewModel saved to the download location. Errors and empty
 * results are shown in a dialog.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using CodeHollow.FeedReader;
using CodeHollow.FeedReader.Feeds;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace WhisperUI.Apps.Downloader;

/// <summary>
/// Podcast explorer: a query (search words, or a feed URL) lists the episodes of the podcasts
/// found; Download with an episode selected downloads it with yt-dlp.
/// </summary>
[Singleton]
public class PodcastExplorePageViewModel : ViewModelBase
{
    static readonly HttpClient http = new();

    readonly ICustomEvent customEvent;
    string? _queryText, _errorMessage;
    YtDlpItemViewModel? _selectedItem;

    public Func<XamlRoot>? GetXamlRootCallback;
    public SimpleCommand DownloadNowCommand;
    public SimpleCommand CloseCommand;

    public PodcastExplorePageViewModel(ICustomEvent customEvent)
    {
        this.customEvent = customEvent;
        UseLocalDispather = true;

        DownloadNowCommand = new(async _ =>
        {
            if (QueryText.IsNotEmptyItems())
            {
                await SearchAsync(QueryText!);
            }
            else if (SelectedItem is { IsBusy: false, HasFile: false } item)
            {
                // Reached only for an episode that is not busy and has no file yet.
                using var op = customEvent.StartOp("PodcastExplorePageViewModel_Download");
                await item.DownloadAsync();
                op.AddUpdate("status", item.Status);
            }
        });

        CloseCommand = new(_ =>
        {
            // Each item's download is cancelled before the list is dropped.
            foreach (var item in Messages) item.CancelCommand.Execute(null);
            Messages.Clear();
        });
    }

    public ObservableCollection<YtDlpItemViewModel> Messages { get; } = new();

    public string? QueryText { get => _queryText; set => Set(ref _queryText, value); }

    public YtDlpItemViewModel? SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }

    /// <summary>Why the last search found nothing, or null.</summary>
    public string? ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }

    async Task SearchAsync(string query)
    {
        using var op = customEvent.StartOp("PodcastExplorePageViewModel_Search");
        using var __ = MakeBusy();
        ErrorMessage = null;
        try
        {
            // StartsWith("http") accepts both http and https; any other text, or a URL with
            // another scheme, is searched as words.
            var feedUrls = Uri.TryCreate(query.Trim(), UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http")
                ? new List<string> { uri.ToString() }
                : await SearchFeedsAsync(query.Trim());
            op.AddUpdate("feeds", feedUrls.Count.ToString());
            if (feedUrls.Count == 0)
            {
                ErrorMessage = $"No podcast found for \"{query}\".";
                return;
            }

            var folder = await AppGlobalSettings.GetDownloadLocationAsync();
            // The old list is cleared only once at least one feed URL is known, so a search that
            // finds none keeps the previous episodes.
            Messages.Clear();
            foreach (var feedUrl in feedUrls)
            {
                var feed = await FeedReader.ReadAsync(feedUrl);
                foreach (var episode in feed.Items)
                {
                    // The enclosure URL is read from RSS 2.0 or Media RSS items; items of other
                    // feed types, or without an enclosure, are skipped.
                    var enclosure = (episode.SpecificItem as Rss20FeedItem)?.Enclosure?.Url
                        ?? (episode.SpecificItem as MediaRssFeedItem)?.Enclosure?.Url;
                    if (enclosure.IsEmptyItems()) continue;

                    var item = new YtDlpItemViewModel(enclosure!, folder)
                    {
                        Title = episode.Title,
                        DisplayName = episode.Title,
                        PlaylistName = feed.Title,
                        ImageUrl = feed.ImageUrl,
                        GetXamlRootCallback = GetXamlRootCallback,
                        Deleted = c => Messages.Remove(c),
                    };
                    if (episode.PublishingDate is { } date) item.TagValues.Add(date.ToString("yyyy-MM-dd"));
                    Messages.Add(item);
                }
            }
            QueryText = null;
            SelectedItem = Messages.FirstOrDefault();
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
            ErrorMessage = ex.Message;
        }
        finally
        {
            // This sits in finally so the no-podcast message, set just before the early return, is
            // shown too.
            if (ErrorMessage != null && GetXamlRootCallback?.Invoke() is { } root)
                await new ContentDialog { XamlRoot = root, Content = ErrorMessage, CloseButtonText = "OK" }.ShowAsync();
        }
    }

    /// <summary>The feed URLs the podcast directory gives for the words.</summary>
    static async Task<List<string>> SearchFeedsAsync(string term)
    {
        // The words are escaped, so "daily news" becomes term=daily%20news.
        var url = $"{AppGlobalSettings.PodcastSearchServiceUrl.TrimEnd('/')}/search?media=podcast&term={Uri.EscapeDataString(term)}";
        var json = JObject.Parse(await http.GetStringAsync(url));
        // A missing results array gives an empty list, and entries without a feed URL are dropped.
        return json["results"]?.Select(r => (string?)r["feedUrl"]).Where(u => u.IsNotEmptyItems()).Select(u => u!).ToList() ?? new();
    }
}
