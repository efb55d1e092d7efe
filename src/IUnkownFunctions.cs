namespace WhisperUI;

/// <summary>Platform functions: audio capture devices and sessions, the sound wave's buffer, restart and the store review.</summary>
public interface IUnkownFunctions
{
    string[] GetAudioCaptureDevices();
    void StartAudioSessionWithDevice(string device);
    void StopAudioSessionForCurrentDevice();
    object HeightBufferOjbect { get; }
    void CopyFromFloats(float[] floats);
    void AppInstanceRestart();
    Task<bool> ShowRatingReviewDialog();
}
