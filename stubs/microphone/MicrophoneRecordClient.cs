// Stand-in for the microphone: records from the system's default capture device (ALSA "default")
// with ffmpeg into a 16 kHz mono WAV. Where the MicrophoneAudioFile setting names an audio file,
// a copy of that file is the recording instead (for machines without a microphone).
namespace Apps.ChatGPT.Services;

public class MicrophoneRecordClient : IRecordClient
{
    Func<string, Task>? callback;
    Process? ffmpeg;
    string? recording;

    public bool IsRecording => callback != null;

    public async Task StartRecordingAsync(Func<string, Task> recordedCallback)
    {
        var audioFile = AppGlobalSettings.MicrophoneAudioFile;
        recording = Path.Combine(Path.GetTempPath(), $"recording-{Guid.NewGuid():N}{(audioFile.IsEmptyItems() ? ".wav" : Path.GetExtension(audioFile))}");
        // A copy of the file, as each recording is a new file that its page may delete.
        if (audioFile.IsNotEmptyItems()) File.Copy(audioFile, recording);
        else
        {
            var psi = new ProcessStartInfo(NativeResource.FFmpegExecutable) { RedirectStandardInput = true, UseShellExecute = false };
            foreach (var arg in new[] { "-hide_banner", "-loglevel", "error", "-f", "alsa", "-i", "default", "-ac", "1", "-ar", "16000", "-y", recording })
                psi.ArgumentList.Add(arg);
            ffmpeg = Process.Start(psi)!;
            // Without a capture device ffmpeg ends at once.
            await Task.WhenAny(ffmpeg.WaitForExitAsync(), Task.Delay(1000));
            if (ffmpeg.HasExited)
            {
                ffmpeg = null;
                throw new InvalidOperationException("No microphone is connected.");
            }
        }
        callback = recordedCallback;
    }

    public async Task StopRecordingAsync()
    {
        if (callback is not { } recorded) return;
        callback = null;
        if (ffmpeg != null)
        {
            // "q" ends ffmpeg's recording and completes the file.
            await ffmpeg.StandardInput.WriteAsync('q');
            await ffmpeg.StandardInput.FlushAsync();
            await ffmpeg.WaitForExitAsync();
            ffmpeg = null;
        }
        await recorded(recording!);
    }
}
