/*
 * Hosts the batch image resizer screen and ties it to its view model. The constructor gives the
 * view model a way to read the XamlRoot and a progress bar, and on Uno 5 builds it also sets the
 * page background from the theme colour. When the page loads, it waits half a second and then runs
 * the view model's load on the UI thread. Dropped data goes to the view model. On unload, the page
 * cancels work and clears what it handed over.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace WhisperUI;

public sealed partial class AIBatchImageResizerPage : Page
{
    public AIBatchImageResizerPageViewModel VM = IOC.Container.GetInstance<AIBatchImageResizerPageViewModel>();

    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

    public AIBatchImageResizerPage()
    {
        InitializeComponent();
        Loaded += AIBatchImageResizerPage_Loaded;
        Unloaded += AIBatchImageResizerPage_Unloaded;

        // The lambda reads XamlRoot each time it is called, so the view model gets the current
        // value, not the one at construction.
        VM.GetXamlRootCallback = () => XamlRoot;
        VM.RelativeProgress = rbar;

        if (AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => XamlRoot;
            ThemeColorVM.DarkThemeColor = (41, 43, 48);
            ThemeColorVM.LightThemeColor = (219, 219, 219);
            ThemeColorVM.BrushCallback = c => Background = c;
            ThemeColorVM.ReloadThemeColor();
        }

        AllowDrop = true;
    }

    private void Grid_DragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.Caption = SystemExtension.IfEmptyUse(Extension.Translate("AIBatchImageResizer_DragDropHint"), "Drop images here");
        e.DragUIOverride.IsCaptionVisible = true;
    }

    private async void Grid_Drop(object sender, DragEventArgs e)
    {
        await VM.HandleDropAsync(e.DataView);
    }

    private async void AIBatchImageResizerPage_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadAfterDelayAsync();
    }

    private void AIBatchImageResizerPage_Unloaded(object sender, RoutedEventArgs e)
    {
        // Both handlers are removed, so if this instance is loaded again, LoadAsync does not run
        // again.
        Unloaded -= AIBatchImageResizerPage_Unloaded;
        Loaded -= AIBatchImageResizerPage_Loaded;
        // If the view model has no cancel command, this call is skipped.
        VM.CancelCommand?.Execute(null);
        VM.RelativeProgress = null;
        VM.GetXamlRootCallback = null;
    }

    private async Task LoadAfterDelayAsync()
    {
        await Task.Delay(500);
        // The load is queued to the UI thread after the delay.
        IOC.RunAtUI(async () =>
        {
            await VM.LoadAsync();
        });
    }
}
