namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The text correction service the voice-typing page posts to.</summary>
    public static string TextCorrectionServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(TextCorrectionServiceUrl)).IfEmptyUse("https://api.textcorrection.example/api/SystemPrompt/Chat");
        set => CurrentSettingsAccessor.SetValue(nameof(TextCorrectionServiceUrl), value);
    }

    /// <summary>An audio file that takes the microphone's place: each recording is this file. Empty: the default capture device.</summary>
    public static string MicrophoneAudioFile
    {
        get => CurrentSettingsAccessor.GetValue(nameof(MicrophoneAudioFile));
        set => CurrentSettingsAccessor.SetValue(nameof(MicrophoneAudioFile), value);
    }
}
