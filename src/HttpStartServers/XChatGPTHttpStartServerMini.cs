namespace WhisperUI.HttpStartServers;

/// <summary>
/// The one running instance of the chat app's local helper server; the main window disposes it when it closes.
/// </summary>
public class XChatGPTHttpStartServerMini : IDisposable
{
    public static XChatGPTHttpStartServerMini Instance;

    public XChatGPTHttpStartServerMini()
    {
        Instance = this;
    }

    public void Dispose()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
