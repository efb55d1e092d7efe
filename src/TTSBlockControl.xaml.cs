using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>One block of text: speak it, stop, save the WAV.</summary>
public sealed partial class TTSBlockControl : UserControl
{
    public TTSBlockControlViewModel VM = IOC.Container.GetInstance<TTSBlockControlViewModel>();

    public TTSBlockControl()
    {
        this.InitializeComponent();
        VM.GetXamlRootCallback = () => this.XamlRoot;
        VM.RelativeProgress = rbar;
    }

    /// <summary>The block shown; set before the control loads.</summary>
    public TTSMessageBlock Block
    {
        get => VM.SelectedItem;
        set
        {
            VM.SelectedItem = value;
            _ = VM.LoadAsync();
        }
    }
}
