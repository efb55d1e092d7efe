namespace WhisperUI;

/// <summary>Plays sound files (spoken answers, recordings).</summary>
public interface IMediaPlayerInstance
{
    void Play(string path, Action<TimeSpan> callbackDuration = null);
    Task<TimeSpan> PlayAsync(string path);
    void Stop();
}
