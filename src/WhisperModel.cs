namespace WhisperUI;

/// <summary>A whisper model file: its name and size in bytes.</summary>
public class WhisperModel
{
    public string Name { get; set; }
    public long Size { get; set; }
}
