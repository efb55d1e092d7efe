namespace Apps.ChatGPT.Services;

/// <summary>No speech engine is set up here: no session is created.</summary>
public class OneOffLocalPiperSpeechService : ISpeechClient
{
    public OneOffLocalPiperSpeechService(ICustomEvent customEvent)
    {
    }

    public Task<bool> CreateNewSession(string sessionId)
    {
        return Task.FromResult(false);
    }

    public Task<string> SpeekAsync(string text, CancellationToken token)
    {
        return Task.FromResult<string>(null);
    }

    public void Dispose()
    {
    }
}
