/*
 * Drives a media info page. A file is picked or passed in, and OpenAsync loads it into a
 * MediaInfoFileItem. From that it fills the title, the audio and subtitle tracks, the video
 * streams, the matching subtitle files beside the media file, and a thumbnail. The main window and
 * page supply callbacks for the XamlRoot and the always-on-top state. Errors go to ErrorMessage
 * and, when a XamlRoot is available, to a dialog. SaveAsync writes the raw JSON beside the file,
 * and CloseCommand clears the file, its lists and its messages.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Windows.Storage.Pickers;

namespace WhisperUI;

/// <summary>A subtitle file that goes with the media file (same name, .srt/.vtt/.ass beside it).</summary>
public class MediaInfoCaptionTrack
{
    public string Name { get; set; }
    public string Url { get; set; }
    public override string ToString() => Name;
}

/// <summary>An audio or subtitle track inside the media file.</summary>
public class MediaInfoInternalTrack
{
    public int Index { get; set; }
    public string Name { get; set; }
    public string CodecType { get; set; }
    /// <summary>
    /// Exposed as Visibility so XAML can bind a row's audio or subtitle parts directly; any other
    /// codec type collapses both.
    /// </summary>
    public Visibility IsAudioTrack => CodecType == "audio" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility IsSubtitleTrack => CodecType == "subtitle" ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>A video stream of the media file; Source is the file it plays from.</summary>
public class MediaInfoStreamTrack
{
    public string Name { get; set; }
    public string Source { get; set; }
}

[Singleton]
public class MediaInfoPageViewModel : ViewModelBase
{
    /// <summary>Set by the main window: reads and sets the window's always-on-top state.</summary>
    public static Func<bool> AlwaysOnTopGetCallback;
    /// <summary>
    /// Either callback may be null; AlwaysOnTop then falls back to the stored setting.
    /// </summary>
    public static Action<bool> AlwaysOnTopSetCallback;

    public Func<XamlRoot> GetXamlRootCallback;
    public Func<string> SelectedSubtitle;
    public Func<MediaInfoInternalTrack> SelectedMediaInfoTrack;

    public SimpleCommand PickFileCommand { get; }
    public SimpleCommand OpenFileCommand { get; }
    public SimpleCommand PlaybackCommand { get; }
    public SimpleCommand InfoCommand { get; }
    public SimpleCommand SaveCommand { get; }
    public SimpleCommand CloseCommand { get; }

    private string _referenceAudioPath;
    public string ReferenceAudioPath { get => _referenceAudioPath; set => Set(nameof(ReferenceAudioPath), ref _referenceAudioPath, value); }

    private MediaInfoFileItem _selectedItem;
    public MediaInfoFileItem SelectedItem { get => _selectedItem; set => Set(nameof(SelectedItem), ref _selectedItem, value); }

    private Visibility _displayInfo = Visibility.Collapsed;
    public Visibility DisplayInfo { get => _displayInfo; set => Set(nameof(DisplayInfo), ref _displayInfo, value); }

    private string _title;
    public string Title { get => _title; set => Set(nameof(Title), ref _title, value); }

    private string _thumbnailUrl;
    public string ThumbnailUrl { get => _thumbnailUrl; set => Set(nameof(ThumbnailUrl), ref _thumbnailUrl, value); }

    private string _errorMessage;
    public string ErrorMessage { get => _errorMessage; set => Set(nameof(ErrorMessage), ref _errorMessage, value); }

    private string _savedInfoPath;
    public string SavedInfoPath { get => _savedInfoPath; set => Set(nameof(SavedInfoPath), ref _savedInfoPath, value); }

    private ObservableCollection<MediaInfoCaptionTrack> _subtitles = new();
    public ObservableCollection<MediaInfoCaptionTrack> Subtitles { get => _subtitles; set => Set(nameof(Subtitles), ref _subtitles, value); }

    private ObservableCollection<MediaInfoInternalTrack> _mediaInfoTracks = new();
    public ObservableCollection<MediaInfoInternalTrack> MediaInfoTracks { get => _mediaInfoTracks; set => Set(nameof(MediaInfoTracks), ref _mediaInfoTracks, value); }

    private ObservableCollection<MediaInfoStreamTrack> _mediaStreams = new();
    public ObservableCollection<MediaInfoStreamTrack> MediaStreams { get => _mediaStreams; set => Set(nameof(MediaStreams), ref _mediaStreams, value); }

    public bool AlwaysOnTop
    {
        // Reads the live window state when the getter is set, otherwise the saved setting.
        get => AlwaysOnTopGetCallback?.Invoke() ?? AppGlobalSettings.WindowAlwaysOnTop;
        set
        {
            // The choice is stored first, then applied to the window, then announced, so bindings
            // that re-read the property get the new value.
            AppGlobalSettings.WindowAlwaysOnTop = value;
            AlwaysOnTopSetCallback?.Invoke(value);
            RaisePropertyChanged(nameof(AlwaysOnTop));
        }
    }

    public MediaInfoPageViewModel()
    {
        UseLocalDispather = false;

        PickFileCommand = new SimpleCommand(async _ =>
        {
            try
            {
                var picker = new FileOpenPicker();
                // The "*" filter allows any file; OpenAsync then decides whether it is media.
                picker.FileTypeFilter.Add("*");
                // A desktop WinUI picker has to be tied to a window handle before it is shown; the
                // main window's handle is used.
                WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
                var file = await picker.PickSingleFileAsync();
                // A cancelled picker returns null, and nothing happens.
                if (file != null) await OpenAsync(file.Path);
            }
            catch (Exception ex)
            {
                await ShowErrorAsync(ex.Message);
            }
        });
        // The path comes from a StorageFile parameter, else a string parameter, else the current
        // path, so running the command with no parameter reopens the current file.
        OpenFileCommand = new SimpleCommand(async p => await OpenAsync((p as StorageFile)?.Path ?? p as string ?? ReferenceAudioPath));
        PlaybackCommand = new SimpleCommand(async _ => await OpenAsync(ReferenceAudioPath));
        // Toggles the raw info panel between visible and collapsed.
        InfoCommand = new SimpleCommand(_ => DisplayInfo = DisplayInfo == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
        SaveCommand = new SimpleCommand(async _ => await SaveAsync());
        // New empty collections are assigned through the setters rather than cleared in place;
        // DisplayInfo and SavedInfoPath keep their values.
        CloseCommand = new SimpleCommand(_ =>
        {
            SelectedItem = null;
            ReferenceAudioPath = null;
            Title = null;
            ThumbnailUrl = null;
            ErrorMessage = null;
            Subtitles = new();
            MediaInfoTracks = new();
            MediaStreams = new();
        });
    }

    /// <summary>Reads the file's info with ffprobe and lists its tracks, streams and subtitle files.</summary>
    public async Task OpenAsync(string path)
    {
        // Blank paths are ignored before the busy state begins.
        if (string.IsNullOrWhiteSpace(path)) return;
        // The busy marker is disposed on every exit, including the early error return and
        // exceptions.
        using var busy = MakeBusy();
        // The path is stored before loading, so after a failed open PlaybackCommand can still
        // retry it.
        ReferenceAudioPath = path;
        ErrorMessage = null;

        // The file is read only if it exists. A null item covers both a missing file and one that
        // could not be read, and the message below tells them apart.
        var item = File.Exists(path) ? await CLIToolBox.OpenMediaInfoFileAsync(path) : null;
        if (item == null)
        {
            SelectedItem = null;
            await ShowErrorAsync(File.Exists(path) ? $"Not a media file: {path}" : $"File not found: {path}");
            return;
        }

        SelectedItem = item;
        // Uses the container's title tag when present (a file tagged "Trip" shows Trip), otherwise
        // the file name with its extension.
        Title = item.Format?["tags"]?["title"]?.ToString() ?? Path.GetFileName(path);
        // Only audio and subtitle streams are listed, with names like "#1 audio aac [eng]"; the
        // bracketed language appears only when a language tag exists.
        MediaInfoTracks = new(item.Streams
            .Where(s => (string)s["codec_type"] is "audio" or "subtitle")
            .Select(s => new MediaInfoInternalTrack
            {
                Index = (int)s["index"],
                CodecType = (string)s["codec_type"],
                Name = $"#{s["index"]} {s["codec_type"]} {s["codec_name"]}" + (s["tags"]?["language"] is { } lang ? $" [{lang}]" : "")
            }));
        // Every video stream uses the same file path as its Source, with a name such as "#0 h264
        // 1920x1080".
        MediaStreams = new(item.Streams
            .Where(s => (string)s["codec_type"] == "video")
            .Select(s => new MediaInfoStreamTrack { Name = $"#{s["index"]} {s["codec_name"]} {s["width"]}x{s["height"]}", Source = path }));
        // The path is made absolute first so that a bare file name still yields a folder to
        // search.
        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        var baseName = Path.GetFileNameWithoutExtension(path);
        // Matches files whose names start with the base name, so movie.srt and movie.en.srt both
        // match movie.mp4. Only .srt, .vtt and .ass are kept, in any letter case, sorted by full
        // path.
        Subtitles = new(Directory.EnumerateFiles(folder, baseName + "*")
            .Where(f => Path.GetExtension(f).ToLowerInvariant() is ".srt" or ".vtt" or ".ass")
            .OrderBy(f => f)
            .Select(f => new MediaInfoCaptionTrack { Name = Path.GetFileName(f), Url = f }));
        // A thumbnail is made only when there is a real video stream, so audio-only files and
        // files with only cover art get none.
        ThumbnailUrl = item.VideoStream != null ? await CLIToolBox.MakeThumbnailAsync(path, 128) : null;
    }

    /// <summary>Writes the raw info beside the media file as &lt;file&gt;.mediainfo.json.</summary>
    async Task SaveAsync()
    {
        // Nothing is saved until a file has been opened.
        if (SelectedItem?.Info == null) return;
        // For movie.mp4, the target is movie.mp4.mediainfo.json in the same folder.
        var target = SelectedItem.Path + ".mediainfo.json";
        try
        {
            // An existing file with that name is overwritten; SavedInfoPath is set only after the
            // write succeeds.
            await File.WriteAllTextAsync(target, SelectedItem.Info);
            SavedInfoPath = target;
        }
        catch (Exception ex)
        {
            await ShowErrorAsync(ex.Message);
        }
    }


    async Task ShowErrorAsync(string message)
    {
        ErrorMessage = message;
        // The message is always stored for binding; the dialog is skipped when there is no
        // callback or it returns null.
        var xamlRoot = GetXamlRootCallback?.Invoke();
        if (xamlRoot is not null)
        {
            await WinUI3Helper.DisplayDialogAsync(xamlRoot, "Media info", message);
        }
    }
}
