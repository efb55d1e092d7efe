namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The text correction service the voice-typing page posts to.</summary>
    public static string TextCorrectionServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TextCorrectionServiceUrl)).IfEmptyUse("https://api.textcorrection.example/api/SystemPrompt/Chat");
        set => CurrentSettingsAccessor.SetValue(nameof(TextCorrectionServiceUrl), value);
    }
}
