namespace Apps.ChatGPT.Services;

/// <summary>Turns a recording into text.</summary>
public interface IListenClient : IDisposable
{
    Task<string> TranscribeAsync(string file);
}
