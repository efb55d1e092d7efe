/*
 * Hosts the voice-typing page; the view model reaches the page's XamlRoot through a callback and
 * loads once the page is shown.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AIVoiceTypingPage : Page
{
    public AIVoiceTypingPageViewModel VM = IOC.Container.GetInstance<AIVoiceTypingPageViewModel>();

    public AIVoiceTypingPage()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        this.Loaded += async (_, _) => await VM.LoadAsync();
    }
}
