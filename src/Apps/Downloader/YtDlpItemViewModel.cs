/*
 * Runs one yt-dlp download and turns its console output into bindable state. DownloadAsync builds
 * the argument list and starts the tool with CliWrap. It sends every stdout and stderr line
 * through OnOutput, which appends the line to the log and, on the UI thread, parses progress lines
 * and the TITLE, THUMBNAIL, FILE and ERROR lines the --print options produce. The exit code, and
 * whether the printed file exists, then decide the final Status. The commands act on the results:
 * play or delete the file, show the log, or cancel the run through the token source that the
 * current DownloadAsync created.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using CliWrap;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>One yt-dlp download: a URL into a folder, its progress, status and log.</summary>
public class YtDlpItemViewModel : ViewModelBase
{
    /// <summary>
    /// Captures the percentage of a yt-dlp progress line: "[download]  42.5% of 10.00MiB" yields
    /// "42.5", and lines without a percent right after the tag don't match.
    /// </summary>
    static readonly Regex ProgressRegex = new(@"^\[download\]\s+([\d\.]+)%", RegexOptions.Compiled);

    /// <summary>
    /// Full text of the tool's output; it is locked because output lines are appended from the pipe
    /// callbacks while Log reads it.
    /// </summary>
    readonly StringBuilder _log = new();
    /// <summary>
    /// Replaced by each DownloadAsync; CancelCommand cancels the latest one and does nothing before
    /// the first run.
    /// </summary>
    CancellationTokenSource? _cancellation;
    string? _displayName, _title, _playlistName, _status, _imageUrl, _filePath;
    double _progressValue;
    bool _finished;

    public YtDlpItemViewModel(string url, string saveFolder)
    {
        Url = url;
        SaveFolder = saveFolder;
        DisplayName = url;
        UseLocalDispather = true;

        PlayCommand = new(async _ =>
        {
            // Opens the downloaded file with its default app through a URI built from the path,
            // and does nothing when the file is gone.
            if (HasFile) await Windows.System.Launcher.LaunchUriAsync(new Uri(FilePath!));
        });
        LogCommand = new(async _ =>
        {
            // The dialog needs a XamlRoot from the owner; without the callback or a root, nothing
            // is shown.
            if (GetXamlRootCallback?.Invoke() is not { } root) return;
            await new ContentDialog
            {
                XamlRoot = root,
                Title = DisplayName,
                Content = new ScrollViewer { Content = new TextBlock { Text = Log, IsTextSelectionEnabled = true, TextWrapping = TextWrapping.Wrap } },
                CloseButtonText = "Close",
            }.ShowAsync();
        });
        CancelCommand = new(_ => _cancellation?.Cancel());
        DeleteCommand = new(_ =>
        {
            // Removes the file from disk if present, then tells the owner through Deleted so it
            // can drop this item from its list.
            if (HasFile) File.Delete(FilePath!);
            Deleted?.Invoke(this);
        });
    }

    public string Url { get; }
    public string SaveFolder { get; }
    public Func<XamlRoot>? GetXamlRootCallback { get; set; }
    public Action<YtDlpItemViewModel>? Deleted { get; set; }

    public SimpleCommand PlayCommand { get; }
    public SimpleCommand LogCommand { get; }
    public SimpleCommand CancelCommand { get; }
    public SimpleCommand DeleteCommand { get; }

    public ObservableCollection<string> TagValues { get; } = new();

    public string? DisplayName { get => _displayName; set => Set(ref _displayName, value); }
    public string? Title { get => _title; set => Set(ref _title, value); }
    public string? PlaylistName { get => _playlistName; set => Set(ref _playlistName, value); }
    public string? Status { get => _status; set => Set(ref _status, value); }
    public string? ImageUrl { get => _imageUrl; set => Set(ref _imageUrl, value); }
    public double ProgressValue { get => _progressValue; set => Set(ref _progressValue, value); }
    public bool Finished { get => _finished; set => Set(ref _finished, value); }

    public string? FilePath
    {
        get => _filePath;
        set
        {
            // HasFile depends on FilePath, so its change is announced only when Set reports a new
            // value.
            if (Set(ref _filePath, value)) RaisePropertyChanged(nameof(HasFile));
        }
    }

    /// <summary>
    /// Checks the disk on every read, so a file deleted outside the app reads false.
    /// </summary>
    public bool HasFile => FilePath.IsNotEmptyItems() && File.Exists(FilePath);

    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    /// <summary>True when the last run ended by CancelCommand.</summary>
    public bool Canceled { get; private set; }

    /// <summary>Runs yt-dlp for the URL; a run after a cancel continues the partly downloaded file.</summary>
    public async Task DownloadAsync()
    {
        // Resets the flags of an earlier run so the same item can be downloaded again.
        _cancellation = new CancellationTokenSource();
        Canceled = false;
        Finished = false;
        ProgressValue = 0;
        Status = "Starting";
        using var __ = MakeBusy();
        try
        {
            // yt-dlp writes into SaveFolder through -P; creating the folder first is a no-op when
            // it already exists.
            Directory.CreateDirectory(SaveFolder);
            // Validation is off, so a nonzero exit code comes back in result instead of throwing;
            // cancelling the token makes CliWrap stop the process and throw
            // OperationCanceledException.
            var result = await Cli.Wrap(NativeResource.YtDlpExecutable)
                .WithArguments(BuildArguments())
                .WithStandardOutputPipe(PipeTarget.ToDelegate(OnOutput))
                .WithStandardErrorPipe(PipeTarget.ToDelegate(OnOutput))
                .WithValidation(CommandResultValidation.None)
                .ExecuteAsync(_cancellation.Token);

            // Success needs both exit code 0 and the file named by the FILE line existing on disk.
            // Otherwise the last ERROR line, if any, becomes the status, or for example "yt-dlp
            // exited with code 1" when none was seen.
            if (result.ExitCode == 0 && HasFile)
            {
                ProgressValue = 100;
                Status = "Completed";
            }
            else
            {
                Status = LastError ?? $"yt-dlp exited with code {result.ExitCode}";
            }
        }
        catch (OperationCanceledException)
        {
            Canceled = true;
            Status = "Canceled";
        }
        catch (Exception ex)
        {
            // Any other failure, such as the executable failing to start, goes to both the log and
            // the status.
            AppendLog(ex.Message);
            Status = ex.Message;
        }
        finally
        {
            // Set in every outcome, so the page can tell a finished item from a running one and
            // reuse it.
            Finished = true;
        }
    }

    string? LastError { get; set; }

    /// <summary>
    /// The "video:" and "after_move:" prefixes make yt-dlp print the title and thumbnail once the
    /// video's info is known, and print the path only after post-processing has moved the final
    /// file. FILE therefore carries the resulting extension, such as mp3 after audio extraction.
    /// </summary>
    List<string> BuildArguments()
    {
        var args = new List<string>
        {
            "--newline", "--no-colors", "--progress",
            "--print", "video:TITLE:%(title)s",
            "--print", "video:THUMBNAIL:%(thumbnail)s",
            "--print", "after_move:FILE:%(filepath)s",
            "-P", SaveFolder,
            "-o", "%(title)s.%(ext)s",
        };
        // Optional settings add options only when set: with an audio format of "mp3", the list
        // gains "-x --audio-format mp3".
        if (AppGlobalSettings.YtDlpPostProcessingAudioFormat is { } audioFormat)
        {
            args.AddRange(new[] { "-x", "--audio-format", audioFormat });
        }
        if (AppGlobalSettings.YtDlpWriteSubs) args.Add("--write-subs");
        if (AppGlobalSettings.YtDlpWriteAutoSubs) args.Add("--write-auto-subs");
        if (AppGlobalSettings.YtDlpSubLangs is { } subLangs) args.AddRange(new[] { "--sub-langs", subLangs });
        if (AppGlobalSettings.YtDlpSubFormat is { } subFormat) args.AddRange(new[] { "--sub-format", subFormat });
        if (AppGlobalSettings.YtDlpConvertSubs is { } convertSubs) args.AddRange(new[] { "--convert-subs", convertSubs });
        // The "--" ends option parsing, so a URL starting with a dash is still taken as the URL.
        args.Add("--");
        args.Add(Url);
        return args;
    }

    /// <summary>
    /// Called for each stdout and stderr line by CliWrap's pipe, which need not be on the UI
    /// thread, so the bound properties are only touched inside RunAtUI.
    /// </summary>
    void OnOutput(string line)
    {
        AppendLog(line);
        IOC.RunAtUI(() =>
        {
            // Progress is checked first; otherwise the line's prefix chooses the field, and any
            // other line only goes to the log.
            if (ProgressRegex.Match(line) is { Success: true } m)
            {
                // Invariant culture keeps "42.5" parsing as 42.5 whatever the system's decimal
                // separator is.
                ProgressValue = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                // Status shows the rest of the line, e.g. "42.5% of 10.00MiB at 1.2MiB/s ETA
                // 00:07".
                Status = line["[download]".Length..].Trim();
            }
            else if (line.StartsWith("TITLE:"))
            {
                DisplayName = line["TITLE:".Length..];
                // DisplayName follows each TITLE line, while Title keeps the first one seen.
                if (Title.IsEmptyItems()) Title = DisplayName;
            }
            else if (line.StartsWith("THUMBNAIL:"))
            {
                var thumbnail = line["THUMBNAIL:".Length..];
                // Only web addresses are used as the image; any other text, such as a placeholder
                // for a missing thumbnail, is ignored.
                if (thumbnail.StartsWith("http")) ImageUrl = thumbnail;
            }
            else if (line.StartsWith("FILE:"))
            {
                FilePath = line["FILE:".Length..];
                // The extension becomes a tag once: "C:\Videos\Clip.mp3" adds "mp3", and a later
                // file with the same extension adds nothing.
                var extension = Path.GetExtension(FilePath).TrimStart('.');
                if (extension.IsNotEmptyItems() && !TagValues.Contains(extension)) TagValues.Add(extension);
            }
            else if (line.StartsWith("ERROR:"))
            {
                // Kept so DownloadAsync can report it as the final status when the run fails.
                LastError = line;
                Status = line;
            }
        });
    }

    void AppendLog(string line)
    {
        // Appends under the lock shared with the Log getter, then announces Log so a bound view
        // re-reads the whole text.
        lock (_log) _log.AppendLine(line);
        RaisePropertyChanged(nameof(Log));
    }
}
