/*
 * Lets the user pick a source and a target image, by dropping a file or tapping to open a picker,
 * stores the chosen paths in the view model, and saves the result image. The constructor's
 * PropertyChanged handler is what shows each preview: setting a path property on the view model is
 * what triggers the image load. Saving copies the result file unchanged to the location the user
 * picks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using DataPackageOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation;
using StandardDataFormats = Windows.ApplicationModel.DataTransfer.StandardDataFormats;
using Tapped = Microsoft.UI.Xaml.Input.TappedRoutedEventArgs;

namespace WhisperUI;

public sealed partial class SwapShotPage : Page
{
    /// <summary>
    /// Resolved from the container when the field is initialized, before the constructor body runs,
    /// so VM exists when the handler below subscribes.
    /// </summary>
    public SwapShotPageViewModel VM = IOC.Container.GetInstance<SwapShotPageViewModel>();

    public SwapShotPage()
    {
        InitializeComponent();

        // Each path property feeds its own element, and it loads only while the matching Has flag
        // is true; if that flag is false, the element keeps the image it last showed.
        VM.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(SwapShotPageViewModel.SourcePath) && VM.HasSource)
                SourcePreviewBrush.ImageSource = LoadBitmap(VM.SourcePath!)!;
            else if (e.PropertyName == nameof(SwapShotPageViewModel.TargetPath) && VM.HasTarget)
                TargetPreviewImage.Source = LoadBitmap(VM.TargetPath!);
            else if (e.PropertyName == nameof(SwapShotPageViewModel.ResultPath) && VM.HasResult)
                ResultImage.Source = LoadBitmap(VM.ResultPath!);
        };
    }

    /// <summary>
    /// Returns null only when both Uri attempts throw, for example when given a relative path.
    /// </summary>
    private static BitmapImage? LoadBitmap(string path)
    {
        // On Linux (Skia) a local file is loaded from its bytes, read anew each time.
        if (OperatingSystem.IsLinux() && File.Exists(path))
        {
            var bitmap = new BitmapImage();
            // SetSourceAsync is not awaited, so the bitmap is returned before decoding ends and
            // fills in once it does.
            _ = bitmap.SetSourceAsync(new MemoryStream(File.ReadAllBytes(path)).AsRandomAccessStream());
            return bitmap;
        }
        // Cache-bust: ignore the image cache so the decoder never uses a stale cache.
        try { return new BitmapImage(new Uri(path)) { CreateOptions = BitmapCreateOptions.IgnoreImageCache }; }
        catch { try { return new BitmapImage(new Uri(path)); } catch { return null; } }
    }

    // ---- Drag & Drop -----------------------------------------------------
    private void OnDragOver(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        => e.AcceptedOperation = DataPackageOperation.Link;

    private async void OnSourceDrop(object sender, Microsoft.UI.Xaml.DragEventArgs e)
    {
        var path = await GetDroppedImagePath(e);
        // A null result, meaning no image file was dropped, leaves the current source unchanged.
        if (path != null) VM.SourcePath = path;
    }

    private async void OnTargetDrop(object sender, Microsoft.UI.Xaml.DragEventArgs e)
    {
        var path = await GetDroppedImagePath(e);
        if (path != null) VM.TargetPath = path;
    }

    private static async Task<string?> GetDroppedImagePath(Microsoft.UI.Xaml.DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems)) return null;
        var items = await e.DataView.GetStorageItemsAsync();
        // OfType skips folders; the extension check ignores case, so dropping a.txt and b.PNG
        // together returns the path of b.PNG.
        return items.OfType<Windows.Storage.StorageFile>()
            .FirstOrDefault(f => f.FileType.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
                              || f.FileType.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
                              || f.FileType.Equals(".png", StringComparison.OrdinalIgnoreCase)
                              || f.FileType.Equals(".bmp", StringComparison.OrdinalIgnoreCase))?.Path;
    }

    // ---- Click to pick ---------------------------------------------------
    private async void OnPickSource(object sender, Tapped e)
    {
        var path = await PickImage();
        if (path != null) VM.SourcePath = path;
    }

    private async void OnPickTarget(object sender, Tapped e)
    {
        var path = await PickImage();
        if (path != null) VM.TargetPath = path;
    }

    private async Task<string?> PickImage()
    {
        var picker = new FileOpenPicker();
        // A picker in a desktop WinUI app needs an owner window handle before it is shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker,
            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        picker.FileTypeFilter.Add(".bmp");
        // Cancelling the picker yields null, which the callers ignore.
        return (await picker.PickSingleFileAsync())?.Path;
    }

    // ---- Save result -----------------------------------------------------
    private async void OnSaveResult(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // With no result there is nothing to copy.
        if (!VM.HasResult) return;
        var picker = new FileSavePicker();
        WinRT.Interop.InitializeWithWindow.Initialize(picker,
            WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
        // Only the .jpg extension is offered; the copy below does not convert the file's contents.
        picker.FileTypeChoices.Add("JPEG image", new System.Collections.Generic.List<string> { ".jpg" });
        picker.SuggestedFileName = "swapshot";
        var file = await picker.PickSaveFileAsync();
        if (file != null)
        {
            try
            {
                // The copy runs off the UI thread and overwrites an existing file; I/O and access
                // errors are caught with no message to the user.
                await Task.Run(() => File.Copy(VM.ResultPath!, file.Path, true));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
