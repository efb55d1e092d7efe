using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>The window's background picture, shown when AppGlobalSettings.UseBackgroundImage is on.</summary>
public sealed partial class HomePageHeaderImage : UserControl
{
}
