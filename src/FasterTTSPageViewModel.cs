namespace WhisperUI;

/// <summary>
/// The Faster Speech Studio edition's speech maker. That edition's voice engine is not part of
/// this program: no voice is made (the caller then reports no output).
/// </summary>
[Singleton]
public class FasterTTSPageViewModel : ViewModelBase
{
    public string PromptText { get; set; }

    public string ModelPath { get; set; }

    /// <summary>The WAV made for PromptText with the voice at ModelPath, or null.</summary>
    public Task<string> TryCreateVoiceAsync(bool promptIsJson) => Task.FromResult<string>(null);
}
