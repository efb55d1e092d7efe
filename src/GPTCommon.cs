namespace WhisperUI;

public static class GPTCommon
{
    /// <summary>The model file the local LLM server answers with: the dropped/picked .gguf, else the one in the models folder; null when there is none.</summary>
    public static Task<string> GetCurrentModelGPTPathAsync()
    {
        return Task.FromResult(AppGlobalSettings.GetLlamaModelPath);
    }
}
