namespace WhisperUI.HttpStartServers;

/// <summary>
/// The one running instance of the live transcription's streaming server; the main window disposes it when it closes.
/// </summary>
public class StreamWhisperHttpStartServerMini : IDisposable
{
    public static StreamWhisperHttpStartServerMini Instance;

    public StreamWhisperHttpStartServerMini()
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
