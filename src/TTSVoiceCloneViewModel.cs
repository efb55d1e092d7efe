namespace WhisperUI;

/// <summary>A voice of the voice library: a WAV sample to clone speech from.</summary>
public class TTSVoiceCloneViewModel : ViewModelBase
{
    public string Name { get; set; }

    public string Folder { get; set; }

    public string Path { get; set; }

    public SpeakerWAV SpeakerWAV { get; set; }

    public event EventHandler DeleteClicked;

    /// <summary>The voice was clicked (plays its sample).</summary>
    public event EventHandler Clicked;

    public void Delete() => DeleteClicked?.Invoke(this, EventArgs.Empty);

    public void Click() => Clicked?.Invoke(this, EventArgs.Empty);
}

/// <summary>A speaker's voice sample: its short name and language.</summary>
public class SpeakerWAV
{
    public string ShortName { get; set; }
    public string Locale { get; set; }
    public string LocaleName { get; set; }
}
