/*
 * Two bindable values for dictation progress: whether the progress bar is shown and the percentage
 * it displays. Each setter goes through Set.
 */
namespace WhisperUI;

/// <summary>Dictation progress shown on the chat pages.</summary>
public class DictationPageViewModel : ViewModelBase
{
    private bool _shouldShowProgrossBar;
    public bool ShouldShowProgrossBar
    {
        get { return _shouldShowProgrossBar; }
        set { Set(nameof(ShouldShowProgrossBar), ref _shouldShowProgrossBar, value); }
    }

    private double _percentage;
    public double Percentage
    {
        get { return _percentage; }
        set { Set(nameof(Percentage), ref _percentage, value); }
    }
}
