/*
 * Code-behind for a WinUI page that binds to a container-resolved view model and forwards user
 * input to it. Enter in the URL box runs the add command, and row buttons pass the download item
 * held in their Tag to pause/resume, cancel or open-folder actions. The view model's TCP debug
 * server is started whenever Loaded fires.
 */
#nullable enable

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace WhisperUI;

public sealed partial class SpeedDownloadManagerPage : Page
{
    /// <summary>
    /// Field initializers run before the constructor body, so VM is resolved before DataContext is
    /// set.
    /// </summary>
    public SpeedDownloadManagerPageViewModel VM = IOC.Container.GetInstance<SpeedDownloadManagerPageViewModel>();

    public SpeedDownloadManagerPage()
    {
        InitializeComponent();
        DataContext = VM;

        Loaded += (s, e) =>
        {
            VM.StartTcpDebugServer();
        };
    }

    private void OnUrlKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            VM.AddDownloadCommand.Execute(null);
            // Marking the key handled stops Enter from routing further up the tree.
            e.Handled = true;
        }
    }

    private void OnPauseResumeClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Clicks from senders without a SpeedDownloadItem in Tag are ignored.
        if (sender is Button button && button.Tag is SpeedDownloadItem item)
        {
            VM.TogglePauseResumeItem(item);
        }
    }

    private void OnCancelItemClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is SpeedDownloadItem item)
        {
            VM.CancelItem(item);
        }
    }

    private void OnOpenFileClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is SpeedDownloadItem item)
        {
            try
            {
                // Opens the containing folder, not the file, and only when the file still exists.
                if (!string.IsNullOrEmpty(item.FilePath) && System.IO.File.Exists(item.FilePath))
                {
                    var folder = System.IO.Path.GetDirectoryName(item.FilePath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        // UseShellExecute lets the shell open the folder path.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = folder,
                            UseShellExecute = true
                        });
                    }
                }
            }
            catch { }
        }
    }
}
