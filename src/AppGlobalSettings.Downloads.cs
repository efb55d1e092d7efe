namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The podcast directory the podcast explorer searches (iTunes Search API shape).</summary>
    public static string PodcastSearchServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(PodcastSearchServiceUrl)).IfEmptyUse("https://itunes.apple.com");
        set => CurrentSettingsAccessor.SetValue(nameof(PodcastSearchServiceUrl), value);
    }

    /// <summary>The subtitle service (OpenSubtitles REST) the subtitle hub searches.</summary>
    public static string SubtitleServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(SubtitleServiceUrl)).IfEmptyUse("https://rest.opensubtitles.org");
        set => CurrentSettingsAccessor.SetValue(nameof(SubtitleServiceUrl), value);
    }
}
