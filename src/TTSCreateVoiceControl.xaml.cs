using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>The create-a-voice dialog's content: a name and an audio sample.</summary>
public sealed partial class TTSCreateVoiceControl : UserControl
{
    public TTSCreateVoiceControlViewModel VM = new();

    public TTSCreateVoiceControl()
    {
        this.InitializeComponent();
    }
}
