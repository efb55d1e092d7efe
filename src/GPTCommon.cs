namespace WhisperUI;

public static class GPTCommon
{
    /// <summary>The folder of the current local model: the picked model file's folder, else the models folder.</summary>
    public static Task<string> GetCurrentModelGPTPathAsync()
    {
        var model = AppGlobalSettings.GetLlamaModelPath;
        return Task.FromResult(model != null ? Path.GetDirectoryName(model)! : AppGlobalSettings.LlamaModelsFolder);
    }
}
