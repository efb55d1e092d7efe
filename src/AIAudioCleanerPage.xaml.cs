/*
 * Code-behind for the AI audio cleaner page, taking its view model from the IOC container.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AIAudioCleanerPage : Page
{
    public AIAudioCleanerPageViewModel VM = IOC.Container.GetInstance<AIAudioCleanerPageViewModel>();

    public AIAudioCleanerPage() => this.InitializeComponent();
}
