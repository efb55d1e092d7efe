namespace WhisperUI;

/// <summary>The player where no sound output is set up: nothing plays and every file takes no time.</summary>
public class NoSoundMediaPlayer : IMediaPlayerInstance
{
    public void Play(string path, Action<TimeSpan> callbackDuration = null)
    {
    }

    public Task<TimeSpan> PlayAsync(string path)
    {
        return Task.FromResult(TimeSpan.Zero);
    }

    public void Stop()
    {
    }
}

/// <summary>Platform functions where no audio capture device is set up.</summary>
public class NoAudioCaptureFunctions : IUnkownFunctions
{
    public string[] GetAudioCaptureDevices()
    {
        return null;
    }

    public void StartAudioSessionWithDevice(string device)
    {
    }
}
