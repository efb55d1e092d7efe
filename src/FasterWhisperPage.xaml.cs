/*
 * Page bound to a view model from the container: it hands the view model its XamlRoot and loads it
 * each time the page is loaded.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class FasterWhisperPage : Page
{
    public FasterWhisperPageViewModel VM = IOC.Container.GetInstance<FasterWhisperPageViewModel>();

    public FasterWhisperPage()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        this.Loaded += async (_, _) => await VM.LoadAsync();
    }
}
