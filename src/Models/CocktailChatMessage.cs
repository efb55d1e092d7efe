/*
 * Holds one bartender chat line; only the two-argument constructor stamps local time, so the
 * parameterless one leaves Timestamp at its default.
 */
namespace WhisperUI.Models;

public class CocktailChatMessage
{
    public string Content { get; set; }
    public bool IsFromUser { get; set; }
    public DateTime Timestamp { get; set; }
    
    public string SenderName => IsFromUser ? "You" : "AI Bartender";
    
    public CocktailChatMessage()
    {
    }
    
    public CocktailChatMessage(string content, bool isFromUser)
    {
        Content = content;
        IsFromUser = isFromUser;
        Timestamp = DateTime.Now;
    }
}
