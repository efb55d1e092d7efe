/*
 * Code-behind for the OCR page; when the page loads, it asks the view model to load its languages.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AIOCRPage : Page
{
    public AIOCRPageViewModel VM = IOC.Container.GetInstance<AIOCRPageViewModel>();

    public AIOCRPage()
    {
        InitializeComponent();
        Loaded += async (_, _) => await VM.LoadAsync();
    }
}
