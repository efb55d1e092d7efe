/*
 * Code-behind for a page that takes its view model and a theme-colour view model from the
 * container, lets two grids accept dropped files, and loads both view models once the page has
 * loaded. A dropped file reaches the view model's open command only if GlobalApp.IsAvailable
 * accepts it.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;

namespace WhisperUI
{
    public sealed partial class MediaInfoPagePage : Page
    {

        public MediaInfoPageViewModel VM = IOC.Container.GetInstance<MediaInfoPageViewModel>();

        public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

        public MediaInfoPagePage()
        {
            this.InitializeComponent();
            // The lambda reads XamlRoot on each call, so the view model gets the page's current
            // root rather than a value captured during construction.
            this.VM.GetXamlRootCallback = () => this.XamlRoot;
            this.Loaded += HomePage_Loaded;

            if (AppGlobalSettings.IsChatVideoApp)
            {
                btn1.Visibility = Visibility.Collapsed;
                btn3.Visibility = Visibility.Collapsed;
            }

            rootGrid.AllowDrop = true;
            // Both grids share the same two handlers, so a drop on either one behaves the same
            // way.
            rootGrid.DragOver += Grid_DragOver;
            rootGrid.Drop += Grid_Drop;

            rootGrid2.AllowDrop = true;
            rootGrid2.DragOver += Grid_DragOver;
            rootGrid2.Drop += Grid_Drop;

            if (AppGlobalSettings.IsUno5App)
            {
                ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
                // Colours are RGB tuples, one for each theme. The callbacks are set before
                // ReloadThemeColor runs, and BrushCallback paints the page background.
                ThemeColorVM.DarkThemeColor = (41, 43, 48);
                ThemeColorVM.LightThemeColor = (219, 219, 219);
                ThemeColorVM.BrushCallback = (c) => this.Background = c;
                ThemeColorVM.ReloadThemeColor();
                if (AppGlobalSettings.IsSkiaMacOSApp)
                {
                    btnInfo.Visibility = Visibility.Collapsed;
                    btnTop.Visibility = Visibility.Collapsed;
                }
            }
        }

        private async void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme loads first, and the page view model loads only after that finishes.
            await ThemeColorVM.LoadAsync();
            await VM.LoadAsync();
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            // Link is offered for any drag, whatever its content. The Drop handler filters the
            // items afterwards.
            e.AcceptedOperation = DataPackageOperation.Link;
        }

        private async void Grid_Drop(object sender, DragEventArgs e)
        {
            if (e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                var items = await e.DataView.GetStorageItemsAsync();
                if (items.Count > 0)
                {
                    if (items.Any(c => c.IsOfType(StorageItemTypes.File)))
                    {
                        // Folders are ignored and only the first file is used. For example,
                        // dropping a folder and two files opens the first of those files.
                        var file = items.FirstOrDefault(c => c.IsOfType(StorageItemTypes.File)) as StorageFile;
                        if (file != null)
                        {
                            if(GlobalApp.IsAvailable(file))
                                VM.OpenFileCommand?.Execute(file);
                        }
                    }
                }
            }
        }
    }
}
