using Microsoft.UI.Xaml.Media;

namespace WhisperUI;

/// <summary>
/// Gives a page its background brush for the theme it shows: the page sets its dark and light
/// colours, a callback that takes the brush and one that gives its XamlRoot.
/// </summary>
public class ThemeColorViewModel : ViewModelBase
{
    public (byte R, byte G, byte B) DarkThemeColor { get; set; }
    public (byte R, byte G, byte B) LightThemeColor { get; set; }
    public Action<Brush>? BrushCallback { get; set; }
    public Func<Microsoft.UI.Xaml.XamlRoot?>? GetXamlRootCallback { get; set; }

    public void ReloadThemeColor()
    {
        // The theme the page shows, or before it is shown the app's (which may follow the system's).
        var shown = (GetXamlRootCallback?.Invoke()?.Content as Microsoft.UI.Xaml.FrameworkElement)?.ActualTheme;
        var light = shown is { } theme ? theme == Microsoft.UI.Xaml.ElementTheme.Light
            : Microsoft.UI.Xaml.Application.Current is { } app ? app.RequestedTheme == Microsoft.UI.Xaml.ApplicationTheme.Light
            : AppGlobalSettings.UseLightTheme;
        var (r, g, b) = light ? LightThemeColor : DarkThemeColor;
        BrushCallback?.Invoke(new SolidColorBrush(Windows.UI.Color.FromArgb(255, r, g, b)));
    }

    public override Task LoadAsync()
    {
        ReloadThemeColor();
        return Task.CompletedTask;
    }
}
