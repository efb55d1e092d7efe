/*
 * Extracts text from a picked image through IOCRService in the selected language. LoadAsync fills
 * Languages from the service once. ExtractTextCommand writes the service's result to ResultText
 * and reports errors in StatusMessage instead.
 */
using System.Collections.ObjectModel;
using WhisperUI.Services;

namespace WhisperUI;

[Singleton]
public class AIOCRPageViewModel : ViewModelBase
{
    private readonly IOCRService ocrService;

    public AIOCRPageViewModel(IOCRService ocrService)
    {
        this.ocrService = ocrService;

        PickImageCommand = new SimpleCommand(async _ =>
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            foreach (var ext in new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff" })
                picker.FileTypeFilter.Add(ext);
            GlobalApp.Initialize(picker);
            var file = await picker.PickSingleFileAsync();
            if (file != null) ImagePath = file.Path;
        });

        ExtractTextCommand = new SimpleCommand(async _ =>
        {
            // Without a picked image nothing happens, and the busy scope is taken only once there
            // is one.
            if (string.IsNullOrEmpty(ImagePath)) return;
            using var busy = MakeBusy();
            StatusMessage = "Extracting text...";
            try
            {
                // On failure, ResultText keeps the previous extraction.
                ResultText = await ocrService.ExtractTextFromImageAsync(ImagePath, SelectedLanguage);
                StatusMessage = "Done";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
            }
        });
    }

    public SimpleCommand PickImageCommand { get; }
    public SimpleCommand ExtractTextCommand { get; }

    public ObservableCollection<string> Languages { get; } = new();

    private string _imagePath = string.Empty;
    public string ImagePath
    {
        get => _imagePath;
        set => Set(nameof(ImagePath), ref _imagePath, value);
    }

    /// <summary>
    /// Starts at "en", even before Languages is filled.
    /// </summary>
    private string _selectedLanguage = "en";
    public string SelectedLanguage
    {
        get => _selectedLanguage;
        set => Set(nameof(SelectedLanguage), ref _selectedLanguage, value);
    }

    private string _resultText = string.Empty;
    public string ResultText
    {
        get => _resultText;
        set => Set(nameof(ResultText), ref _resultText, value);
    }

    private string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        set => Set(nameof(StatusMessage), ref _statusMessage, value);
    }

    public override async Task LoadAsync()
    {
        // The page's Loaded handler may call this more than once; once the list is filled, later
        // calls return at once.
        if (Languages.Count > 0) return;
        var codes = await ocrService.GetSupportedLanguagesAsync();
        // The list is bound, so its items are added on the UI thread after the await.
        IOC.RunAtUI(() =>
        {
            foreach (var code in codes) Languages.Add(code);
        });
    }
}
