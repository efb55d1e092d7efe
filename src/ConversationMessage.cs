namespace WhisperUI;

/// <summary>One turn of a question-and-answer conversation.</summary>
public class ConversationMessage
{
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
}
