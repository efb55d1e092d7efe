/*
 * The voice library page's view model receives the page's XamlRoot through a callback and reloads
 * on every Loaded event.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class TTSVoicePage : Page
{
    public TTSVoicePageViewModel VM = IOC.Container.GetInstance<TTSVoicePageViewModel>();

    public TTSVoicePage()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        this.Loaded += async (_, _) => await VM.LoadAsync();
    }
}
