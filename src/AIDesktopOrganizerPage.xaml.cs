/*
 * Code-behind that gives its view model the progress bar, a XamlRoot getter and a scroll-to-bottom
 * callback, then lets the user drop a folder onto the page to set the folder path and run the scan
 * command. Wiring happens after InitializeComponent, which creates the named controls.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using System.ComponentModel;

namespace WhisperUI;

public sealed partial class AIDesktopOrganizerPage : Page
{
    public AIDesktopOrganizerPageViewModel VM = IOC.Container.GetInstance<AIDesktopOrganizerPageViewModel>();

    public AIDesktopOrganizerPage()
    {
        this.InitializeComponent();
        VM.RelativeProgress = rbar;
        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.ScrollToBottomCallback = () =>
        {
            this.DispatcherQueue.TryEnqueue(async () =>
            {
                // The short wait lets the view update before the scroll; the huge offset is
                // clamped to the bottom.
                await System.Threading.Tasks.Task.Delay(50);
                ChatScrollViewer.ChangeView(null, double.MaxValue, null, false);
            });
        };
        this.AllowDrop = true;
        DragOver += OnDragOver;
        Drop += OnDrop;
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        // Link means the dropped folder is only referenced, not copied or moved.
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Link;
        e.DragUIOverride.Caption = "Drop folder to organize";
        e.DragUIOverride.IsCaptionVisible = true;
        e.DragUIOverride.IsGlyphVisible = true;
    }

    private async void OnDrop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            // Only the first folder among the dropped items is scanned; files are skipped, and if
            // no folder was dropped, nothing happens.
            foreach (var item in items)
            {
                if (item is Windows.Storage.StorageFolder folder)
                {
                    VM.SelectedFolderPath = folder.Path;
                    VM.ScanFolderCommand.Execute(null);
                    break;
                }
            }
        }
    }
}
