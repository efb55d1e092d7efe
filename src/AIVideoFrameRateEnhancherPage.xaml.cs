/*
 * Hosts the frame-rate enhancer page and wires its view model to it: XamlRoot lookup, the progress
 * bar, the two video players, loading when the page is shown and cancelling when it is left.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AIVideoFrameRateEnhancherPage : Page
{
    public AIVideoFrameRateEnhancherPageViewModel VM = IOC.Container.GetInstance<AIVideoFrameRateEnhancherPageViewModel>();

    public AIVideoFrameRateEnhancherPage()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.RelativeProgress = rbar;
        // The flag picks the player, e.g. (p, true) puts p in originalPlayer and (p, false) puts
        // it in enhancedPlayer.
        VM.SetMediaPlayerCallback = (player, isOriginal) => (isOriginal ? originalPlayer : enhancedPlayer).SetMediaPlayer(player);
        this.Loaded += async (_, _) => await VM.LoadAsync();
        this.Unloaded += (_, _) => VM.CancelCommand?.Execute(null);
    }
}
