namespace WhisperUI;

/// <summary>Plays the program's audio: one file, or a list of speech blocks in sequence.</summary>
public interface IMediaPlayerInstance
{
    event EventHandler<bool> IsPlayingChanged;
    void Reset();
    void Play(string path, Action<TimeSpan> callbackDuration = null);
    Task<TimeSpan> PlayAsync(string path);
    void Stop();
    void Pause();
    void Play(IReadOnlyList<TTSMessageBlock> path, Action<TimeSpan, TTSMessageBlock> callbackPosition = null);
}
