using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Humanizer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using bosxixi.Toolkit14;

namespace WhisperUI;

/// <summary>
/// AI Tiny Banana - image generation
/// </summary>
[Singleton]
public class AITinyBananaPageViewModel : ViewModelBase
{
    /// <summary>
    /// API endpoint for AI image generation
    /// </summary>
    private static string API_ENDPOINT => AppGlobalSettings.AIImageServiceUrl.TrimEnd('/') + "/api/AIImage/Generate";

    /// <summary>
    /// Default timeout in seconds
    /// </summary>
    private const int DEFAULT_TIMEOUT_SECONDS = 600;

    /// <summary>
    /// Receives a StartOp scope around every command, TrackError for caught exceptions and one
    /// TrackEvent summary at the end of each generation.
    /// </summary>
    private readonly ICustomEvent customEvent;
    /// <summary>
    /// Replaced with a new source at the start of each generation and left assigned afterwards;
    /// CancelCommand cancels whichever source is current, and before the first generation it is
    /// null, so cancel only stops the progress bar.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource = null;

    /// <summary>
    /// Stored generated image bytes for saving/copying
    /// </summary>
    protected byte[]? _generatedImageBytes = null;

    /// <summary>
    /// Callback function to get XamlRoot from the current view
    /// </summary>
    public Func<Microsoft.UI.Xaml.XamlRoot>? GetXamlRootCallback;

    /// <summary>
    /// Progress bar for relative progress display
    /// </summary>
    public IRelativeProgressBar? RelativeProgress { get; set; }

    #region Commands

    /// <summary>
    /// Generate image command
    /// </summary>
    public XamlCommand<string> GenerateCommand;

    /// <summary>
    /// Cancel generation command
    /// </summary>
    public SimpleCommand CancelCommand;

    /// <summary>
    /// Save generated image command
    /// </summary>
    public SimpleCommand SaveImageCommand;

    /// <summary>
    /// Copy image to clipboard command
    /// </summary>
    public SimpleCommand CopyImageCommand;

    /// <summary>
    /// Reset/clear all command
    /// </summary>
    public SimpleCommand ResetCommand;

    /// <summary>
    /// Browse input image command
    /// </summary>
    public SimpleCommand BrowseInputImageCommand;

    /// <summary>
    /// Clear input image command
    /// </summary>
    public SimpleCommand ClearInputImageCommand;

    #endregion

    /// <summary>
    /// Prompt text input
    /// </summary>
    private string? _promptText;
    /// <summary>
    /// PromptText is in GenerateCommand's watched property list, so each change re-evaluates
    /// whether the command can run.
    /// </summary>
    public string? PromptText
    {
        get => _promptText;
        set => Set(nameof(PromptText), ref _promptText, value);
    }

    /// <summary>
    /// Generated image source
    /// </summary>
    private BitmapImage? _generatedImageSource;
    public BitmapImage? GeneratedImageSource
    {
        get => _generatedImageSource;
        set
        {
            // HasGeneratedImage and ShowPlaceholder are computed from this value, so they are
            // raised here by hand; without these calls the result and placeholder areas would not
            // refresh when a picture arrives or Reset clears it.
            Set(nameof(GeneratedImageSource), ref _generatedImageSource, value);
            RaisePropertyChanged(nameof(HasGeneratedImage));
            RaisePropertyChanged(nameof(ShowPlaceholder));
        }
    }

    /// <summary>
    /// Has generated image (for binding)
    /// </summary>
    public bool HasGeneratedImage => GeneratedImageSource != null && !IsBusy;

    /// <summary>
    /// Show placeholder (for binding)
    /// </summary>
    public bool ShowPlaceholder => GeneratedImageSource == null && !IsBusy;

    /// <summary>
    /// Session ID for this bucket
    /// </summary>
    private string? _sessionId;
    /// <summary>
    /// Set to a new GUID at construction, in LoadAsync and on Reset; GenerateImageAsync puts it in
    /// the request body and in the cache and metadata keys, so one value links everything sent
    /// within a session.
    /// </summary>
    public string? SessionId
    {
        get => _sessionId;
        set => Set(nameof(SessionId), ref _sessionId, value);
    }

    /// <summary>
    /// Status text
    /// </summary>
    private string _statusText = Extension.Translate("AITinyBanana_Ready").IfEmptyUse("Ready");
    public string StatusText
    {
        get => _statusText;
        set => Set(nameof(StatusText), ref _statusText, value);
    }

