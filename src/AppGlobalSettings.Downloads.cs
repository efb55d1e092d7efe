namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The podcast directory the podcast explorer searches (iTunes Search API shape).</summary>
    public static string PodcastSearchServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PodcastSearchServiceUrl)).IfEmptyUse("https://itunes.apple.com");
        set => CurrentSettingsAccessor.SetValue(nameof(PodcastSearchServiceUrl), value);
    }
}
