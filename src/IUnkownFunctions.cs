namespace WhisperUI;

/// <summary>Platform functions: audio capture devices and sessions.</summary>
public interface IUnkownFunctions
{
    string[] GetAudioCaptureDevices();
    void StartAudioSessionWithDevice(string device);
}