    /// <summary>
    /// Input image path (optional)
    /// </summary>
    private string? _inputImagePath;
    public string? InputImagePath
    {
        get => _inputImagePath;
        set
        {
            // HasInputImage and InputImageDisplayName derive from this path, so both are raised
            // whenever it changes.
            Set(nameof(InputImagePath), ref _inputImagePath, value);
            RaisePropertyChanged(nameof(HasInputImage));
            RaisePropertyChanged(nameof(InputImageDisplayName));
        }
    }

    /// <summary>
    /// Input image source for UI binding
    /// </summary>
    private BitmapImage? _inputImageSource;
    public BitmapImage? InputImageSource
    {
        get => _inputImageSource;
        set => Set(nameof(InputImageSource), ref _inputImageSource, value);
    }

    /// <summary>
    /// Has input image (for binding)
    /// </summary>
    public bool HasInputImage => !string.IsNullOrEmpty(InputImagePath) && File.Exists(InputImagePath);

    /// <summary>
    /// Input image display name (for binding)
    /// </summary>
    public string InputImageDisplayName
    {
        get
        {
            // HasInputImage checks File.Exists on every read, so a file deleted after it was
            // picked is shown as no input image and is not uploaded.
            if (!HasInputImage)
                return Extension.Translate("AITinyBanana_NoInputImage").IfEmptyUse("No input image (optional)");

            // Shows only the file name, e.g. a path ending in Pictures\cat.png displays as
            // cat.png.
            return Path.GetFileName(InputImagePath);
        }
    }

    public AITinyBananaPageViewModel(ICustomEvent customEvent)
    {
        // Stored before InitCommands runs because every command body calls StartOp on it.
        this.customEvent = customEvent;
        UseLocalDispather = true;
        
        // Generate a unique session ID on creation
        SessionId = Guid.NewGuid().ToString();
        
        InitCommands();
    }

