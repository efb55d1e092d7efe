namespace WhisperUI;

/// <summary>A voice of the text-to-speech page: a speaker's sample file and what is known of the speaker.</summary>
public class TTSVoiceCloneViewModel : ViewModelBase
{
    public string Name { get; set; }
    public string Folder { get; set; }
    public string Path { get; set; }
    public SpeakerWAV SpeakerWAV { get; set; }
}

/// <summary>A speaker's voice sample: its short name and language.</summary>
public class SpeakerWAV
{
    public string ShortName { get; set; }
    public string Locale { get; set; }
    public string LocaleName { get; set; }
}
