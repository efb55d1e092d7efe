namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The image generation service the Tiny Banana and photo generator pages call.</summary>
    public static string AIImageServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AIImageServiceUrl)).IfEmptyUse("https://ixrevik.example");
        set => CurrentSettingsAccessor.SetValue(nameof(AIImageServiceUrl), value);
    }

    /// <summary>The image editing service of AI PhotoOps.</summary>
    public static string PhotoOpsServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PhotoOpsServiceUrl)).IfEmptyUse("https://photoops.example");
        set => CurrentSettingsAccessor.SetValue(nameof(PhotoOpsServiceUrl), value);
    }

    /// <summary>The video service of the frame-rate enhancer.</summary>
    public static string AIVideoServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AIVideoServiceUrl)).IfEmptyUse("https://api.example");
        set => CurrentSettingsAccessor.SetValue(nameof(AIVideoServiceUrl), value);
    }

    /// <summary>The blob store the inputs are uploaded to (GCPGlobalCache).</summary>
    public static string GCPGlobalCacheUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(GCPGlobalCacheUrl)).IfEmptyUse("http://127.0.0.1:5199");
        set => CurrentSettingsAccessor.SetValue(nameof(GCPGlobalCacheUrl), value);
    }

    /// <summary>The token the API token services hand out for the local services.</summary>
    public static string LocalServiceApiToken
    {
        get => CurrentSettingsAccessor.GetValue(nameof(LocalServiceApiToken)).IfEmptyUse("local-development-token");
        set => CurrentSettingsAccessor.SetValue(nameof(LocalServiceApiToken), value);
    }
}
