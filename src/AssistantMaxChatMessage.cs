namespace Platform.Shared.Views;

/// <summary>One bubble of the AssistantMax chat: the command chat's bubble, under the name its page binds.</summary>
public class AssistantMaxChatMessage : WhisperUI.PowerShellChatMessage
{
}
