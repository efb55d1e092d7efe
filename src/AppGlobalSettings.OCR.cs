namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The service that lists language codes and names (GET /api/Translator/GetLanguageNames).</summary>
    public static string OCRLanguagesServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(OCRLanguagesServiceUrl)).IfEmptyUse("https://api.languages.example");
        set => CurrentSettingsAccessor.SetValue(nameof(OCRLanguagesServiceUrl), value);
    }
}
