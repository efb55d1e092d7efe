/*
 * Code-behind of the conversion page: each handler passes the user's action to a view model from
 * the container, whose commands pick, convert and clear files, and cancel goes through its token.
 * The output label shows the view model's SaveFolder, and a picked folder is stored in the global
 * settings.
 */
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WhisperUI.Apps.WhisperUI;

namespace WhisperUI;

/// <summary>The studio's converter: files to convert, where they go, and each one's progress.</summary>
public sealed partial class HeicConversionPage : Page
{
    public HeicConversionPageViewModel VM = IOC.Container.GetInstance<HeicConversionPageViewModel>();

    public HeicConversionPage()
    {
        InitializeComponent();
        VM.GetXamlRootCallback = () => XamlRoot;
        ShowOutputFolder();
        Loaded += async (_, _) => await VM.LoadAsync();
    }

    void ShowOutputFolder() => outputFolder.Text = VM.SaveFolder ?? "Beside each file";

    void PickFiles() => VM.PickFileCommand.Execute(null);

    void Convert() => VM.GenerateNowCommand.Execute(null);

    /// <summary>
    /// Does nothing when the view model holds no token.
    /// </summary>
    void Cancel() => VM.CancellationToken?.Cancel();

    void Clear() => VM.CloseCommand.Execute(null);

    async void PickOutputFolder()
    {
        var picker = new FolderPicker();
        picker.FileTypeFilter.Add("*");
        picker.Initialize();
        var folder = await picker.PickSingleFolderAsync();
        // A canceled picker returns null and leaves both settings as they were.
        if (folder != null)
        {
            AppGlobalSettings.SaveLocationPath = folder.Path;
            AppGlobalSettings.UseSaveLocation = true;
        }
        ShowOutputFolder();
    }
}
