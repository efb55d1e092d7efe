using Microsoft.UI.Xaml.Media;

namespace WhisperUI;

/// <summary>
/// Gives a page its background brush for the current theme: the page sets its dark and light
/// colours and a callback that takes the brush.
/// </summary>
public class ThemeColorViewModel : ViewModelBase
{
    public (byte R, byte G, byte B) DarkThemeColor { get; set; }
    public (byte R, byte G, byte B) LightThemeColor { get; set; }
    public Action<Brush>? BrushCallback { get; set; }
    public Func<Microsoft.UI.Xaml.XamlRoot?>? GetXamlRootCallback { get; set; }

    public void ReloadThemeColor()
    {
        var (r, g, b) = AppGlobalSettings.UseLightTheme ? LightThemeColor : DarkThemeColor;
        BrushCallback?.Invoke(new SolidColorBrush(Windows.UI.Color.FromArgb(255, r, g, b)));
    }

    public override Task LoadAsync()
    {
        ReloadThemeColor();
        return Task.CompletedTask;
    }
}
