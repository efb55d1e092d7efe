/*
 * Times an operation and shows a bar that fills across the control. Start clears the display,
 * stamps a start time, starts a stopwatch and a 10 ms timer that pushes the elapsed time to the
 * view model, and animates the bar over the duration stored by an earlier Stop. Stop halts timing,
 * keeps the elapsed time as the new duration if it passes MinDuration, and then sends the
 * collected values as a tracked event. Cancel stops timing without updating the duration or
 * sending the event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace ParallaxGalleryControl;

public sealed partial class RelativeProgressBar : UserControl, WhisperUI.IRelativeProgressBar
{
    /// <summary>
    /// Resolved from the container once, when the control is constructed.
    /// </summary>
    public WhisperUI.RelativeProgressBarViewModel VM = WhisperUI.IOC.Container.GetInstance<WhisperUI.RelativeProgressBarViewModel>();
    System.Threading.Timer _timerLoop;
    /// <summary>
    /// When set, Stop keeps only runs longer than this: with 2 s, a 1.5 s run leaves the previous
    /// CurrentDuration in place.
    /// </summary>
    public TimeSpan? MinDuration { get; set; }

    /// <summary>
    /// Event properties for one session, filled by Start, UpdateColorAreas and Stop, and cleared by
    /// each Start.
    /// </summary>
    Dictionary<string, string> _dics = [];

    public RelativeProgressBar()
    {
        this.InitializeComponent();
    }

    public void Start()
    {
        _dics.Clear();
        // Captures _dics, so the event sends whatever keys were added before Stop runs it.
        stopSessionCallback = () =>
        {
            _dics["EndTime"] = DateTimeOffset.UtcNow.ToString();
            VM.CustomEvent.TrackEvent("RelativeProgressBar", _dics);
        };
        _dics["StartTime"] = DateTimeOffset.UtcNow.ToString();
        VM.Status = ExtInternal.Translate("Shared_Processing");
        VM.RaisePropertyChanged(nameof(VM.DurationTime));
        VM.RaisePropertyChanged(nameof(VM.Status));
        root.Children.Clear();
        _timer = System.Diagnostics.Stopwatch.StartNew();
        // The timer fires on a thread-pool thread, so each tick is passed to the UI thread;
        // _timer?. sends null if Cancel or Stop cleared the stopwatch before a queued tick ran.
        _timerLoop = new System.Threading.Timer((a) =>
        {
            WhisperUI.IOC.RunAtUI(() =>
            {
                VM.UpdateCurrentTime(this._timer?.Elapsed);
            });
        }, null, TimeSpan.FromSeconds(0.01), TimeSpan.FromSeconds(0.01));
        // Uses the duration stored by an earlier Stop, so the bar fills at the pace of the
        // previous run.
        UpdateColorAreas(VM.CurrentDuration);
    }


    public void Cancel()
    {
        // Clearing the stopwatch first makes any tick still queued report null instead of a time.
        this._timer = null;
        _timerLoop?.Dispose();
        _timerLoop = null;
    }

    System.Action stopSessionCallback;

    public void Stop()
    {
        try
        {
            root.Children.Clear();
            // Only a running session updates the duration; after Cancel or an earlier Stop this
            // block is skipped.
            if (this._timer != null)
            {
                var ts = this._timer.Elapsed;
                if (ts > TimeSpan.Zero)
                {
                    this._timer = null;
                    _timerLoop?.Dispose();
                    _timerLoop = null;
                    VM.Status = string.Empty;
                    if (MinDuration.HasValue)
                    {
                        var min = MinDuration.Value;
                        if (ts > min)
                        {
                            _dics["UpdateCurrentDuration"] = ts.TotalSeconds.ToString();
                            VM.CurrentDuration = ts;
                        }
                    }
                    else
                    {
                        _dics["UpdateCurrentDuration"] = ts.TotalSeconds.ToString();
                        VM.CurrentDuration = ts;
                    }
                    VM.RaisePropertyChanged(nameof(VM.DurationTime));
                    VM.RaisePropertyChanged(nameof(VM.Status));
                }
            }
        }
        finally
        {
            // Runs in finally, so the event is sent even when the duration was not updated or a
            // step above threw.
            stopSessionCallback?.Invoke();
        }
    }

    /// <summary>
    /// Column 0 is Auto-sized, so panel a takes exactly its animated width, growing from 0 to the
    /// control's ActualWidth; column 1 takes the rest. If the control has no layout yet,
    /// ActualWidth is 0 and nothing grows.
    /// </summary>
    private void UpdateColorAreas(TimeSpan duration)
    {
        Grid grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), });
        var a = new Grid();
        if (WhisperUI.AppGlobalSettings.UseLightTheme)
        {
            a.Background = (Brush)this.Resources["CustomAcrylicInAppBrush"];
        }
        else
        {
            a.Background = (Brush)this.Resources["CustomAcrylicInAppLuminosity"];
        }
        var b = new Grid();
        Grid.SetColumn(b, 1);
        grid.Children.Add(a);
        grid.Children.Add(b);
        root.Children.Clear();
        root.Children.Add(grid);

        Microsoft.UI.Xaml.Media.Animation.Storyboard storyboard = new Microsoft.UI.Xaml.Media.Animation.Storyboard();
        var b2 = ActualWidth;
        _dics["RootActualWidth"] = root.ActualWidth.ToString();
        _dics["RootWidth"] = root.Width.ToString();
        _dics["ActualWidth"] = b2.ToString();
        Microsoft.UI.Xaml.Media.Animation.DoubleAnimation doubleanimation = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation();
        doubleanimation.Duration = duration;
        doubleanimation.From = 0;
        doubleanimation.To = b2;
        // Width is animated on the UI thread, and such dependent animations do not run unless this
        // is enabled.
        doubleanimation.EnableDependentAnimation = true;
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(doubleanimation, a);
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(doubleanimation, "Width");
        storyboard.Children.Add(doubleanimation);
        storyboard.Begin();
    }

    /// <summary>
    /// Null whenever no session is being timed.
    /// </summary>
    private System.Diagnostics.Stopwatch _timer;
    public void UpdateTopRightMargin(Thickness value)
    {
        rightTopText.Margin = value;
    }
}
