namespace Apps.ChatGPT.Services;

/// <summary>Speaks text: returns the sound file it made, or null.</summary>
public interface ISpeechClient : IDisposable
{
    Task<string> SpeekAsync(string text, CancellationToken token);
}
