namespace Apps.ChatGPT.Services;

/// <summary>The Azure speech service can't be had here: no session is created.</summary>
public class AzureSpeechService : ISpeechClient
{
    public AzureSpeechService(ICustomEvent customEvent)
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
