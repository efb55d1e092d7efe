/*
 * Hosts the Tiny Banana page and wires its view model to the page: XamlRoot lookup, the progress
 * bar, loading when the page is shown and cancelling when it is left.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AITinyBananaPage : Page
{
    public AITinyBananaPageViewModel VM = IOC.Container.GetInstance<AITinyBananaPageViewModel>();

    public AITinyBananaPage()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.RelativeProgress = rbar;
        this.Loaded += async (_, _) => await VM.LoadAsync();
        // When CancelCommand is null, the ?. skips the call and leaving the page does nothing.
        this.Unloaded += (_, _) => VM.CancelCommand?.Execute(null);
    }
}
