using bosxixi.Toolkit14;

namespace WhisperUI;

/// <summary>One block of text to speak and the audio made for it.</summary>
public class TTSMessageBlock : ViewModelBase
{
    string _message = string.Empty;
    public string Message { get => _message; set => Set(nameof(Message), ref _message, value); }

    /// <summary>The WAV spoken for the block.</summary>
    public string ActiveFileName { get; set; }

    public TimeSpan Duration { get; set; }

    bool _selected;
    public bool Selected { get => _selected; set => Set(nameof(Selected), ref _selected, value); }

    /// <summary>Makes the block's audio (set by the block control's view model).</summary>
    public Func<Task> RequestGenerateAsync { get; set; }

    /// <summary>A command of the block's menu (e.g. delete, move up).</summary>
    public event EventHandler<string> MessageRaised;

    public void RaiseMessage(string message) => MessageRaised?.Invoke(this, message);
}
