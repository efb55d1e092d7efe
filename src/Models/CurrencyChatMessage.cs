/*
 * Holds one currency-assistant chat line; both constructors stamp local time, since the
 * two-argument one chains to the parameterless one, and IsFromAI always negates IsFromUser.
 */
namespace WhisperUI.Models;

public class CurrencyChatMessage
{
    public string Content { get; set; }
    public bool IsFromUser { get; set; }
    public DateTime Timestamp { get; set; }
    
    public string SenderName => IsFromUser ? "You" : "AI Assistant";
    public bool IsFromAI => !IsFromUser;
    
    public CurrencyChatMessage()
    {
        Timestamp = DateTime.Now;
    }
    
    public CurrencyChatMessage(string content, bool isFromUser) : this()
    {
        Content = content;
        IsFromUser = isFromUser;
    }
}
