/*
 * Holds the state of a face-swap page: two chosen photo paths, the swapped result and a status
 * line. The Swap command runs the native engine off the UI thread and keeps the swapped photo as a
 * .jpg in a temporary folder. The Reset command clears everything back to the starting prompt.
 * Each path setter raises change events for the Has*, visibility and CanSwap properties that are
 * computed from it, because those properties keep no state of their own.
 */
using Microsoft.UI.Xaml;

namespace WhisperUI;

/// <summary>
/// SwapShot: puts the face of one photo onto the face in another photo with the
/// FaceFusion engine and keeps the swapped photo as a .jpg.
/// </summary>
[Singleton]
public class SwapShotPageViewModel : ViewModelBase
{
    /// <summary>
    /// Set only after facefusion_init returns 0, so an engine load that fails is tried again on the
    /// next swap.
    /// </summary>
    private bool _engineReady;

    public SimpleCommand SwapCommand { get; }
    public SimpleCommand ResetCommand { get; }

    public SwapShotPageViewModel()
    {
        // The command awaits SwapAsync, so any exception it throws is handled inside SwapAsync.
        SwapCommand = new SimpleCommand(async _ => await SwapAsync());
        ResetCommand = new SimpleCommand(_ => Reset());
    }

    private string? _sourcePath;
    public string? SourcePath
    {
        get => _sourcePath;
        set
        {
            // Set returns true only when the value really changed, so no change events are raised
            // for a repeated value.
            if (Set(ref _sourcePath, value))
                RaisePropertyChanged(nameof(HasSource), nameof(SourcePlaceholderVisibility), nameof(SourcePreviewVisibility), nameof(CanSwap));
        }
    }

    private string? _targetPath;
    public string? TargetPath
    {
        get => _targetPath;
        set
        {
            if (Set(ref _targetPath, value))
                RaisePropertyChanged(nameof(HasTarget), nameof(TargetPlaceholderVisibility), nameof(TargetPreviewVisibility), nameof(CanSwap));
        }
    }

    private string? _resultPath;
    public string? ResultPath
    {
        get => _resultPath;
        set
        {
            // Setting a result hides the input stack, and clearing it shows the inputs again.
            if (Set(ref _resultPath, value))
                RaisePropertyChanged(nameof(HasResult), nameof(ResultVisibility), nameof(InputStackVisibility));
        }
    }

    public bool HasSource => !string.IsNullOrEmpty(_sourcePath);
    public bool HasTarget => !string.IsNullOrEmpty(_targetPath);
    /// <summary>
    /// The file must also exist, so a result path whose file is missing counts as no result.
    /// </summary>
    public bool HasResult => !string.IsNullOrEmpty(_resultPath) && File.Exists(_resultPath);

    /// <summary>
    /// IsBusy is part of this check, so SetBusy has to raise CanSwap itself.
    /// </summary>
    public bool CanSwap => HasSource && HasTarget && !IsBusy;

    public Visibility SourcePlaceholderVisibility => HasSource ? Visibility.Collapsed : Visibility.Visible;
    public Visibility SourcePreviewVisibility => HasSource ? Visibility.Visible : Visibility.Collapsed;
    public Visibility TargetPlaceholderVisibility => HasTarget ? Visibility.Collapsed : Visibility.Visible;
    public Visibility TargetPreviewVisibility => HasTarget ? Visibility.Visible : Visibility.Collapsed;
    public Visibility InputStackVisibility => HasResult ? Visibility.Collapsed : Visibility.Visible;
    public Visibility ResultVisibility => HasResult ? Visibility.Visible : Visibility.Collapsed;
    public Visibility BusyRingVisibility => IsBusy ? Visibility.Visible : Visibility.Collapsed;

    private string _statusText = "Pick a face photo and a target photo, then press Swap.";
    public string StatusText
    {
        get => _statusText;
        set => Set(ref _statusText, value);
    }

    public async Task SwapAsync()
    {
        // This guard repeats the check the command binding relies on, so a second call during a
        // running swap returns at once.
        if (!CanSwap) return;
        // The paths are copied to locals so that the background work uses the pair checked here,
        // even if a path changes mid-swap; the null-forgiving operators are backed by HasSource
        // and HasTarget.
        var source = _sourcePath!;
        var target = _targetPath!;
        SetBusy(true);
        try
        {
            StatusText = "Swapping faces...";
            // Naming the file after the target plus a millisecond timestamp keeps repeated swaps
            // apart, e.g. target beach.png gives SwapShot\swapshot_beach_<timestamp>.jpg under the
            // temp folder.
            var output = Path.Combine(Path.GetTempPath(), "SwapShot",
                $"swapshot_{Path.GetFileNameWithoutExtension(target)}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(output)!);
            var rc = await Task.Run(() =>
            {
                // The first swap loads the models from the models folder beside the app, and a
                // non-zero init code is returned as the swap's result.
                if (!_engineReady)
                {
                    var init = FaceFusionInterop.facefusion_init(Path.Combine(AppContext.BaseDirectory, "models"));
                    if (init != 0) return init;
                    _engineReady = true;
                }
                return FaceFusionInterop.face_swap(source, target, output);
            });
            // A zero code alone is not enough; the output file must also have been written.
            if (rc == 0 && File.Exists(output))
            {
                ResultPath = output;
                StatusText = "Done.";
            }
            else
            {
                // Both a failed init and a failed swap end here, with the text that the engine
                // reports.
                StatusText = "Swap failed: " + FaceFusionInterop.GetError();
            }
        }
        catch (Exception ex)
        {
            // Any exception is turned into status text, so the page stays usable.
            StatusText = "Swap failed: " + ex.Message;
        }
        finally
        {
            // Busy is cleared on every path out, which re-enables Swap.
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        IsBusy = busy;
        // CanSwap and BusyRingVisibility are computed from IsBusy, so they are announced here.
        RaisePropertyChanged(nameof(CanSwap), nameof(BusyRingVisibility));
    }

    private void Reset()
    {
        SourcePath = null;
        TargetPath = null;
        // Clearing the result path raises InputStackVisibility, which brings the pickers back.
        ResultPath = null;
        StatusText = "Pick a face photo and a target photo, then press Swap.";
    }
}
