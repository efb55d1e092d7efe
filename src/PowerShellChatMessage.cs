using Microsoft.UI.Xaml.Media;

namespace WhisperUI;

/// <summary>One bubble of a command chat: who said it, what, and how it is drawn.</summary>
public class PowerShellChatMessage
{
    public string Header { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Icon { get; set; } = "\uE946";
    public Brush? IconColor { get; set; }
    public Brush? ContentColor { get; set; }
    public string Timestamp { get; set; } = DateTime.Now.ToString("HH:mm:ss");
    public string FontFamily { get; set; } = "Segoe UI";
    public double FontSize { get; set; } = 14;
    /// <summary>user, thinking, assistant, html, info or error.</summary>
    public string Role { get; set; } = "assistant";
    public string? ImagePath { get; set; }

    /// <summary>A bubble whose icon takes the colour; its text takes the theme's text colour, or the colour for an error.</summary>
    public static T Create<T>(string header, string content, string icon, Windows.UI.Color color, string role, string fontFamily, double fontSize)
        where T : PowerShellChatMessage, new() => new T
    {
        Header = header,
        Content = content,
        Icon = icon,
        IconColor = new SolidColorBrush(color),
        ContentColor = role == "error" ? new SolidColorBrush(color) : Microsoft.UI.Xaml.Application.Current?.Resources["TextFillColorPrimaryBrush"] as Brush,
        FontFamily = fontFamily,
        FontSize = fontSize,
        Role = role,
    };
}
