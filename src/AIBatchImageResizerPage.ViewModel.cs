/*
 * Drives a batch image resizing page. Images come from a file picker or a drop, are identified
 * with ImageSharp, and are listed in ImageItems with their original and planned sizes; later they
 * are decoded, resized and written to an output folder. Three mutually exclusive modes
 * (percentage, exact pixels, longest side) and their values feed CalculateNewDimensions. It runs
 * when an item is added, again for every item whenever a setting changes, and once more just
 * before each image is resized. ResizeAllImagesAsync walks the list in order, sets each item's
 * status glyph and color, and reports counts through StatusText, a dialog and a telemetry event,
 * while CancelCommand shares the run's CancellationTokenSource.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.ObjectModel;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.Processing;

namespace WhisperUI;

[Singleton]
public partial class AIBatchImageResizerPageViewModel : ViewModelBase
{
    private readonly ICustomEvent customEvent;
    /// <summary>
    /// Replaced at the start of each resize run, so CancelCommand cancels whichever run created it
    /// last. It is null until the first run, which the null-conditional call in CancelCommand
    /// allows.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Both the completion dialog and the error dialog invoke this, so the page must assign it
    /// before a resize run ends.
    /// </summary>
    public Func<XamlRoot> GetXamlRootCallback;
    public SimpleCommand LoadImagesCommand;
    public SimpleCommand ClearAllCommand;
    public SimpleCommand ResizeAllCommand;
    public SimpleCommand CancelCommand;
    public SimpleCommand ChooseOutputFolderCommand;

    public IRelativeProgressBar RelativeProgress { get; set; }

    // Resize Mode Options
    private bool _isPercentageMode = true;
    private bool _isPixelMode;
    private bool _isMaxDimensionMode;
    /// <summary>
    /// Each mode setter clears the other two flags only when set to true, then raises change
    /// notifications for the other two and re-plans every item. Setting the active mode to false
    /// leaves all three false, and CalculateNewDimensions then keeps the original sizes.
    /// </summary>
    public bool IsPercentageMode { get => _isPercentageMode; set { Set(ref _isPercentageMode, value); if (value) { _isPixelMode = false; _isMaxDimensionMode = false; } RaisePropertyChanged(nameof(IsPixelMode)); RaisePropertyChanged(nameof(IsMaxDimensionMode)); UpdatePreviewDimensions(); } }
    public bool IsPixelMode { get => _isPixelMode; set { Set(ref _isPixelMode, value); if (value) { _isPercentageMode = false; _isMaxDimensionMode = false; } RaisePropertyChanged(nameof(IsPercentageMode)); RaisePropertyChanged(nameof(IsMaxDimensionMode)); UpdatePreviewDimensions(); } }
    public bool IsMaxDimensionMode { get => _isMaxDimensionMode; set { Set(ref _isMaxDimensionMode, value); if (value) { _isPercentageMode = false; _isPixelMode = false; } RaisePropertyChanged(nameof(IsPercentageMode)); RaisePropertyChanged(nameof(IsPixelMode)); UpdatePreviewDimensions(); } }

    // Scale Values
    private double _scalePercentage = 50;
    private double _targetWidth = 800;
    private double _targetHeight = 600;
    private bool _maintainAspectRatio = true;
    private double _maxDimension = 1024;

    /// <summary>
    /// Every value setter re-plans the listed items, so the planned sizes follow edits immediately.
    /// </summary>
    public double ScalePercentage { get => _scalePercentage; set { Set(ref _scalePercentage, value); UpdatePreviewDimensions(); } }
    public double TargetWidth { get => _targetWidth; set { Set(ref _targetWidth, value); UpdatePreviewDimensions(); } }
    public double TargetHeight { get => _targetHeight; set { Set(ref _targetHeight, value); UpdatePreviewDimensions(); } }
    public bool MaintainAspectRatio { get => _maintainAspectRatio; set { Set(ref _maintainAspectRatio, value); UpdatePreviewDimensions(); } }
    public double MaxDimension { get => _maxDimension; set { Set(ref _maxDimension, value); UpdatePreviewDimensions(); } }

    // Output Format
    private int _selectedFormatIndex = 0;
    /// <summary>
    /// Index 0 is JPEG, 1 is PNG and 2 is WebP; any other value keeps each source file's own
    /// format, as GetOutputExtension shows.
    /// </summary>
    public int SelectedFormatIndex
    {
        get => _selectedFormatIndex;
        set
        {
            Set(ref _selectedFormatIndex, value);
            RaisePropertyChanged(nameof(ShowQualitySlider));
        }
    }

    public bool ShowQualitySlider => SelectedFormatIndex == 0; // JPEG

    private double _jpegQuality = 85;
    /// <summary>
    /// Truncated to int when the JPEG encoder is built, and ignored for every other format.
    /// </summary>
    public double JpegQuality { get => _jpegQuality; set => Set(ref _jpegQuality, value); }

    // Output Folder
    private string _outputFolderPath;
    /// <summary>
    /// Raising CanResize here lets bound controls refresh, though CanResize itself reads only
    /// HasImages and IsBusy.
    /// </summary>
    public string OutputFolderPath { get => _outputFolderPath; set { Set(ref _outputFolderPath, value); RaisePropertyChanged(nameof(CanResize)); } }

    // Images Collection
    public ObservableCollection<BatchImageItem> ImageItems { get; } = new();

    // Status
    private string _statusText;
    public string StatusText { get => _statusText; set => Set(ref _statusText, value); }

    public bool HasImages => ImageItems.Count > 0;
    public bool ShowPlaceholder => !HasImages;
    /// <summary>
    /// Must be re-raised by hand after ImageItems or the busy state changes, because neither change
    /// raises it on its own.
    /// </summary>
    public bool CanResize => HasImages && !IsBusy;

    public AIBatchImageResizerPageViewModel(ICustomEvent customEvent)
    {
        this.customEvent = customEvent;
        UseLocalDispather = true;
        InitCommands();
    }

    private void InitCommands()
    {
        LoadImagesCommand = new SimpleCommand(async _ =>
        {
            using var op = customEvent.StartOp("AIBatchImageResizerPageViewModel_LoadImagesCommand");
            await LoadImagesAsync();
        });

        ClearAllCommand = new SimpleCommand(_ =>
        {
            using var op = customEvent.StartOp("AIBatchImageResizerPageViewModel_ClearAllCommand");
            ImageItems.Clear();
            // HasImages, ShowPlaceholder and CanResize are computed from ImageItems, so each is
            // raised explicitly after clearing.
            RaisePropertyChanged(nameof(HasImages));
            RaisePropertyChanged(nameof(ShowPlaceholder));
            RaisePropertyChanged(nameof(CanResize));
            StatusText = "AIBatchImageResizer_Ready".Translate().IfEmptyUse("Ready - Add images to resize");
        });

        CancelCommand = new SimpleCommand(_ =>
        {
            // The token is checked at the start of each image and by ImageSharp's load and save
            // calls, so the image in progress can still finish after this.
            _cancellationTokenSource?.Cancel();
            RelativeProgress?.Stop();
            StatusText = "AIBatchImageResizer_Cancelled".Translate().IfEmptyUse("Operation cancelled");
        });

        ChooseOutputFolderCommand = new SimpleCommand(async _ =>
        {
            using var op = customEvent.StartOp("AIBatchImageResizerPageViewModel_ChooseOutputFolderCommand");
            await ChooseOutputFolderAsync();
        });

        ResizeAllCommand = new SimpleCommand(async _ =>
        {
            using var op = customEvent.StartOp("AIBatchImageResizerPageViewModel_ResizeAllCommand");
            await ResizeAllImagesAsync();
            // The busy scope inside ResizeAllImagesAsync has been disposed by this point, so
            // CanResize is raised again to reflect that.
            RaisePropertyChanged(nameof(CanResize));
        });
    }

    public override async Task LoadAsync()
    {
        try
        {
            StatusText = "AIBatchImageResizer_Ready".Translate().IfEmptyUse("Ready - Add images to resize");
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
        }
    }

    private async Task LoadImagesAsync()
    {
        try
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
        
                picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;
            picker.FileTypeFilter.Add(".jpg");
            picker.FileTypeFilter.Add(".jpeg");
            picker.FileTypeFilter.Add(".png");
            picker.FileTypeFilter.Add(".bmp");
            picker.FileTypeFilter.Add(".webp");
            picker.FileTypeFilter.Add(".gif");
            picker.FileTypeFilter.Add(".tiff");
            picker.FileTypeFilter.Add(".tif");
            GlobalApp.Initialize(picker);
            var files = await picker.PickMultipleFilesAsync();
            // A dismissed picker yields no files and leaves the list and the status untouched.
            if (files != null && files.Count > 0)
            {
                // Files are added one at a time. A file that fails is skipped inside
                // AddImageFileAsync without stopping the rest, and picking the same file twice
                // creates two entries.
                foreach (var file in files)
                {
                    await AddImageFileAsync(file);
                }
                RaisePropertyChanged(nameof(HasImages));
                RaisePropertyChanged(nameof(ShowPlaceholder));
                RaisePropertyChanged(nameof(CanResize));
                // {0} counts every picked file, including any that AddImageFileAsync skipped,
                // while {1} is the list length after adding.
                StatusText = string.Format("AIBatchImageResizer_ImagesLoaded".Translate().IfEmptyUse("{0} images loaded, {1} total"), files.Count, ImageItems.Count);
            }
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
            StatusText = "Error: " + ex.Message;
        }
    }

    private async Task AddImageFileAsync(Windows.Storage.StorageFile file)
    {
        try
        {
            // IdentifyAsync reads the image header for the size without decoding pixels. A null
            // result becomes NotSupportedException, which the catch below records before the file
            // is left out of the batch.
            var info = await SixLabors.ImageSharp.Image.IdentifyAsync(file.Path)
                ?? throw new NotSupportedException(file.Name);

            var originalWidth = info.Width;
            var originalHeight = info.Height;

            // Load thumbnail
            var bitmap = new BitmapImage { UriSource = new Uri(file.Path) };

            var fileProperties = await file.GetBasicPropertiesAsync();

            // New items start with a gray glyph; ResizeAllImagesAsync later replaces it with a
            // green or red one.
            var item = new BatchImageItem
            {
                FileName = file.Name,
                FilePath = file.Path,
                OriginalWidth = originalWidth,
                OriginalHeight = originalHeight,
                FileSizeBytes = (long)fileProperties.Size,
                Thumbnail = bitmap,
                StatusIcon = "\uE946",
                StatusColor = new SolidColorBrush(Colors.Gray)
            };

            // Calculate new dimensions
            CalculateNewDimensions(item);

            // The planned size is computed before the item joins the list, using the settings in
            // effect at that moment.
            ImageItems.Add(item);
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
        }
    }

    /// <summary>
    /// Accepts only files whose extension, compared case-insensitively, is one of the picker's
    /// types; folders and other storage items are ignored. A drop without storage items changes
    /// nothing, not even the status. Per-file errors are handled inside AddImageFileAsync.
    /// </summary>
    public async Task HandleDropAsync(Windows.ApplicationModel.DataTransfer.DataPackageView dataView)
    {
        if (dataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
        {
            var items = await dataView.GetStorageItemsAsync();
            var supportedExtensions = new[] { ".jpg", ".jpeg", ".png", ".bmp", ".webp", ".gif", ".tiff", ".tif" };

            foreach (var item in items)
            {
                if (item is Windows.Storage.StorageFile file)
                {
                    var ext = System.IO.Path.GetExtension(file.Name).ToLowerInvariant();
                    if (supportedExtensions.Contains(ext))
                    {
                        await AddImageFileAsync(file);
                    }
                }
            }

            RaisePropertyChanged(nameof(HasImages));
            RaisePropertyChanged(nameof(ShowPlaceholder));
            RaisePropertyChanged(nameof(CanResize));
            StatusText = string.Format("AIBatchImageResizer_TotalImages".Translate().IfEmptyUse("{0} images ready to resize"), ImageItems.Count);
        }
    }

    private async Task ChooseOutputFolderAsync()
    {
        try
        {
            var picker = new Windows.Storage.Pickers.FolderPicker();
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;
            picker.FileTypeFilter.Add("*");
            GlobalApp.Initialize(picker);
            var folder = await picker.PickSingleFolderAsync();
            if (folder != null)
            {
                // Assigned through the property so CanResize is re-raised.
                OutputFolderPath = folder.Path;
                StatusText = string.Format("AIBatchImageResizer_OutputFolderSet".Translate().IfEmptyUse("Output folder: {0}"), OutputFolderPath);
            }
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
            StatusText = "Error: " + ex.Message;
        }
    }

    private async Task ResizeAllImagesAsync()
    {
        // Telemetry payload: Format records the raw index, and outcome keys are added below before
        // the finally block sends it.
        var dict = new Dictionary<string, string>
        {
            ["ImageCount"] = ImageItems.Count.ToString(),
            ["Mode"] = IsPercentageMode ? "Percentage" : IsPixelMode ? "Pixel" : "MaxDimension",
            ["Format"] = SelectedFormatIndex.ToString()
        };

        // The busy scope ends when the method returns. CanResize reads IsBusy, hence the raise
        // right after entering the scope.
        using var _ = MakeBusy();
        RaisePropertyChanged(nameof(CanResize));
        try
        {
            RelativeProgress?.Start();
            _cancellationTokenSource = new CancellationTokenSource();

            var outputFolder = OutputFolderPath;
            // With no folder chosen, output goes to a Resized folder next to the first listed
            // image. The path is stored so later runs reuse it.
            if (string.IsNullOrEmpty(outputFolder))
            {
                // Default to "Resized" subfolder in the first image's directory
                var firstDir = System.IO.Path.GetDirectoryName(ImageItems.First().FilePath);
                outputFolder = System.IO.Path.Combine(firstDir, "Resized");
                System.IO.Directory.CreateDirectory(outputFolder);
                OutputFolderPath = outputFolder;
            }

            // CreateDirectory does nothing for an existing folder. This covers a chosen folder
            // that was removed after it was picked.
            if (!System.IO.Directory.Exists(outputFolder))
                System.IO.Directory.CreateDirectory(outputFolder);

            var successCount = 0;
            var failCount = 0;
            var total = ImageItems.Count;

            // Images are processed one after another. A failure marks that item red and the loop
            // moves on, while cancellation ends the whole batch.
            for (int i = 0; i < ImageItems.Count; i++)
            {
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                var item = ImageItems[i];
                StatusText = string.Format("AIBatchImageResizer_Processing".Translate().IfEmptyUse("Processing {0} of {1}: {2}"), i + 1, total, item.FileName);

                try
                {
                    await ResizeSingleImageAsync(item, outputFolder, _cancellationTokenSource.Token);
                    successCount++;

                    // Update status to success
                    IOC.RunAtUI(() =>
                    {
                        item.StatusIcon = "\uE73E";
                        item.StatusColor = new SolidColorBrush(Colors.Green);
                    });
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the outer handler ends the batch, instead of it
                    // being counted as a failed image.
                    throw;
                }
                catch (Exception ex)
                {
                    failCount++;
                    customEvent.TrackError(ex);

                    IOC.RunAtUI(() =>
                    {
                        item.StatusIcon = "\uE783";
                        item.StatusColor = new SolidColorBrush(Colors.Red);
                    });
                }
            }

            // Example: 10 images with 2 unreadable files gives "8 resized successfully, 2 failed".
            StatusText = string.Format("AIBatchImageResizer_Complete".Translate().IfEmptyUse("Done! {0} resized successfully, {1} failed"), successCount, failCount);

            dict["Success"] = successCount.ToString();
            dict["Failed"] = failCount.ToString();

            // Show completion dialog
            IOC.RunAtUI(async () =>
            {
                // The dialog is started through IOC.RunAtUI and not awaited here, so the finally
                // block can run while it is still open.
                await WinUI3Helper.DisplayDialogAsync(
                    GetXamlRootCallback.Invoke(),
                    "AIBatchImageResizer_TaskCompleted".Translate().IfEmptyUse("Batch Resize Complete"),
                    string.Format("AIBatchImageResizer_CompleteSummary".Translate().IfEmptyUse("{0} images resized successfully. Output: {1}"), successCount, outputFolder));
            });
        }
        catch (OperationCanceledException)
        {
            // A cancelled run reports no counts; images already written keep their green marks.
            StatusText = "AIBatchImageResizer_Cancelled".Translate().IfEmptyUse("Operation cancelled");
            dict["Cancelled"] = "true";
        }
        catch (Exception ex)
        {
            // Errors reaching here come mainly from preparing the output folder; per-image errors
            // are absorbed by the inner catch.
            customEvent.TrackError(ex);
            StatusText = "Error: " + ex.Message;
            dict["Error"] = ex.Message;

            IOC.RunAtUI(async () =>
            {
                await WinUI3Helper.DisplayDialogAsync(
                    GetXamlRootCallback.Invoke(),
                    "AIBatchImageResizer_ErrorTitle".Translate().IfEmptyUse("Error"),
                    ex.Message);
            });
        }
        finally
        {
            // Runs on every exit path, so the progress bar stops and exactly one telemetry event
            // is sent per run.
            RelativeProgress?.Stop();
            customEvent.TrackEvent("AIBatchImageResizer_ResizeAll", dict);
        }
    }

    /// <summary>
    /// Re-plans the size from the current settings, then resizes to exactly that width and height
    /// with the Lanczos3 resampler. Aspect ratio is kept only as far as CalculateNewDimensions kept
    /// it.
    /// </summary>
    private async Task ResizeSingleImageAsync(BatchImageItem item, string outputFolder, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var image = await SixLabors.ImageSharp.Image.LoadAsync(item.FilePath, cancellationToken);

        // Calculate new dimensions
        CalculateNewDimensions(item);

        image.Mutate(x => x.Resize(Math.Max(1, item.NewWidth), Math.Max(1, item.NewHeight), KnownResamplers.Lanczos3)); // High quality resampling

        // Determine output format
        string outputExtension = GetOutputExtension(item.FileName);
        string outputFileName = System.IO.Path.GetFileNameWithoutExtension(item.FileName) + outputExtension;

        var outputFolderStorage = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(outputFolder);
        // GenerateUniqueName leaves an existing file of the same name untouched and writes under a
        // new name, so repeated runs into one folder never overwrite output.
        var destFile = await outputFolderStorage.CreateFileAsync(outputFileName, Windows.Storage.CreationCollisionOption.GenerateUniqueName);

        using var outputStream = await destFile.OpenStreamForWriteAsync();
        // The encoder is chosen from the output extension, so for the listed extensions the
        // written bytes match the file name.
        await image.SaveAsync(outputStream, GetEncoder(outputExtension), cancellationToken);
    }

    /// <summary>
    /// Example: with index 3 or higher, photo.TIF keeps ".tif"; with index 1 it becomes photo.png.
    /// </summary>
    private string GetOutputExtension(string originalFileName)
    {
        switch (SelectedFormatIndex)
        {
            case 0: return ".jpg";
            case 1: return ".png";
            case 2: return ".webp";
            default: return System.IO.Path.GetExtension(originalFileName).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Extensions outside the listed ones fall back to PNG data. JPEG is the only format with a
    /// setting: the quality value truncated to int, so 85.7 becomes 85.
    /// </summary>
    private IImageEncoder GetEncoder(string extension)
    {
        return extension.ToLowerInvariant() switch
        {
            ".png" => new PngEncoder(),
            ".jpg" or ".jpeg" => new JpegEncoder { Quality = (int)JpegQuality },
            ".bmp" => new BmpEncoder(),
            ".gif" => new GifEncoder(),
            ".tif" or ".tiff" => new TiffEncoder(),
            ".webp" => new WebpEncoder(),
            _ => new PngEncoder()
        };
    }

    /// <summary>
    /// Works from the stored original size rather than the previous result, so repeated calls with
    /// the same settings give the same answer. The final Max(1) keeps both sides at least one
    /// pixel: 1% of a 40-pixel side rounds to 0 and becomes 1.
    /// </summary>
    private void CalculateNewDimensions(BatchImageItem item)
    {
        int newWidth = item.OriginalWidth;
        int newHeight = item.OriginalHeight;

        if (IsPercentageMode)
        {
            // Example: 50% of 1920x1080 gives 960x540. Math.Round uses banker's rounding by
            // default, so 50% of 1001 is 500.5, which rounds to 500.
            double scale = ScalePercentage / 100.0;
            newWidth = (int)Math.Round(item.OriginalWidth * scale);
            newHeight = (int)Math.Round(item.OriginalHeight * scale);
        }
        else if (IsPixelMode)
        {
            newWidth = (int)TargetWidth;
            newHeight = (int)TargetHeight;

            // The target box acts as a bound: the side that would break the source ratio is
            // shrunk. A 3000x4000 source (ratio 0.75) into 800x600 (ratio 1.33) takes the first
            // branch and becomes 450x600. A 4000x3000 source into 800x800 takes the second branch
            // and becomes 800x600.
            if (MaintainAspectRatio && item.OriginalWidth > 0 && item.OriginalHeight > 0)
            {
                double ar = (double)item.OriginalWidth / item.OriginalHeight;
                // This is double division, so a zero TargetHeight gives infinity or NaN instead of
                // an exception. Either way the branches below yield 0, which the final Max(1)
                // turns into 1x1.
                double targetAr = TargetWidth / TargetHeight;

                if (targetAr > ar)
                {
                    newWidth = (int)Math.Round(newHeight * ar);
                }
                else
                {
                    newHeight = (int)Math.Round(newWidth / ar);
                }
            }
        }
        else if (IsMaxDimensionMode)
        {
            int maxDim = (int)MaxDimension;
            // Only shrinks: an image within the limit on both sides keeps its size. Otherwise the
            // longer side is scaled to exactly maxDim, so 4000x3000 with 1024 gives scale 0.256
            // and 1024x768.
            if (item.OriginalWidth > maxDim || item.OriginalHeight > maxDim)
            {
                double scale;
                // A square image takes the width branch; both branches give the same scale in that
                // case.
                if (item.OriginalWidth >= item.OriginalHeight)
                {
                    scale = (double)maxDim / item.OriginalWidth;
                }
                else
                {
                    scale = (double)maxDim / item.OriginalHeight;
                }
                newWidth = (int)Math.Round(item.OriginalWidth * scale);
                newHeight = (int)Math.Round(item.OriginalHeight * scale);
            }
        }

        item.NewWidth = Math.Max(1, newWidth);
        item.NewHeight = Math.Max(1, newHeight);
    }

    /// <summary>
    /// Called by every mode and value setter; loops over all ImageItems inside IOC.RunAtUI.
    /// </summary>
    private void UpdatePreviewDimensions()
    {
        IOC.RunAtUI(() =>
        {
            foreach (var item in ImageItems)
            {
                CalculateNewDimensions(item);
            }
        });
    }
}
