/*
 * Connects a disk-analysis view model to a treemap control and to folder-list menus, so the user
 * can open an item's parent folder, copy its path or delete it. Once the page loads, it starts the
 * view model's TCP debug server and subscribes to treemap events. The treemap's actions and the
 * menu or key handlers do the same jobs, and every delete goes through ConfirmAndDelete, which
 * asks first, deletes, then has the view model refresh.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

namespace WhisperUI;

public sealed partial class FastDiskAnalyzerPage : Page
{
    /// <summary>
    /// The field initializer runs before the constructor body, so VM is ready when it becomes the
    /// DataContext.
    /// </summary>
    public FastDiskAnalyzerPageViewModel VM = IOC.Container.GetInstance<FastDiskAnalyzerPageViewModel>();

    public FastDiskAnalyzerPage()
    {
        InitializeComponent();
        DataContext = VM;

        // Subscribing in Loaded means the treemap's delete action only runs once the page is in
        // the visual tree, where ConfirmAndDelete's dialogs take their XamlRoot.
        Loaded += (s, e) =>
        {
            VM.StartTcpDebugServer();

            // Treemap: pass data to TreemapControl
            VM.TreemapDataRequested += (node) =>
            {
                TreemapView.SetData(node);
            };

            // Treemap: node selection → update status
            TreemapView.NodeSelected += (node) =>
            {
                VM.StatusText = $"{node.Name} — {DiskFolderItem.FormatBytes(node.Size)}";
            };

            // Treemap: context menu actions
            TreemapView.ContextMenuAction += async (node, action) =>
            {
                // The action strings must match what TreemapView raises, and any other string is
                // ignored.
                switch (action)
                {
                    case "open":
                        try
                        {
                            // This opens the parent of the node's path, not the node itself: for
                            // C:\data\a.txt it opens C:\data. For a drive root such as C:\ the
                            // directory name is null, so nothing opens.
                            string? dir = System.IO.Path.GetDirectoryName(node.Path);
                            if (!string.IsNullOrEmpty(dir) && System.IO.Directory.Exists(dir))
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dir, UseShellExecute = true });
                        }
                        catch { }
                        break;
                    case "copy":
                        var pkg = new Windows.ApplicationModel.DataTransfer.DataPackage();
                        pkg.SetText(node.Path);
                        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(pkg);
                        break;
                    case "delete":
                        await ConfirmAndDelete(node.Path);
                        break;
                }
            };
        };
    }

    private void OnOpenInExplorerClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // The path comes from the menu item's Tag, and any other sender or a non-string Tag does
        // nothing.
        if (sender is MenuFlyoutItem mfi && mfi.Tag is string path)
        {
            try
            {
                string? dir = System.IO.Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && System.IO.Directory.Exists(dir))
                    Process.Start(new ProcessStartInfo { FileName = dir, UseShellExecute = true });
            }
            catch { }
        }
    }

    private void OnCopyPathClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem mfi && mfi.Tag is string path)
        {
            var pkg = new DataPackage();
            pkg.SetText(path);
            Clipboard.SetContent(pkg);
        }
    }

    private async void OnDeleteItemClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem mfi && mfi.Tag is string path)
            await ConfirmAndDelete(path);
    }

    private async void OnFolderListKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // e.Handled is set only after the dialog and any deletion finish.
        if (e.Key == Windows.System.VirtualKey.Delete && VM.SelectedFolderItem != null)
        {
            await ConfirmAndDelete(VM.SelectedFolderItem.FullPath);
            e.Handled = true;
        }
    }

    private async Task ConfirmAndDelete(string path)
    {
        // The default button is Cancel, so pressing Enter dismisses the dialog without deleting.
        var dialog = new ContentDialog
        {
            Title = "Delete",
            Content = $"Are you sure you want to delete?\n\n{path}",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = this.XamlRoot
        };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            try
            {
                // A directory is removed with all its contents. A path that is neither a directory
                // nor a file deletes nothing, but the view model is still refreshed.
                if (Directory.Exists(path))
                    Directory.Delete(path, recursive: true);
                else if (File.Exists(path))
                    File.Delete(path);

                // The refresh is reached only when no exception was thrown.
                VM.RefreshAfterDelete(path);
            }
            catch (Exception ex)
            {
                // Errors such as access denied appear in a second dialog instead of propagating.
                var err = new ContentDialog
                {
                    Title = "Error",
                    Content = $"Failed to delete:\n{ex.Message}",
                    CloseButtonText = "OK",
                    XamlRoot = this.XamlRoot
                };
                await err.ShowAsync();
            }
        }
    }
}
