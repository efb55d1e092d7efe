/*
 * Connects a media preview to the view model: its events set the player's source and seek
 * position, and a 250 ms timer copies the playback position back into it.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class FastVideoCutPage : Page
{
    public FastVideoCutPageViewModel VM = IOC.Container.GetInstance<FastVideoCutPageViewModel>();

    private readonly DispatcherTimer _posTimer = new();

    public FastVideoCutPage()
    {
        InitializeComponent();

        VM.VideoSourceChanged += path =>
        {
            try { PreviewPlayer.Source = Windows.Media.Core.MediaSource.CreateFromUri(new Uri(path)); }
            catch { }
        };
        VM.SeekRequested += ms =>
        {
            try
            {
                // Seeking is skipped while the player or its playback session is null, such as
                // before any source has loaded.
                if (PreviewPlayer.MediaPlayer?.PlaybackSession != null)
                    PreviewPlayer.MediaPlayer.PlaybackSession.Position = TimeSpan.FromMilliseconds(ms);
            }
            catch { }
        };

        _posTimer.Interval = TimeSpan.FromMilliseconds(250);
        _posTimer.Tick += (_, _) =>
        {
            try
            {
                var session = PreviewPlayer.MediaPlayer?.PlaybackSession;
                // A position of 1.5 seconds is stored as 1500.
                if (session != null) VM.CurrentPreviewMs = session.Position.TotalMilliseconds;
            }
            catch { }
        };
        _posTimer.Start();
        // The timer starts at construction and again whenever the page is loaded, and stops on
        // unload, so it resumes after the page is shown again.
        Loaded += (_, _) => _posTimer.Start();
        Unloaded += (_, _) => _posTimer.Stop();
    }
}
