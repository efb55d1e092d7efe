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
    public string Role { get; set; } = "assistant";
    public string? ImagePath { get; set; }
}
