using System.Collections.ObjectModel;
using Humanizer;

namespace WhisperUI;

/// <summary>A file in the format studio: the original, the converted file and the progress of its conversion.</summary>
public class HeicFileItem : ViewModelBase
{
    public string Path { get; set; } = string.Empty;

    public string? NewPath { get; set; }

    public bool HasFile => NewPath.IsNotEmptyItems() && File.Exists(NewPath);

    public bool Finished { get; set; }

    public CancellationTokenSource? CancellationToken { get; set; }

    public ObservableCollection<string> Logs { get; } = [];

    public string FileName => System.IO.Path.GetFileName(Path);

    /// <summary>Size of the converted file.</summary>
    public string? ToSize => HasFile ? new FileInfo(NewPath!).Length.Bytes().Humanize("0.#") : null;

    /// <summary>Length of the media, read from the tool's output.</summary>
    public TimeSpan Duration { get; set; }

    /// <summary>How far the tool has got in the media.</summary>
    public TimeSpan Position { get; set; }

    public double ProgressValue
    {
        get
        {
            if (Finished) return 100;
            if (Duration > TimeSpan.Zero) return Math.Min(100, Position / Duration * 100);
            return 0;
        }
    }

    /// <summary>
    /// Decodes the HEIC file into the preferred format (png or jpg) beside it, or in the temp
    /// folder when its folder can't be written; NewPath is the decoded file.
    /// </summary>
    public async Task OpenHeicFileAsync()
    {
        using var _ = MakeBusy();
        var extension = "." + AppGlobalSettings.HeicStudioPreferFormat.Trim('.');
        var dir = new FileInfo(Path).DirectoryName!;
        var output = System.IO.Path.Combine(dir, System.IO.Path.GetFileNameWithoutExtension(Path) + extension);
        try
        {
            File.Create(System.IO.Path.Combine(dir, "." + Guid.NewGuid().ToString("N")), 1, FileOptions.DeleteOnClose).Dispose();
        }
        catch (Exception)
        {
            output = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(Path) + "_" + Guid.NewGuid().ToString("N")[..8] + extension);
        }

        var (success, error) = await CLIToolBox.ExecuteCLIAsync(["-q", "95", Path, output], NativeResource.FindTool("heif-convert"),
            null, CancellationToken?.Token ?? default, null);

        if (success && File.Exists(output))
        {
            NewPath = output;
            Finished = true;
        }
        else
        {
            Logs.Add(error);
        }
        RaisePropertyChanged(nameof(NewPath), nameof(HasFile), nameof(Finished), nameof(ProgressValue), nameof(ToSize));
    }
}
