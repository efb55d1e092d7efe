using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>The status bar at the bottom of the shells; it shows nothing of its own yet.</summary>
public sealed partial class DLStatusBarControl : UserControl
{
    public DLStatusBarControl()
    {
        InitializeComponent();
    }
}
