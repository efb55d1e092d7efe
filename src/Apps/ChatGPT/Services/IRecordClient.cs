namespace Apps.ChatGPT.Services;

/// <summary>Records from the microphone; each finished recording's file goes to the callback.</summary>
public interface IRecordClient
{
    bool IsRecording { get; }
    Task StartRecordingAsync(Func<string, Task> recordedCallback);
    Task StopRecordingAsync();
}
