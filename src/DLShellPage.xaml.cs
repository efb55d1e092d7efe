/*
 * Picks the frame's first page after the shell loads, based on which app flag is set. Only the
 * download manager shows its bar, starts its HTTP start server and loads the home page's data. The
 * toolbar buttons renavigate the frame, and the two list pages differ only by a string parameter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TPlayer.Views;

namespace WhisperUI;

/// <summary>
/// The shell of the download apps: the downloader's pages (home, lists and details) in a frame
/// over the aria2 engine it starts; the yt-dlp, podcast and subtitle apps get their page.
/// </summary>
public sealed partial class DLShellPage : Page
{
    public DLShellPage()
    {
        InitializeComponent();
        Loaded += DLShellPage_Loaded;
    }

    private async void DLShellPage_Loaded(object sender, RoutedEventArgs e)
    {
        if (AppGlobalSettings.IsYtDlpApp || AppGlobalSettings.IsYtDlpMusicApp || AppGlobalSettings.IsAudioGrabberProApp)
        {
            frame.Navigate(typeof(YtDlpPage));
        }
        else if (AppGlobalSettings.IsPodcastDLApp)
        {
            frame.Navigate(typeof(PodcastExplorePage));
        }
        else if (AppGlobalSettings.IsSubtitleDownloaderApp)
        {
            frame.Navigate(typeof(SubhubPage));
        }
        else
        {
            downloaderBar.Visibility = Visibility.Visible;
            // The server start is awaited before navigating, so the home page's first reload runs
            // after the server has started.
            await IOC.Container.GetInstance<HttpStartServers.DownloaderHttpStartServer>().StartServerAsync();
            frame.Navigate(typeof(DLHomePage));
            // Navigate only creates the page. Its data is fetched here, and again on each Home
            // click, through IReloadData when the page implements it.
            if (frame.Content is IReloadData home) await home.ReloadDataAsync();
        }
    }

    private async void Home_Click(object sender, RoutedEventArgs e)
    {
        frame.Navigate(typeof(DLHomePage));
        if (frame.Content is IReloadData home) await home.ReloadDataAsync();
    }

    /// <summary>
    /// The two list buttons differ only in this navigation parameter, "1" here and "2" for Stopped.
    /// </summary>
    private void Downloading_Click(object sender, RoutedEventArgs e) => frame.Navigate(typeof(DLItemsPage), "1");

    private void Stopped_Click(object sender, RoutedEventArgs e) => frame.Navigate(typeof(DLItemsPage), "2");

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when the frame has no page behind the current one.
        if (frame.CanGoBack) frame.GoBack();
    }
}
