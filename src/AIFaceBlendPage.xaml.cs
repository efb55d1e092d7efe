/*
 * Code-behind for the face blend page. It routes drops, taps and pointer hover on two drop zones
 * to a view model taken from the IOC container, and mirrors the view model's property changes into
 * the page. Drops and taps pass a file path or a browse request to the view model. When the view
 * model raises PropertyChanged, VM_PropertyChanged reloads the matching Image control or resizes
 * the source column. A video target or output leaves its preview empty until a thumbnail path
 * change fills it.
 */
#nullable disable
using System;
using System.IO;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;

namespace WhisperUI;

/// <summary>
/// AI Face Blend page — swap faces in a target image/video with a source face chosen
/// by drag-and-drop or by browsing. Also surfaces a demo button.
/// </summary>
public sealed partial class AIFaceBlendPage : Page
{
    /// <summary>
    /// Resolved when the field is initialized, before the constructor body runs, so it already
    /// exists when the handler is attached.
    /// </summary>
    public AIFaceBlendPageViewModel VM = IOC.Container.GetInstance<AIFaceBlendPageViewModel>();

    public AIFaceBlendPage()
    {
        this.InitializeComponent();
        // Attached after InitializeComponent because the handler touches named elements such as
        // SourceColumn and SourceImage.
        VM.PropertyChanged += VM_PropertyChanged;
    }

    private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SourceVisibility")
        {
            // Visible gives the column one star share; any other visibility sets a fixed width of
            // 0, so the column takes no space at all.
            SourceColumn.Width = VM.SourceVisibility == Visibility.Visible
                ? new GridLength(1, GridUnitType.Star)
                : new GridLength(0);
        }

        if (e.PropertyName == "SourcePath" && !string.IsNullOrEmpty(VM.SourcePath))
            SourceImage.Source = LoadBitmap(VM.SourcePath);
        if (e.PropertyName == "TargetPath" && !string.IsNullOrEmpty(VM.TargetPath))
            TargetImage.Source = AIFaceBlendPageViewModel.IsVideoFile(VM.TargetPath) ? null : LoadBitmap(VM.TargetPath);
        if (e.PropertyName == "OutputFilePath" && !string.IsNullOrEmpty(VM.OutputFilePath))
            OutputImage.Source = AIFaceBlendPageViewModel.IsVideoFile(VM.OutputFilePath) ? null : LoadBitmap(VM.OutputFilePath);
        if (e.PropertyName == "TargetThumbnailPath" && !string.IsNullOrEmpty(VM.TargetThumbnailPath))
            TargetImage.Source = LoadBitmap(VM.TargetThumbnailPath);
        if (e.PropertyName == "OutputThumbnailPath" && !string.IsNullOrEmpty(VM.OutputThumbnailPath))
            OutputImage.Source = LoadBitmap(VM.OutputThumbnailPath);
    }

    /// <summary>
    /// Load a bitmap for a large result image. Image Source gets cached aggressively,
    /// so appending a timestamp query keeps the preview from showing stale frames.
    /// </summary>
    private static BitmapImage LoadBitmap(string path)
    {
        if (!OperatingSystem.IsLinux() || !File.Exists(path))
            return new() { UriSource = new Uri($"file:///{path.Replace('\\', '/')}?t={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}") };
        // On Linux (Skia) the file's bytes are read anew each time, so no cached frame shows.
        var bitmap = new BitmapImage();
        // Not awaited: the bitmap is returned at once and fills in when decoding finishes, and any
        // failure of that task is dropped.
        _ = bitmap.SetSourceAsync(new MemoryStream(File.ReadAllBytes(path)).AsRandomAccessStream());
        return bitmap;
    }

    private void ModeBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // IndexOf gives -1 when the selected item is not in Items, and that value goes to the view
        // model unchanged.
        var index = sender.Items.IndexOf(sender.SelectedItem);
        VM.SelectedModeIndex = index;
    }

    private void SourceDropZone_DragOver(object sender, DragEventArgs e)
    {
        // Link is the accepted operation: the drop hands over a path to the file rather than
        // copying it.
        e.AcceptedOperation = DataPackageOperation.Link;
        e.DragUIOverride.Caption = "Drop source face";
    }

    private async void SourceDropZone_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            // Only the first StorageFile is used; folders are skipped and later files are ignored.
            foreach (var item in items)
            {
                if (item is Windows.Storage.StorageFile file)
                {
                    VM.SetSourceFile(file.Path);
                    break;
                }
            }
        }
    }

    private void TargetDropZone_DragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = DataPackageOperation.Link;
        e.DragUIOverride.Caption = "Drop photo";
    }

    private async void TargetDropZone_Drop(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            // Same rule as the source zone: the first StorageFile wins and everything else is
            // ignored.
            foreach (var item in items)
            {
                if (item is Windows.Storage.StorageFile file)
                {
                    VM.SetTargetFile(file.Path);
                    break;
                }
            }
        }
    }

    private async void SourceDropZone_Tapped(object sender, TappedRoutedEventArgs e)
    {
        await VM.BrowseFileAsync(isSource: true);
    }

    private async void TargetDropZone_Tapped(object sender, TappedRoutedEventArgs e)
    {
        await VM.BrowseFileAsync(isSource: false);
    }

    private void DropZone_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // Only a Border sender changes; the brush is looked up by key in the application
        // resources, and PointerExited restores the card stroke brush.
        if (sender is Border border)
            border.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["AccentFillColorDefaultBrush"];
    }

    private void DropZone_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        if (sender is Border border)
            border.BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"];
    }
}
