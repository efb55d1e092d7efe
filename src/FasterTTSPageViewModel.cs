namespace WhisperUI;

/// <summary>
/// The Faster Speech Studio edition's speech maker: Piper speaks PromptText (for a JSON prompt:
/// its prompt, by its speaker_id) with the voice file at ModelPath.
/// </summary>
[Singleton]
public class FasterTTSPageViewModel : ViewModelBase
{
    public string PromptText { get; set; }

    public string ModelPath { get; set; }

    /// <summary>The WAV made for PromptText with the voice at ModelPath, or null.</summary>
    public Task<string> TryCreateVoiceAsync(bool promptIsJson)
    {
        if (!promptIsJson) return CLIToolBox.SpeakWithPiperAsync(PromptText, ModelPath);
        var prompt = Newtonsoft.Json.Linq.JObject.Parse(PromptText);
        return CLIToolBox.SpeakWithPiperAsync((string)prompt["prompt"], ModelPath, (string)prompt["speaker_id"]);
    }
}
