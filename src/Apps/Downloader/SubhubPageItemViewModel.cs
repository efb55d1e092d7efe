/*
 * Wraps one subtitle search result for the list. The constructor copies its display fields and
 * derives SavePath beside the video. DownloadAsync fetches the subtitle there and sets FilePath,
 * which Open and Delete then use. Deleted lets the owning list remove the entry.
 */
using System.Collections.ObjectModel;
using Subtle.Model;
using Subtle.Model.Responses;

namespace WhisperUI.Apps.Downloader;

/// <summary>One subtitle found for the selected video; downloads beside the video.</summary>
public class SubhubPageItemViewModel : ViewModelBase
{
    readonly OSDbClient client;
    string? _status, _filePath;

    public SubhubPageItemViewModel(OSDbClient client, SubtitleSearchResult result, string saveFolder, string baseName)
    {
        this.client = client;
        Result = result;
        UseLocalDispather = true;
        DisplayName = result.SubFileName ?? result.MovieReleaseName;
        ToFormat = result.SubFormat;
        DownloadCount = result.SubDownloadsCnt;
        Uploader = result.UserNickName;
        if (result.LanguageName.IsNotEmptyItems()) TagValues.Add(result.LanguageName!);
        if (result.MatchedBy.IsNotEmptyItems()) TagValues.Add(result.MatchedBy!);
        // Example: folder D, base name movie, language id eng and no format give D/movie.eng.srt.
        SavePath = Path.Combine(saveFolder, $"{baseName}.{result.SubLanguageID}.{result.SubFormat ?? "srt"}");

        DownloadCommand = new(async _ => await DownloadAsync());
        OpenCommand = new(async _ =>
        {
            // An absolute file path becomes a file URI, which is opened by the default app for its
            // type.
            if (FilePath.IsNotEmptyItems()) await Windows.System.Launcher.LaunchUriAsync(new Uri(FilePath!));
        });
        DeleteCommand = new(_ =>
        {
            if (FilePath.IsNotEmptyItems() && File.Exists(FilePath)) File.Delete(FilePath!);
            // Deleted is called even when nothing was downloaded, so the entry still leaves the
            // list.
            Deleted?.Invoke(this);
        });
    }

    public SubtitleSearchResult Result { get; }
    public string SavePath { get; }
    public Action<SubhubPageItemViewModel>? Deleted { get; set; }

    public string? DisplayName { get; }
    public string? ToFormat { get; }
    public string? DownloadCount { get; }
    public string? Uploader { get; }
    public ObservableCollection<string> TagValues { get; } = new();

    public bool IsSkia => AppGlobalSettings.IsUno5App;
    public bool IsNotSkia => !IsSkia;

    public SimpleCommand DownloadCommand { get; }
    public SimpleCommand OpenCommand { get; }
    public SimpleCommand DeleteCommand { get; }

    public string? Status { get => _status; set => Set(ref _status, value); }

    /// <summary>The downloaded subtitle file, once downloaded.</summary>
    public string? FilePath { get => _filePath; set => Set(ref _filePath, value); }

    public async Task DownloadAsync()
    {
        using var __ = MakeBusy();
        Status = "Downloading";
        try
        {
            // The folder is created in case the download location does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath)!);
            await client.DownloadSubtitleAsync(Result, SavePath);
            // FilePath is set only after a download succeeds; Status shows the saved path, or the
            // exception message on failure.
            FilePath = SavePath;
            Status = SavePath;
        }
        catch (Exception ex)
        {
            Status = ex.Message;
        }
    }
}
