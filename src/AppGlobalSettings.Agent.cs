namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The llama-server used when LaunchLlamaServer is off (its address, without /v1).</summary>
    public static string LlamaServerUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LlamaServerUrl)).IfEmptyUse("http://127.0.0.1:8080");
        set => CurrentSettingsAccessor.SetValue(nameof(LlamaServerUrl), value);
    }
}
