/*
 * Code-behind for the AskTube page, taking its view model from the IOC container before
 * InitializeComponent runs.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AIAskTubePage : Page
{
    public AIAskTubePageViewModel VM = IOC.Container.GetInstance<AIAskTubePageViewModel>();

    public AIAskTubePage()
    {
        InitializeComponent();
    }
}
