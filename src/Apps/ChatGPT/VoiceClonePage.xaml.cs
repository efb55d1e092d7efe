/*
 * Hosts the voice clone page; the view model gets the page's XamlRoot through a callback and the
 * progress bar, and loads once the page is shown.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI.Apps.ChatGPT;

public sealed partial class VoiceClonePage : Page
{
    public VoiceClonePageViewModel VM = IOC.Container.GetInstance<VoiceClonePageViewModel>();

    public VoiceClonePage()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.RelativeProgress = rbar;
        this.Loaded += async (_, _) => await VM.LoadAsync();
    }
}
