namespace Apps.ChatGPT.Services;

/// <summary>The remote transcription service, which this program can't reach: it says so.</summary>
public class RemoteWhisperListenClient : IListenClient
{
    public RemoteWhisperListenClient(ICustomEvent customEvent)
    {
    }

    public Task<bool> CreateNewSession(string sessionId)
    {
        return Task.FromResult(false);
    }

    public Task<string> TranscribeAsync(string file)
    {
        throw new InvalidOperationException("The remote transcription service is not available.");
    }

    public void Dispose()
    {
    }
}
