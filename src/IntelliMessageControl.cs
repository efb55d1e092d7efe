namespace WhisperUI;

/// <summary>The message area of the IntelliAI chat; the chat page imports its members statically.</summary>
public partial class IntelliMessageControl : Microsoft.UI.Xaml.Controls.UserControl
{
}