    /// <summary>
    /// Builds all seven commands as closures over this instance; they share _generatedImageBytes,
    /// _cancellationTokenSource and the input image properties instead of taking their data as
    /// parameters.
    /// </summary>
    private void InitCommands()
    {
        // Generate image command
        GenerateCommand = new XamlCommand<string>(
            async (prompt) =>
            {
                using (customEvent.StartOp("AITinyBananaPageViewModel_GenerateCommand"))
                {
                    // The same command works as a toggle: while a generation runs it cancels
                    // instead of starting a second one, which is why its can-execute stays true
                    // while IsBusy even with a blank prompt.
                    if (IsBusy)
                    {
                        // Cancel the current generation
                        CancelCommand?.Execute(null);
                    }
                    else
                    {
                        // The command parameter is ignored; PromptText is checked here and passed
                        // on to GenerateImageAsync.
                        if (string.IsNullOrWhiteSpace(PromptText))
                        {
                            // GetXamlRootCallback must be assigned by the view before any dialog
                            // can open; the null-forgiving call throws if it is still null.
                            await WinUI3Helper.DisplayDialogAsync(
                                GetXamlRootCallback!(),
                                Extension.Translate("AITinyBanana_ErrorTitle"),
                                Extension.Translate("AITinyBanana_EmptyPrompt"),
                                null,
                                null,
                                null
                            );
                            return;
                        }
                        
                        // Awaited so the StartOp scope spans the whole generation, including its
                        // upload and request.
                        await GenerateImageAsync(PromptText);
                    }
                }
            },
            this,
            new string[] { nameof(PromptText), nameof(IsBusy) },
            new Func<object, bool>[] { (_) => !string.IsNullOrWhiteSpace(PromptText) || IsBusy }
        );

        // Cancel command
        CancelCommand = new SimpleCommand(
            (_) =>
            {
                // Cancelling makes the pending file read or POST in GenerateImageAsync throw
                // OperationCanceledException, which is reported there as a cancellation; the
                // progress bar is stopped here at once and again in that method's finally block.
                _cancellationTokenSource?.Cancel();
                RelativeProgress?.Stop();
            }
        );

        // Save image command
        SaveImageCommand = new SimpleCommand(
            async (_) =>
            {
                using (customEvent.StartOp("AITinyBananaPageViewModel_SaveImageCommand"))
                {
                    // The bytes are set only after a successful image response, so save does
                    // nothing before the first result or after Reset.
                    if (_generatedImageBytes == null || _generatedImageBytes.Length == 0)
                        return;

                    try
                    {
                        // The suggested name uses local time to the second, so two saves within
                        // the same second suggest the same name.
                        var savePicker = new FileSavePicker
                        {
                            SuggestedFileName = $"AITinyBanana_{DateTime.Now:yyyyMMdd_HHmmss}.png"
                        };
                        savePicker.FileTypeChoices.Add("PNG Image", new List<string> { ".png" });
                        GlobalApp.Initialize(savePicker);

                        // A null result means the user dismissed the picker; nothing is written
                        // and no dialog appears.
                        var file = await savePicker.PickSaveFileAsync();
                        if (file != null)
                        {
                            // Writes the bytes exactly as they were received from the service,
                            // with no conversion.
                            await File.WriteAllBytesAsync(file.Path, _generatedImageBytes);
                            
                            StatusText = Extension.Translate("AITinyBanana_ImageSaved").IfEmptyUse("Image saved successfully");
                            
                            await WinUI3Helper.DisplayDialogAsync(
                                GetXamlRootCallback!(),
                                Extension.Translate("AITinyBanana_TaskCompleted"),
                                file.Name,
                                null,
                                null,
                                null
                            );
                        }
                    }
                    catch (Exception ex)
                    {
                        // Picker or write failures are tracked and their message is shown in an
                        // error dialog.
                        customEvent.TrackError(ex);
                        await WinUI3Helper.DisplayDialogAsync(
                            GetXamlRootCallback!(),
                            Extension.Translate("AITinyBanana_ErrorTitle"),
                            ex.Message,
                            null,
                            null,
                            null
                        );
                    }
                }
            }
        );

        // Copy image to clipboard command
        CopyImageCommand = new SimpleCommand(
            async (_) =>
            {
                using (customEvent.StartOp("AITinyBananaPageViewModel_CopyImageCommand"))
                {
                    if (_generatedImageBytes == null || _generatedImageBytes.Length == 0)
                        return;

                    try
                    {
                        // Save to temp file first as clipboard requires a file or stream
                        var tempFolder = Path.GetTempPath();
                        // A new GUID for each copy gives every copy its own temp file, so an
                        // earlier one is never overwritten.
                        var tempFile = Path.Combine(tempFolder, $"AITinyBanana_{Guid.NewGuid()}.png");
                        await File.WriteAllBytesAsync(tempFile, _generatedImageBytes);

                        var storageFile = await StorageFile.GetFileFromPathAsync(tempFile);
                        var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
                        // The clipboard gets a stream reference to the temp file rather than the
                        // bytes themselves.
                        dataPackage.SetBitmap(Windows.Storage.Streams.RandomAccessStreamReference.CreateFromFile(storageFile));
                        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
                        
                        await WinUI3Helper.DisplayDialogAsync(
                            GetXamlRootCallback!(),
                            Extension.Translate("AITinyBanana_TaskCompleted"),
                            Extension.Translate("AITinyBanana_Copied"),
                            null,
                            null,
                            null
                        );
                    }
                    catch (Exception ex)
                    {
                        // Copy failures are only tracked; unlike save and browse, no error dialog
                        // is shown.
                        customEvent.TrackError(ex);
                    }
                }
            }
        );

        // Reset command
        ResetCommand = new SimpleCommand(
            (_) =>
            {
                using (customEvent.StartOp("AITinyBananaPageViewModel_ResetCommand"))
                {
                    // Clearing the prompt also disables GenerateCommand through its can-execute,
                    // and dropping the image bytes turns save and copy into no-ops.
                    PromptText = string.Empty;
                    GeneratedImageSource = null;
                    _generatedImageBytes = null;
                    InputImagePath = null;
                    InputImageSource = null;
                    
                    // Generate a new session ID for fresh start
                    SessionId = Guid.NewGuid().ToString();
                    StatusText = Extension.Translate("AITinyBanana_Ready").IfEmptyUse("Ready");
                }
            }
        );

        // Browse input image command
        BrowseInputImageCommand = new SimpleCommand(
            async (_) =>
            {
                using (customEvent.StartOp("AITinyBananaPageViewModel_BrowseInputImageCommand"))
                {
                    try
                    {
                        var openPicker = new FileOpenPicker
                        {
                            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
                            FileTypeFilter = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" }
                        };
                        GlobalApp.Initialize(openPicker);

                        var file = await openPicker.PickSingleFileAsync();
                        if (file != null)
                        {
                            // The path is set before the preview loads, so HasInputImage and the
                            // display name update at once while the thumbnail follows later.
                            InputImagePath = file.Path;
                            
                            // Load preview image
                            IOC.RunAtUI(async () =>
                            {
                                // Created inside the RunAtUI callback because a BitmapImage is a
                                // UI object; the callback is not awaited, so the status text below
                                // can change before the preview appears.
                                var bitmapImage = new BitmapImage();
                                using var stream = await file.OpenAsync(FileAccessMode.Read);
                                await bitmapImage.SetSourceAsync(stream);
                                InputImageSource = bitmapImage;
                            });
                            
                            StatusText = Extension.Translate("AITinyBanana_InputImageLoaded").IfEmptyUse("Input image loaded");
                        }
                    }
                    catch (Exception ex)
                    {
                        customEvent.TrackError(ex);
                        await WinUI3Helper.DisplayDialogAsync(
                            GetXamlRootCallback!(),
                            Extension.Translate("AITinyBanana_ErrorTitle"),
                            ex.Message,
                            null,
                            null,
                            null
                        );
                    }
                }
            }
        );

        // Clear input image command
        ClearInputImageCommand = new SimpleCommand(
            (_) =>
            {
                using (customEvent.StartOp("AITinyBananaPageViewModel_ClearInputImageCommand"))
                {
                    // Only the reference image is cleared; the prompt, result and session stay,
                    // unlike with Reset.
                    InputImagePath = null;
                    InputImageSource = null;
                    StatusText = Extension.Translate("AITinyBanana_InputImageCleared").IfEmptyUse("Input image cleared");
                }
            }
        );
    }

