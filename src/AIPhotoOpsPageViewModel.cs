/*
 * Collects input pictures and an editing prompt, sends the picture paths and the prompt to the
 * PhotoOps service, and lets the user page through, save and copy the pictures it returns. Inputs
 * come from a file picker or a drop and pass through AddInputImages, which filters them by
 * extension, existence and duplicates. ProcessAsync replaces the output list only on a successful,
 * non-empty result. It then resets the index to zero and raises the derived flags before
 * ShowCurrentOutput decodes the current picture's bytes into CurrentOutputImageSource. Saving
 * writes the stored bytes, while copying reads the output's file from disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using WhisperUI.Services;

namespace WhisperUI;

/// <summary>
/// AI PhotoOps: input pictures plus an editing prompt go to the PhotoOps service; its output
/// pictures are browsed one at a time and can be saved or copied.
/// </summary>
[Singleton]
public class AIPhotoOpsPageViewModel : ViewModelBase
{
    /// <summary>
    /// Serves both as the file picker's type filter and as the AddInputImages filter; entries are
    /// lowercase because AddInputImages lowercases the extension it compares.
    /// </summary>
    static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };

    private readonly ICustomEvent customEvent;
    private readonly IAIPhotoOpsService photoOpsService;
    /// <summary>
    /// A new source is created for each run in ProcessAsync and is cancelled only by CancelCommand;
    /// it is null until the first run.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Only ever replaced, not edited in place; after a run it is the list taken from the service
    /// result. Every derived output property reads it, so each replacement must be followed by
    /// RaiseOutputsChanged.
    /// </summary>
    private List<PhotoOpsOutputFile> _outputFiles = new();

    public Func<Microsoft.UI.Xaml.XamlRoot>? GetXamlRootCallback;
    public IRelativeProgressBar? RelativeProgress { get; set; }

    public SimpleCommand ProcessCommand;
    public SimpleCommand CancelCommand;
    public SimpleCommand LoadImagesCommand;
    public SimpleCommand RemoveSelectedInputCommand;
    public SimpleCommand ClearInputsCommand;
    public SimpleCommand PreviousOutputCommand;
    public SimpleCommand NextOutputCommand;
    public SimpleCommand SaveImageCommand;
    public SimpleCommand SaveAllImagesCommand;
    public SimpleCommand CopyImageCommand;
    public SimpleCommand ResetCommand;

    public ObservableCollection<InputImageItem> InputImages { get; } = new();

    public bool HasInputImages => InputImages.Count > 0;

    private InputImageItem? _selectedInputImage;
    public InputImageItem? SelectedInputImage
    {
        get => _selectedInputImage;
        set
        {
            // HasSelectedInput is computed from this property, so it is raised by hand after each
            // assignment.
            Set(nameof(SelectedInputImage), ref _selectedInputImage, value);
            RaisePropertyChanged(nameof(HasSelectedInput));
        }
    }

    public bool HasSelectedInput => SelectedInputImage != null;

    private string? _userPrompt;
    public string? UserPrompt
    {
        get => _userPrompt;
        set => Set(nameof(UserPrompt), ref _userPrompt, value);
    }

    private string _statusText = Extension.Translate("AIPhotoOps_Ready").IfEmptyUse("Ready");
    public string StatusText
    {
        get => _statusText;
        set => Set(nameof(StatusText), ref _statusText, value);
    }

    /// <summary>
    /// The outputs of the last successful run, in the order the service returned them.
    /// </summary>
    public IReadOnlyList<PhotoOpsOutputFile> OutputFiles => _outputFiles;

    private int _currentOutputIndex;
    public int CurrentOutputIndex
    {
        get => _currentOutputIndex;
        set
        {
            Set(nameof(CurrentOutputIndex), ref _currentOutputIndex, value);
            // These three are computed from the index, so each move re-notifies them; a change in
            // list count still needs RaiseOutputsChanged.
            RaisePropertyChanged(nameof(CanGoPrevious), nameof(CanGoNext), nameof(OutputIndexDisplay));
        }
    }

    /// <summary>
    /// Null when the index is outside the list, such as index 0 on an empty list after a reset.
    /// </summary>
    public PhotoOpsOutputFile? CurrentOutputFile =>
        CurrentOutputIndex >= 0 && CurrentOutputIndex < _outputFiles.Count ? _outputFiles[CurrentOutputIndex] : null;

    private BitmapImage? _currentOutputImageSource;
    public BitmapImage? CurrentOutputImageSource
    {
        get => _currentOutputImageSource;
        set => Set(nameof(CurrentOutputImageSource), ref _currentOutputImageSource, value);
    }

    public bool HasOutputImage => _outputFiles.Count > 0;
    public bool HasMultipleOutputs => _outputFiles.Count > 1;
    public bool ShowPlaceholder => !HasOutputImage && !IsBusy;
    public bool CanGoPrevious => CurrentOutputIndex > 0;
    /// <summary>
    /// With three outputs, index 2 gives 2 &lt; 2, which is false, so the last picture stops
    /// forward navigation; with no outputs, 0 &lt; -1 is false too.
    /// </summary>
    public bool CanGoNext => CurrentOutputIndex < _outputFiles.Count - 1;
    /// <summary>
    /// One-based: index 1 of three outputs reads "2 / 3". Empty when there are no outputs.
    /// </summary>
    public string OutputIndexDisplay => HasOutputImage ? $"{CurrentOutputIndex + 1} / {_outputFiles.Count}" : string.Empty;

    public AIPhotoOpsPageViewModel(ICustomEvent customEvent, IAIPhotoOpsService photoOpsService)
    {
        this.customEvent = customEvent;
        this.photoOpsService = photoOpsService;
        UseLocalDispather = true;

        // HasInputImages is derived from the count, so every add, remove or clear re-notifies it.
        InputImages.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(HasInputImages));
        // ShowPlaceholder reads IsBusy, so it is re-raised whenever an IsBusy change is announced;
        // this hides the placeholder during a run.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IsBusy))
                RaisePropertyChanged(nameof(ShowPlaceholder));
        };

        InitCommands();
    }

    private void InitCommands()
    {
        ProcessCommand = new SimpleCommand(async (_) =>
        {
            using (customEvent.StartOp(nameof(AIPhotoOpsPageViewModel) + "_" + nameof(ProcessCommand)))
            {
                // A click during a busy run returns at once instead of starting a second service
                // call.
                if (IsBusy)
                    return;

                // Both at least one input and a non-blank prompt are needed; otherwise a dialog
                // explains the problem and nothing is sent.
                if (!HasInputImages || string.IsNullOrWhiteSpace(UserPrompt))
                {
                    await WinUI3Helper.DisplayDialogAsync(
                        GetXamlRootCallback?.Invoke(),
                        Extension.Translate("AIPhotoOps_ErrorTitle").IfEmptyUse("Error"),
                        Extension.Translate("AIPhotoOps_NeedImageAndPrompt").IfEmptyUse("Add at least one image and enter a prompt."));
                    return;
                }

                await ProcessAsync();
            }
        });

        CancelCommand = new SimpleCommand((_) =>
        {
            // This only signals the current run's token; ProcessAsync picks the final status after
            // the service returns. The progress bar stops right away instead of waiting for that
            // return.
            _cancellationTokenSource?.Cancel();
            RelativeProgress?.Stop();
        });

        LoadImagesCommand = new SimpleCommand(async (_) =>
        {
            using (customEvent.StartOp(nameof(AIPhotoOpsPageViewModel) + "_" + nameof(LoadImagesCommand)))
            {
                try
                {
                    var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
                    foreach (var extension in ImageExtensions)
                        picker.FileTypeFilter.Add(extension);
                    GlobalApp.Initialize(picker);

                    var files = await picker.PickMultipleFilesAsync();
                    // Picked paths still pass through AddInputImages, which drops missing files
                    // and duplicates.
                    if (files != null)
                        AddInputImages(files.Select(f => f.Path));
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback?.Invoke(), Extension.Translate("AIPhotoOps_ErrorTitle").IfEmptyUse("Error"), ex.Message);
                }
            }
        });

        RemoveSelectedInputCommand = new SimpleCommand((_) =>
        {
            if (SelectedInputImage != null)
            {
                InputImages.Remove(SelectedInputImage);
                SelectedInputImage = null;
            }
        });

        ClearInputsCommand = new SimpleCommand((_) =>
        {
            InputImages.Clear();
            SelectedInputImage = null;
        });

        PreviousOutputCommand = new SimpleCommand((_) =>
        {
            // The guard keeps the index inside the list; ShowCurrentOutput then decodes the
            // picture at the new index.
            if (CanGoPrevious)
            {
                CurrentOutputIndex--;
                ShowCurrentOutput();
            }
        });

        NextOutputCommand = new SimpleCommand((_) =>
        {
            if (CanGoNext)
            {
                CurrentOutputIndex++;
                ShowCurrentOutput();
            }
        });

        SaveImageCommand = new SimpleCommand(async (_) =>
        {
            using (customEvent.StartOp(nameof(AIPhotoOpsPageViewModel) + "_" + nameof(SaveImageCommand)))
            {
                var output = CurrentOutputFile;
                if (output == null)
                    return;

                try
                {
                    // The offered file type matches the output's own extension, or .png when the
                    // name has none. For "edit_1.jpg" the dialog offers ".jpg" and suggests
                    // "edit_1".
                    var extension = Path.GetExtension(output.FileName).IfEmptyUse(".png");
                    var savePicker = new FileSavePicker { SuggestedFileName = Path.GetFileNameWithoutExtension(output.FileName) };
                    savePicker.FileTypeChoices.Add("Image", new List<string> { extension });
                    GlobalApp.Initialize(savePicker);

                    var file = await savePicker.PickSaveFileAsync();
                    if (file != null)
                    {
                        // Writes the bytes held in memory rather than reading FilePath, and
                        // replaces an existing file of that name.
                        await File.WriteAllBytesAsync(file.Path, output.Bytes);
                        StatusText = Extension.Translate("AIPhotoOps_ImageSaved").IfEmptyUse("Image saved");
                    }
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback?.Invoke(), Extension.Translate("AIPhotoOps_ErrorTitle").IfEmptyUse("Error"), ex.Message);
                }
            }
        });

        SaveAllImagesCommand = new SimpleCommand(async (_) =>
        {
            using (customEvent.StartOp(nameof(AIPhotoOpsPageViewModel) + "_" + nameof(SaveAllImagesCommand)))
            {
                if (!HasOutputImage)
                    return;

                try
                {
                    var folderPicker = new FolderPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
                    folderPicker.FileTypeFilter.Add("*");
                    GlobalApp.Initialize(folderPicker);

                    var folder = await folderPicker.PickSingleFolderAsync();
                    if (folder != null)
                    {
                        await SaveAllOutputsAsync(folder.Path);
                        // Uses the translated text when present, otherwise a count; three outputs
                        // give "3 images saved".
                        StatusText = Extension.Translate("AIPhotoOps_ImagesSaved").IfEmptyUse($"{_outputFiles.Count} images saved");
                    }
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback?.Invoke(), Extension.Translate("AIPhotoOps_ErrorTitle").IfEmptyUse("Error"), ex.Message);
                }
            }
        });

        CopyImageCommand = new SimpleCommand(async (_) =>
        {
            using (customEvent.StartOp(nameof(AIPhotoOpsPageViewModel) + "_" + nameof(CopyImageCommand)))
            {
                var output = CurrentOutputFile;
                // Copying needs the output's file on disk, unlike saving, which uses the in-memory
                // bytes; a missing file makes the command do nothing.
                if (output == null || !File.Exists(output.FilePath))
                    return;

                try
                {
                    var storageFile = await StorageFile.GetFileFromPathAsync(output.FilePath);
                    var dataPackage = new DataPackage();
                    dataPackage.SetBitmap(Windows.Storage.Streams.RandomAccessStreamReference.CreateFromFile(storageFile));
                    Clipboard.SetContent(dataPackage);
                    StatusText = Extension.Translate("AIPhotoOps_Copied").IfEmptyUse("Image copied");
                }
                catch (Exception ex)
                {
                    // Copy failures are only tracked; unlike the other commands, no dialog is
                    // shown.
                    customEvent.TrackError(ex);
                }
            }
        });

        ResetCommand = new SimpleCommand((_) =>
        {
            // A fresh list is assigned rather than calling Clear, so the list received from the
            // service result is not emptied. The index returns to 0, and the raised flags bring
            // the placeholder back.
            _outputFiles = new List<PhotoOpsOutputFile>();
            CurrentOutputImageSource = null;
            CurrentOutputIndex = 0;
            RaiseOutputsChanged();
            StatusText = Extension.Translate("AIPhotoOps_Ready").IfEmptyUse("Ready");
        });
    }

    /// <summary>
    /// Adds the pictures among the paths (by extension) that aren't listed yet.
    /// </summary>
    public void AddInputImages(IEnumerable<string> paths)
    {
        // A path is skipped when its lowercased extension is not in ImageExtensions, when the file
        // is missing, or when the same path, compared without regard to case, is already listed;
        // "Photo.PNG" counts as a duplicate of "photo.png".
        foreach (var path in paths)
        {
            if (!ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()) || !File.Exists(path))
                continue;
            if (InputImages.Any(i => string.Equals(i.FilePath, path, StringComparison.OrdinalIgnoreCase)))
                continue;

            var item = new InputImageItem { FilePath = path, FileName = Path.GetFileName(path) };
            InputImages.Add(item);
            // The thumbnail is assigned through IOC.RunAtUI rather than inside this loop, after
            // the item is already in the list.
            IOC.RunAtUI(() => item.Thumbnail = new BitmapImage(new Uri(path)));
        }
        StatusText = $"{InputImages.Count} image(s) loaded";
    }

    /// <summary>
    /// Takes the pictures among the files dropped on the page.
    /// </summary>
    public async Task HandleDropAsync(DataPackageView dataView)
    {
        // Drops that carry no storage items are ignored, and OfType<StorageFile> leaves out any
        // folders among the items.
        if (!dataView.Contains(StandardDataFormats.StorageItems))
            return;

        var items = await dataView.GetStorageItemsAsync();
        AddInputImages(items.OfType<StorageFile>().Select(f => f.Path));
    }

    /// <summary>
    /// Writes every output into the folder under its own name.
    /// </summary>
    public async Task SaveAllOutputsAsync(string folderPath)
    {
        // Files are written one by one. A failure stops the loop, leaving earlier files written,
        // and the exception reaches the caller; existing files with the same name are overwritten.
        foreach (var output in _outputFiles)
            await File.WriteAllBytesAsync(Path.Combine(folderPath, output.FileName), output.Bytes);
    }

    private async Task ProcessAsync()
    {
        // The busy scope spans the whole run and is disposed on exit, even when the service call
        // throws.
        using var busy = MakeBusy();
        try
        {
            RelativeProgress?.Start();
            StatusText = Extension.Translate("AIPhotoOps_Processing").IfEmptyUse("Processing...");
            _cancellationTokenSource = new CancellationTokenSource();

            // The paths are copied into a new list, so later edits to InputImages don't change
            // what this call received.
            var result = await photoOpsService.ProcessImagesAsync(
                InputImages.Select(i => i.FilePath).ToList(),
                UserPrompt,
                null,
                _cancellationTokenSource.Token);

            // Only a successful result with at least one picture replaces the outputs; any other
            // outcome keeps the previous outputs on display.
            if (result.Success && result.OutputFiles.Count > 0)
            {
                _outputFiles = result.OutputFiles;
                // The index must point into the new list before RaiseOutputsChanged and
                // ShowCurrentOutput read it.
                CurrentOutputIndex = 0;
                RaiseOutputsChanged();
                ShowCurrentOutput();
                StatusText = result.Message;
            }
            else if (_cancellationTokenSource.IsCancellationRequested)
            {
                // Tested only after the success branch, so a cancel that arrives after a
                // successful result is ignored, while a cancelled failure is reported as cancelled
                // rather than as an error.
                StatusText = Extension.Translate("AIPhotoOps_Cancelled").IfEmptyUse("Processing cancelled");
            }
            else
            {
                // A success with zero outputs is reported as "no output images", and a failure
                // shows the service's message. The dialog reads StatusText when its callback runs.
                StatusText = "Error: " + (result.Success ? "no output images" : result.Message);
                IOC.RunAtUI(async () =>
                {
                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback?.Invoke(), Extension.Translate("AIPhotoOps_ErrorTitle").IfEmptyUse("Error"), StatusText);
                });
            }
        }
        finally
        {
            // The progress bar stops however the run ends; exceptions themselves are not caught
            // here.
            RelativeProgress?.Stop();
        }
    }

    private void RaiseOutputsChanged()
    {
        // Raises every flag computed from the list or its count. This is needed after each
        // replacement of _outputFiles, because none of these flags is a stored field.
        RaisePropertyChanged(nameof(OutputFiles), nameof(HasOutputImage), nameof(HasMultipleOutputs), nameof(ShowPlaceholder),
            nameof(CanGoPrevious), nameof(CanGoNext), nameof(OutputIndexDisplay));
    }

    private void ShowCurrentOutput()
    {
        var output = CurrentOutputFile;
        if (output == null)
            return;

        // The output is captured before the callback, so decoding uses the picture chosen now even
        // if the index moves first. The stream stays open until SetSourceAsync completes, because
        // the using statement sits inside the async callback.
        IOC.RunAtUI(async () =>
        {
            var bitmapImage = new BitmapImage();
            using var stream = new MemoryStream(output.Bytes);
            await bitmapImage.SetSourceAsync(stream.AsRandomAccessStream());
            CurrentOutputImageSource = bitmapImage;
        });
    }
}
