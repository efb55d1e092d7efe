/*
 * Hosts the subtitle downloader view model in a page, saving the chosen language to app-wide
 * settings and passing dropped files to the view model. The constructor fills the language list,
 * gives both view models a way to reach the page's XamlRoot, and enables drag and drop on the root
 * grid. When running as the Uno 5 app it also sets theme colors, swaps the download buttons and
 * may resize the window.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Win32;
using Newtonsoft.Json;
using Subtle.Model;
using Subtle.Model.Responses;
using WhisperUI.Apps.Downloader;
using WhisperUI;
using static WhisperUI.IOC;
using System.ComponentModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT;
using Windows.UI.ViewManagement;
using Microsoft.UI.Xaml.Media;

namespace TPlayer.Views;

public sealed partial class SubhubPage : Page, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public WhisperUI.Apps.Downloader.SubhubPageViewModel VM = WhisperUI.IOC.Container.GetInstance<SubhubPageViewModel>();
    public WhisperUI.ThemeColorViewModel ThemeColorVM = WhisperUI.IOC.Container.GetInstance<ThemeColorViewModel>();

    public SubhubPage()
    {
        this.InitializeComponent();

        languages.ItemsSource = Subtle.Model.OSDbConfig.Languages;
        // The index is the saved ISO 639-2 code's position among the list's codes; an unknown code
        // gives -1, leaving nothing selected.
        languages.SelectedIndex = Subtle.Model.OSDbConfig.Languages.Select(c => c.Iso6392).ToList().IndexOf(AppGlobalSettings.LanguageIso6392);

        // XamlRoot is null until the page is in the visual tree, so the view model reads it
        // through a callback instead of a stored value.
        VM.GetXamlRootCallback = () => this.XamlRoot;

        rootGrid.AllowDrop = true;
        rootGrid.DragOver += Grid_DragOver;
        rootGrid.Drop += Grid_Drop;

        if (AppGlobalSettings.IsUno5App)
        {
            ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
            ThemeColorVM.DarkThemeColor = (41, 43, 48);
            ThemeColorVM.LightThemeColor = (219, 219, 219);
            ThemeColorVM.BrushCallback = c => this.Background = c;
            ThemeColorVM.ReloadThemeColor();

            downloadNowBtn.Visibility = Visibility.Collapsed;
            downloadNowBtn2.Visibility = Visibility.Visible;

            // Any failure to resize or subscribe is swallowed so the page still finishes
            // constructing.
            if (AppGlobalSettings.IsSkiaMacOSApp || System.Diagnostics.Debugger.IsAttached)
            {
                try
                {
                    ApplicationView.GetForCurrentView().TryResizeView(AppGlobalSettings.PreferWindowSize);
                    ApplicationView.GetForCurrentView().VisibleBoundsChanged += (s, e) =>
                    {
                        // Casting to uint truncates fractions, so a width of 1024.7 is stored as
                        // 1024.
                        AppGlobalSettings.WindowWidth = (uint)s.VisibleBounds.Width;
                        AppGlobalSettings.WindowHeight = (uint)s.VisibleBounds.Height;
                    };
                }
                catch (Exception)
                {
                }
            }
        }

        this.Loaded += async (s, e) => await this.ThemeColorVM.LoadAsync();
    }

    private void languages_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A deselection has no added items, so the saved language stays unchanged.
        if ((e.AddedItems.FirstOrDefault() as Subtle.Model.Responses.Language) is { } language)
        {
            AppGlobalSettings.LanguageIso6392 = language.Iso6392;
        }
    }

    private void Grid_DragOver(object sender, DragEventArgs e)
    {
        // Link is accepted for every drag; Grid_Drop decides whether the content is usable.
        e.AcceptedOperation = DataPackageOperation.Link;
    }

    private async void Grid_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();

            if (items.Count > 0)
            {
                // Handle file drop
                if (items.Any(c => c.IsOfType(StorageItemTypes.File)))
                {
                    // Only the first file is passed on; folders are skipped, and a drop holding
                    // only folders does nothing.
                    var file = items.FirstOrDefault(c => c.IsOfType(StorageItemTypes.File)) as StorageFile;
                    VM.SelectStorageFile(file);
                }
            }
        }
    }
}
