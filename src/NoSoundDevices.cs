namespace WhisperUI;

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
