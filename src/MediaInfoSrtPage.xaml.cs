/*
 * Code-behind for a media info page that connects the view model's data and commands to the XAML
 * controls. The constructor resolves both view models from the container and hands the main one
 * callbacks for the XamlRoot and for the current subtitle and track selections. In chat-video mode
 * it hides two buttons and shows or hides three sections as their collections change. Dropping a
 * file onto either drop grid sets the reference audio path and starts playback. Loading the page
 * loads the theme view model before the main one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace WhisperUI;

public sealed partial class MediaInfoSrtPage : Page
{
    public MediaInfoPageViewModel VM = IOC.Container.GetInstance<MediaInfoPageViewModel>();
    public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

    public MediaInfoSrtPage()
    {
        this.InitializeComponent();
        // A callback, so the view model reads XamlRoot when it needs it rather than once here.
        this.VM.GetXamlRootCallback = () => this.XamlRoot;
        this.Loaded += this.HomePage_Loaded;

        if(AppGlobalSettings.IsChatVideoApp)
        {
            btn1.Visibility = Visibility.Collapsed;
            btn3.Visibility = Visibility.Collapsed;

            // Uses the selected track's Url; if that is null and the list holds exactly one track,
            // that track's Url is used. With two tracks and no selection the result is null.
            VM.SelectedSubtitle = () =>
            {
                var v = (list.SelectedItem as MediaInfoCaptionTrack)?.Url;
                if (v == null)
                {
                    var vv = list.ItemsSource as ObservableCollection<MediaInfoCaptionTrack>;
                    if (vv?.Count == 1)
                    {
                        return vv.First().Url;
                    }
                }
                return v;
            };
            // Same fallback as above: with no selection, a single-item list yields its only track.
            VM.SelectedMediaInfoTrack = () =>
            {
                var v = list2.SelectedItem as MediaInfoInternalTrack;
                if (v == null)
                {
                    var vv = list2.ItemsSource as ObservableCollection<MediaInfoInternalTrack>;
                    if (vv?.Count == 1)
                    {
                        return vv.First();
                    }
                }
                return v;
            };

            // Visibility changes only when these properties are raised, so each section keeps its
            // XAML visibility until then.
            VM.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(VM.Subtitles))
                {
                    rootGrid2.Visibility = VM.Subtitles.IsEmptyItems() ? Visibility.Collapsed : Visibility.Visible;
                }
                if (e.PropertyName == nameof(VM.MediaInfoTracks))
                {
                    rootGrid3.Visibility = VM.MediaInfoTracks.IsEmptyItems() ? Visibility.Collapsed : Visibility.Visible;
                }
                if (e.PropertyName == nameof(VM.MediaStreams))
                {
                    rootGrid5.Visibility = VM.MediaStreams.IsEmptyItems() ? Visibility.Collapsed : Visibility.Visible;
                }
            };
        }

        // Both grids share the same drag handlers, so a drop on either acts the same way.
        this.rootGrid.AllowDrop = true;
        this.rootGrid.DragOver += Grid_DragOver;
        this.rootGrid.Drop += Grid_Drop;

        this.rootGrid2.AllowDrop = true;
        this.rootGrid2.DragOver += Grid_DragOver;
        this.rootGrid2.Drop += Grid_Drop;

        if(AppGlobalSettings.IsUno5App)
        {
            this.ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
            this.ThemeColorVM.DarkThemeColor = (41, 43, 48);
            this.ThemeColorVM.LightThemeColor = (219, 219, 219);
            // Each brush the theme view model produces becomes the page background, and
            // ReloadThemeColor applies one right away.
            this.ThemeColorVM.BrushCallback = c =>
            {
                this.Background = c;
            };

            this.ThemeColorVM.ReloadThemeColor();
        }
    }


    void List_ItemClick(object sender, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
    {
        // Clicks on anything other than a stream track leave the path unchanged.
        var v = e.ClickedItem as MediaInfoStreamTrack;
        if(v != null)
        {
            this.VM.ReferenceAudioPath = v.Source;
        }
    }

    private async void HomePage_Loaded(object sender, RoutedEventArgs e)
    {
        await this.ThemeColorVM.LoadAsync();
        await this.VM.LoadAsync();
    }

    private void Grid_DragOver(object sender, DragEventArgs e)
    {
        // Link is accepted for any drag; the contents are only checked on drop.
        e.AcceptedOperation = DataPackageOperation.Link;
    }

    async private void Grid_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            if (items.Count > 0 && items.Any(c => c.IsOfType(StorageItemTypes.File)))
            {
                // Folders are skipped and only the first file is used. Playback runs only if
                // IsAvailable accepts it, and only if PlaybackCommand is set.
                var storageFile = items.FirstOrDefault(c => c.IsOfType(StorageItemTypes.File)) as StorageFile;
                if (storageFile != null)
                {
                    if (GlobalApp.IsAvailable(storageFile))
                    {
                        this.VM.ReferenceAudioPath = storageFile.Path;
                        this.VM.PlaybackCommand?.Execute(null);
                    }
                }
            }
        }
    }


}
