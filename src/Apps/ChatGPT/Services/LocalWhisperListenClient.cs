namespace Apps.ChatGPT.Services;

/// <summary>Transcribes a recording on this machine with the whisper.cpp engine (its model beside the program).</summary>
public class LocalWhisperListenClient : IListenClient
{
    readonly ICustomEvent customEvent;

    public LocalWhisperListenClient(ICustomEvent customEvent)
    {
        this.customEvent = customEvent;
    }

    public Task<bool> CreateNewSession(string sessionId)
    {
        return Task.FromResult(WhisperCppInterop.LoadModel(NativeResource.whispercppmodel));
    }

    /// <summary>The recording's text; throws when the engine can't load or can't read the file.</summary>
    public async Task<string> TranscribeAsync(string file)
    {
        using var op = customEvent.StartOp("LocalWhisperListenClient_TranscribeAsync");
        if (!await CreateNewSession(null))
        {
            throw new InvalidOperationException("The whisper.cpp model could not be loaded.");
        }
        var json = await Task.Run(() => WhisperCppInterop.Transcribe(file, "en"))
            ?? throw new InvalidOperationException("The recording could not be transcribed.");
        var raw = json.FromJSONObject<WhisperCPPJsonRaw>();
        return string.Join(" ", (raw?.transcription ?? []).Select(c => c.text?.Trim()).Where(c => c.IsNotEmptyItems()));
    }

    public void Dispose()
    {
    }
}
