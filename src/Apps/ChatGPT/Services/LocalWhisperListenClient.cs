namespace Apps.ChatGPT.Services;

/// <summary>No transcription engine is set up here: no session is created.</summary>
public class LocalWhisperListenClient : IListenClient
{
    public LocalWhisperListenClient(ICustomEvent customEvent)
    {
    }

    public Task<bool> CreateNewSession(string sessionId)
    {
        return Task.FromResult(false);
    }

    public Task<string> TranscribeAsync(string file)
    {
        return Task.FromResult<string>(null);
    }

    public void Dispose()
    {
    }
}
