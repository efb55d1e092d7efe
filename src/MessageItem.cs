namespace WhisperUI;

/// <summary>
/// One chat bubble: the user's or the model's text, or, while the model answers, the words as
/// they arrive (MessageGenerator).
/// </summary>
public class MessageItem : ViewModelBase
{
    private string _message;
    public string Message
    {
        get { return _message; }
        set { Set(nameof(Message), ref _message, value); }
    }

    public bool IsSystemMessage { get; set; }

    public IAsyncEnumerable<string> MessageGenerator { get; set; }
}