    /// <summary>
    /// Load initial data
    /// </summary>
    public override async Task LoadAsync()
    {
        // Each load replaces the SessionId set by the constructor, so coming back to the page
        // starts a new session.
        using (MakeBusy())
        {
            try
            {
                // Start a new session
                SessionId = Guid.NewGuid().ToString();
                
                StatusText = Extension.Translate("AITinyBanana_Ready").IfEmptyUse("Ready");
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
            }
        }
    }

    /// <summary>
    /// The body of the generation request: the prompt and the session the reference image was
    /// uploaded under.
    /// </summary>
    protected virtual object CreateRequestData(string prompt) => new
    {
        Prompt = prompt,
        SessionId = SessionId
    };

    /// <summary>
    /// Generate image using the image generation API
    /// </summary>
    private async Task GenerateImageAsync(string prompt)
    {
        // Collects the properties sent with the single TrackEvent in finally; later steps add keys
        // for the input image, success, cancellation or error. For example, a cancelled run with
        // no reference image holds Prompt, SessionId, HasInputImage=False and Cancelled=true.
        Dictionary<string, string> dict = new Dictionary<string, string>()
        {
            ["Prompt"] = prompt,
            ["SessionId"] = SessionId!,
            ["HasInputImage"] = HasInputImage.ToString()
        };

        // The using declaration keeps the busy scope until the method returns, after the finally
        // block has stopped the progress bar and tracked the event.
        using var busy = MakeBusy();
        try
        {
            RelativeProgress?.Start();
            StatusText = Extension.Translate("AITinyBanana_Generating").IfEmptyUse("Generating image...");
            // CancelCommand reads this field, so it is assigned before any awaited step; the token
            // fetch below is not given the token, so a cancel during it only takes effect at the
            // file read or the POST.
            _cancellationTokenSource = new CancellationTokenSource();
            
            // Generate IxreVik API token
            var apiToken = await Services.IxreVikApiTokenService.GetApiTokenAsync();
            // A null or empty token stops the run through the general catch, which shows the
            // message in a dialog.
            if (string.IsNullOrEmpty(apiToken))
            {
                throw new InvalidOperationException("Failed to obtain API token");
            }
            
            // Handle input image if present
            string? inputImageCacheKey = null;
            // The reference image is not part of the POST body; it is stored under a key
            // containing SessionId, and a metadata entry keyed by SessionId lists it, so SessionId
            // is the only value shared with the request.
            if (HasInputImage)
            {
                StatusText = Extension.Translate("AITinyBanana_UploadingInputImage").IfEmptyUse("Uploading input image...");
                
                // Create cache instance
                var cache = new GCPGlobalCache();
                
                // Create finder instance for metadata storage
                var finder = MoviesFinder.FinderServiceX.Create("", 0);
                
                // Step 1: Upload input image file to GCP cache
                var imageBytes = await File.ReadAllBytesAsync(InputImagePath!, _cancellationTokenSource.Token);
                
                // Generate unique cache key with IXREVIK_ prefix for GCP tracking
                inputImageCacheKey = $"IXREVIK_AITinyBanana_FILE_{SessionId}_{Guid.NewGuid():N}";
                
                // Save file to GCP cache (1 day TTL)
                await cache.SetValueAsync(inputImageCacheKey, imageBytes, TimeSpan.FromDays(1));
                
                // Step 2: Save cache key mapping to GCP finder storage
                var keyMapping = new { Files = new[] { new { Key = inputImageCacheKey, OriginalName = Path.GetFileName(InputImagePath) } } };
                // This key has no GUID, so a second upload within the same session overwrites the
                // previous mapping, while each image gets its own unique cache key.
                var metadataKey = $"IXREVIK_AITinyBanana_MetadataINPUT_{SessionId}";
                await finder.SetValueAsync(metadataKey, keyMapping.ToJSONString());
                
                // Add metadata to event tracking
                dict["InputImageCacheKey"] = inputImageCacheKey;
                dict["InputImageFileName"] = Path.GetFileName(InputImagePath);
                // Size in bytes, e.g. a 2 MiB file records 2097152.
                dict["InputImageSize"] = imageBytes.Length.ToString();
                
                // Status returns to generating once the upload and metadata write are done.
                StatusText = Extension.Translate("AITinyBanana_Generating").IfEmptyUse("Generating image...");
            }
            
            // A new client for each request, disposed when the method ends; its 600 second timeout
            // matches the timeoutSeconds query value, and reaching it raises a
            // TaskCanceledException that the OperationCanceledException handler reports as a
            // cancellation.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SECONDS);
            // The token from the service above is sent as a bearer credential.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiToken);
            
            // Build the REST API request as JSON
            var requestData = CreateRequestData(prompt);
            
            var content = new StringContent(requestData.ToJSONString(), Encoding.UTF8, "application/json");
            
            // The token passed here lets CancelCommand abort the request while it waits for the
            // response.
            var response = await httpClient.PostAsync(
                $"{API_ENDPOINT}?timeoutSeconds={DEFAULT_TIMEOUT_SECONDS}", 
                content, 
                _cancellationTokenSource.Token
            );
            
            // A non-success status becomes an exception that carries the status and body text, so
            // it follows the same error path as a network failure.
            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();
                throw new Exception($"API returned {response.StatusCode}: {error}");
            }
            
            // MediaType leaves out parameters such as charset; a missing Content-Type gives null,
            // and the == true comparison below then treats the response as not an image.
            var contentType = response.Content.Headers.ContentType?.MediaType;
            
            // Handle image/png response directly
            if (contentType?.StartsWith("image/") == true)
            {
                // The bytes are stored for save and copy before decoding starts, so they are set
                // even while the picture is still being built.
                _generatedImageBytes = await response.Content.ReadAsByteArrayAsync();
                
                // Convert to BitmapImage and display
                IOC.RunAtUI(async () =>
                {
                    // Decoding happens in a RunAtUI callback that is not awaited, so the success
                    // status and telemetry below are set before GeneratedImageSource is assigned.
                    var bitmapImage = new BitmapImage();
                    using var stream = new MemoryStream(_generatedImageBytes);
                    await bitmapImage.SetSourceAsync(stream.AsRandomAccessStream());
                    
                    GeneratedImageSource = bitmapImage;
                });
                
                StatusText = Extension.Translate("AITinyBanana_CompletedSuccessfully").IfEmptyUse("Image generated successfully");
                // Success and ImageSize are only added on this path, so they are absent from the
                // event when a run fails or is cancelled.
                dict["Success"] = "true";
                dict["ImageSize"] = _generatedImageBytes.Length.ToString();
            }
            else
            {
                // Any other content type, e.g. application/json, is treated as a failure, with the
                // body text included in the message.
                var responseContent = await response.Content.ReadAsStringAsync();
                throw new Exception($"Unexpected response type: {contentType}. Response: {responseContent}");
            }
        }
        catch (OperationCanceledException)
        {
            // Neither TrackError nor a dialog is used here; timeouts of the client also arrive in
            // this handler.
            StatusText = Extension.Translate("AITinyBanana_Cancelled").IfEmptyUse("Generation cancelled");
            dict["Cancelled"] = "true";
        }
        catch (Exception ex)
        {
            // The raw exception message goes to the status text, the event and a dialog; the
            // dialog is posted through RunAtUI without awaiting, so finally runs without waiting
            // for the user to close it.
            customEvent.TrackError(ex);
            StatusText = "Error: " + ex.Message;
            dict["Error"] = ex.Message;
            
            // Show error dialog
            IOC.RunAtUI(async () =>
            {
                await WinUI3Helper.DisplayDialogAsync(
                    GetXamlRootCallback!(),
                    Extension.Translate("AITinyBanana_ErrorTitle"),
                    ex.Message,
                    null,
                    null,
                    null
                );
            });
        }
        finally
        {
            // Runs on every outcome, so the bar always stops; the event carries whichever keys the
            // path that was taken added to dict.
            RelativeProgress?.Stop();
            customEvent.TrackEvent("AITinyBanana_Generate", dict);
        }
    }

}
