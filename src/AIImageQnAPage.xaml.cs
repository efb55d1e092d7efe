/*
 * Builds a page whose view model comes from the IOC container and receives the page's rbar control
 * as its progress indicator, held to a 30-second minimum duration.
 */
using ParallaxGalleryControl;
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using DRAMFileVault;

namespace WhisperUI;

public sealed partial class AIImageQnAPage : Page
{
    public AIImageQnAPageViewModel VM = IOC.Container.GetInstance<AIImageQnAPageViewModel>();

    public AIImageQnAPage()
    {
        InitializeComponent();
        // This must follow InitializeComponent, which assigns rbar from the markup.
        VM.RelativeProgress = rbar;
        VM.RelativeProgress.MinDuration = TimeSpan.FromSeconds(30);
        Loaded += Page_Loaded;
    }

    private async void Page_Loaded(object sender, RoutedEventArgs e)
    {
        await Task.CompletedTask;
    }
}
