/*
 * Reads and writes the terminal agent service address under its property name in
 * CurrentSettingsAccessor; reads go through IfEmptyUse with a built-in address.
 */
namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The terminal agent service AgenticTerminalHttpStartServer talks to.</summary>
    public static string AgenticTerminalApiUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(AgenticTerminalApiUrl)).IfEmptyUse("https://terminal-api.example");
        set => CurrentSettingsAccessor.SetValue(nameof(AgenticTerminalApiUrl), value);
    }
}
