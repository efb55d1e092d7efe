/*
 * Searches a subtitle service for a local video and lists the results. Picking or dropping a file
 * sets the media path and fills the query with its file name. A search sends the query and
 * language, plus the file's size and movie hash when the file exists. Results become items saved
 * beside the video, or in the download location for a text-only search. Errors and empty results
 * are shown in a dialog.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Subtle.Model;
using Subtle.Model.Requests;
using Windows.Storage.Pickers;

namespace WhisperUI.Apps.Downloader;

/// <summary>
/// Subtitle hub: a local video (picked or dropped) and a language give the subtitles the
/// subtitle service has for it (by movie hash, size and name); each downloads beside the video.
/// </summary>
[Singleton]
public class SubhubPageViewModel : ViewModelBase
{
    readonly ICustomEvent customEvent;
    string? _queryText, _selectedMediaFilePath, _errorMessage;
    SubhubPageItemViewModel? _selectedItem;

    public Func<XamlRoot>? GetXamlRootCallback;
    public SimpleCommand DownloadNowCommand;
    public SimpleCommand PickLocalFileCommand;
    public SimpleCommand PlaybackCommand;
    public SimpleCommand CloseCommand;

    public SubhubPageViewModel(ICustomEvent customEvent)
    {
        this.customEvent = customEvent;
        UseLocalDispather = true;

        PickLocalFileCommand = new(async _ =>
        {
            // The "*" filter lets any file type be picked.
            var picker = new FileOpenPicker { FileTypeFilter = { "*" } };
            GlobalApp.Initialize(picker);
            if (await picker.PickSingleFileAsync() is { } file) SelectStorageFile(file);
        });
        PlaybackCommand = new(async _ =>
        {
            if (SelectedMediaFilePath.IsNotEmptyItems()) await Windows.System.Launcher.LaunchUriAsync(new Uri(SelectedMediaFilePath!));
        });
        DownloadNowCommand = new(async _ => await SearchAsync());
        CloseCommand = new(_ =>
        {
            Messages.Clear();
            SelectedMediaFilePath = null;
            QueryText = null;
        });
    }

    public ObservableCollection<SubhubPageItemViewModel> Messages { get; } = new();

    public string? QueryText { get => _queryText; set => Set(ref _queryText, value); }

    public string? SelectedMediaFilePath { get => _selectedMediaFilePath; set => Set(ref _selectedMediaFilePath, value); }

    public SubhubPageItemViewModel? SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }

    /// <summary>Why the last search found nothing, or null.</summary>
    public string? ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }

    public void SelectStorageFile(StorageFile? file)
    {
        if (file == null) return;
        SelectedMediaFilePath = file.Path;
        // The query starts as the file name without its extension and can be edited before
        // searching.
        QueryText = Path.GetFileNameWithoutExtension(file.Path);
    }

    async Task SearchAsync()
    {
        using var op = customEvent.StartOp("SubhubPageViewModel_DownloadNowCommand");
        using var __ = MakeBusy();
        ErrorMessage = null;
        // Old results go before the search starts, so a failed search leaves the list empty.
        Messages.Clear();
        try
        {
            var request = new SearchSubtitlesRequest { Query = QueryText, SubLanguageId = AppGlobalSettings.LanguageIso6392 };
            // A path whose file no longer exists gives a search by text only.
            var video = SelectedMediaFilePath.IsNotEmptyItems() && File.Exists(SelectedMediaFilePath) ? new FileInfo(SelectedMediaFilePath!) : null;
            if (video != null)
            {
                request.MovieByteSize = video.Length;
                request.MovieHash = MovieHasher.ComputeHash(video.FullName);
            }
            // With neither text nor a file there is nothing to search, and the method returns with
            // no message and no dialog.
            if (request.Query.IsEmptyItems() && video == null) return;

            var client = new OSDbClient(AppGlobalSettings.SubtitleServiceUrl);
            var results = await client.SearchSubtitlesAsync(request);
            op.AddUpdate("results", results.Count.ToString());
            var folder = video?.DirectoryName ?? await AppGlobalSettings.GetDownloadLocationAsync();
            // With no video, the check above ensures QueryText is not empty.
            var baseName = video != null ? Path.GetFileNameWithoutExtension(video.Name) : QueryText!;
            foreach (var result in results)
            {
                // Every item shares this search's client for its download.
                Messages.Add(new SubhubPageItemViewModel(client, result, folder, baseName) { Deleted = c => Messages.Remove(c) });
            }
            if (Messages.Count == 0) ErrorMessage = $"No subtitles found for \"{QueryText}\".";
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
            ErrorMessage = ex.Message;
        }

        // Runs after the catch, so both an error and an empty result are shown.
        if (ErrorMessage != null && GetXamlRootCallback?.Invoke() is { } root)
        {
            await new ContentDialog { XamlRoot = root, Content = ErrorMessage, CloseButtonText = "OK" }.ShowAsync();
        }
    }
}
