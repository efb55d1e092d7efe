using Microsoft.UI.Xaml.Media;

namespace Platform.Shared.Views;

/// <summary>One bubble of the AssistantMax chat: who said it, what, and how it is drawn.</summary>
public class AssistantMaxChatMessage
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
}
