namespace Apps.ChatGPT.Services;

/// <summary>Local Piper, one run per text, with the voice the program ships with.</summary>
public class OneOffLocalPiperSpeechService : ISpeechClient
{
    public OneOffLocalPiperSpeechService(ICustomEvent customEvent)
    {
    }

    /// <summary>A session needs the voice beside the program.</summary>
    public Task<bool> CreateNewSession(string sessionId)
    {
        return Task.FromResult(File.Exists(NativeResource.pipervoice));
    }

    public Task<string> SpeekAsync(string text, CancellationToken token)
    {
        return CLIToolBox.SpeakWithPiperAsync(text, NativeResource.pipervoice, token: token);
    }

    public void Dispose()
    {
    }
}
