/*
 * The interface is the contract for a progress bar that is started, stopped or cancelled.
 * RelativeProgressBarViewModel holds the status and the elapsed and reference times as "mm:ss.ff"
 * texts.
 */
namespace WhisperUI;

/// <summary>A bar that shows how long work takes, against the time the last run took.</summary>
public interface IRelativeProgressBar
{
    TimeSpan? MinDuration { get; set; }
    void Start();
    void Stop();
    void Cancel();
}

public class RelativeProgressBarViewModel : ViewModelBase
{
    string? _status;
    string? _currentTime;

    public RelativeProgressBarViewModel(ICustomEvent customEvent) => CustomEvent = customEvent;

    public ICustomEvent CustomEvent { get; }

    public string? Status
    {
        get => _status;
        set => Set(nameof(Status), ref _status, value);
    }

    public TimeSpan CurrentDuration { get; set; }

    public string? CurrentTime
    {
        get => _currentTime;
        set => Set(nameof(CurrentTime), ref _currentTime, value);
    }

    /// <summary>
    /// Empty until a positive duration is set. For example, 75.5 seconds shows as "01:15.50".
    /// </summary>
    public string DurationTime => CurrentDuration > TimeSpan.Zero ? CurrentDuration.ToString(@"mm\:ss\.ff") : string.Empty;

    /// <summary>
    /// A null elapsed time clears the shown time.
    /// </summary>
    public void UpdateCurrentTime(TimeSpan? elapsed)
        => CurrentTime = elapsed?.ToString(@"mm\:ss\.ff");
}
