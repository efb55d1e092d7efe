using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>The coding agent's settings: provider profile fields and safe mode, on ScorpioxCodeSettingsV2DialogViewModel.</summary>
public sealed partial class ScorpioxCodeSettingsV2Dialog : ContentDialog
{
    public ScorpioxCodeSettingsV2DialogViewModel VM { get; } = new ScorpioxCodeSettingsV2DialogViewModel();

    public ScorpioxCodeSettingsV2Dialog()
    {
        this.InitializeComponent();
    }
}
