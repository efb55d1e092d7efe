using Windows.UI;

namespace WhisperUI;

/// <summary>The main window's accent colour, which the chat pages follow.</summary>
public interface IWindowAccessor
{
    event EventHandler ColorChanged;
    Color GetSystemAccentColor();
    void SetSystemAccentColor(Color color);
}

/// <summary>Keeps the accent colour in the application's SystemAccentColor resource.</summary>
public class WindowAccessor : IWindowAccessor
{
    private Color _color = Color.FromArgb(255, 0, 120, 215);

    public event EventHandler ColorChanged;

    public Color GetSystemAccentColor()
    {
        return _color;
    }

    public void SetSystemAccentColor(Color color)
    {
        _color = color;
        var resources = Microsoft.UI.Xaml.Application.Current?.Resources;
        if (resources != null)
        {
            resources["SystemAccentColor"] = color;
        }
        ColorChanged?.Invoke(this, EventArgs.Empty);
    }
}
