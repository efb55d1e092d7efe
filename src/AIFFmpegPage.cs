/*
 * Hosts a page whose view model and theme-color view model come from the IOC container, with a
 * callback that gives each access to this page's XamlRoot. When the page loads, theme colors load
 * first and then the view model. Only on Uno 5 builds, the page also sets dark and light RGB
 * colors and applies the resulting brush as its Background. A dropped file goes to the view
 * model's pick-file command.
 */
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace WhisperUI;

public sealed partial class AIFFmpegPage : Page
{
    /// <summary>
    /// AIFFmpegPageViewModel
    /// </summary>
    public AIFFmpegPageViewModel VM { get; }

    public ThemeColorViewModel ThemeColorVM { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public AIFFmpegPage() : base()
    {

        // Get ViewModel.
        VM = IOC.Container.GetInstance<AIFFmpegPageViewModel>();

        ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

        // Init component.
        InitializeComponent();

        // Provide access to XamlRoot.
        VM.GetXamlRootCallback = () => XamlRoot;
        // Loading waits for the Loaded event, so it happens only after the page has a XamlRoot to
        // hand out.
        Loaded += HomePage_Loaded;


        if (AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => XamlRoot;
            ThemeColorVM.DarkThemeColor = (41, 43, 48);
            ThemeColorVM.LightThemeColor = (219, 219, 219);
            // ReloadThemeColor runs right after this callback is set, so the Background is applied
            // during construction.
            ThemeColorVM.BrushCallback = (c) =>
            {
                Background = c;
            };
            ThemeColorVM.ReloadThemeColor();

        }

    }

    private async void HomePage_Loaded(object sender, RoutedEventArgs e)
    {
        await ThemeColorVM.LoadAsync();

        await VM.LoadAsync();
    }

    private void Grid_DragOver(object sender, DragEventArgs e)
    {
        // Every drag is accepted as a copy; filtering happens in Grid_Drop.
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
    }

    private async void Grid_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            if (items.Count > 0)
            {
                // Only the first file is used; folders and any further files are ignored.
                if (items.Any(c => c.IsOfType(Windows.Storage.StorageItemTypes.File)))
                {
                    // For single drag-and-drop.
                    if (items.FirstOrDefault(c => c.IsOfType(Windows.Storage.StorageItemTypes.File)) is Windows.Storage.StorageFile storageFile)
                    {
                        if (GlobalApp.IsAvailable(storageFile))
                        {
                            // If PickFileCommand is null, the drop does nothing.
                            VM.PickFileCommand?.Execute((storageFile));
                        }

                    }
                }
            }
        }
    }

}
