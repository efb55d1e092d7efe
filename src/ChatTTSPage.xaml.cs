/*
 * Resolves the page's view model from the IOC container and hands its TTS block to the page's
 * block control.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class ChatTTSPage : Page
{
    public ChatTTSPageViewModel VM = IOC.Container.GetInstance<ChatTTSPageViewModel>();

    public ChatTTSPage()
    {
        this.InitializeComponent();
        block.Block = VM.Block;
    }
}
