namespace WhisperUI;

/// <summary>A request to speak text: the text, the voice to clone, the model and how to speak.</summary>
public record Speak(string text, string sid, string session, bool force, string clone, string model, string emotion, double speed,
    string tempFolder, string projectFolder, bool check, string lang, bool forceCPU, string accessToken);

/// <summary>The WAV made for a request, or the error.</summary>
public record SpeakResult(string path, string error);

/// <summary>A voice of the Faster Speech Studio's voices.json.</summary>
public class FastTTSItem
{
    public string key { get; set; }
    public string FileName { get; set; }
    public int num_speakers { get; set; }
    public Dictionary<string, int> speaker_id_map { get; set; }
}
