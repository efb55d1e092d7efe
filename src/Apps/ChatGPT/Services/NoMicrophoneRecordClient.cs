namespace Apps.ChatGPT.Services;

/// <summary>The recorder where no microphone is connected: starting a recording fails.</summary>
public class NoMicrophoneRecordClient : IRecordClient
{
    public bool IsRecording => false;

    public Task StartRecordingAsync(Func<string, Task> recordedCallback)
    {
        throw new InvalidOperationException("No microphone is connected.");
    }

    public Task StopRecordingAsync()
    {
        return Task.CompletedTask;
    }
}
