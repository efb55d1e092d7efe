namespace WhisperUI;

/// <summary>The program's folders for its speech files.</summary>
public static partial class FileSystemService
{
    /// <summary>Where exported speech goes (created when missing).</summary>
    public static string TTSRootFolder => Directory.CreateDirectory(Path.Combine(SettingsAccessor.AppDataFolder, "TTS")).FullName;

    /// <summary>Where spoken segments are kept while they are made (created when missing).</summary>
    public static string TTSProjectsFolderModels => Directory.CreateDirectory(Path.Combine(TTSRootFolder, "models")).FullName;

    /// <summary>The voice library: a WAV sample per voice (created when missing).</summary>
    public static string TTSProjectsFolderVoiceClone => Directory.CreateDirectory(Path.Combine(TTSRootFolder, "VoiceClone")).FullName;
}
