/*
 * Stores the chat service's address and model name under their property names in
 * CurrentSettingsAccessor; each getter passes the stored value through IfEmptyUse with a built-in
 * value.
 */
namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>The chat service IChatbotService talks to.</summary>
    public static string ChatbotServiceUrl
    {
        get => CurrentSettingsAccessor.GetValue(nameof(ChatbotServiceUrl)).IfEmptyUse("http://127.0.0.1:5199");
        set => CurrentSettingsAccessor.SetValue(nameof(ChatbotServiceUrl), value);
    }

    /// <summary>
    /// The model setting, which falls back to "default" through IfEmptyUse.
    /// </summary>
    public static string ChatbotModel
    {
        get => CurrentSettingsAccessor.GetValue(nameof(ChatbotModel)).IfEmptyUse("default");
        set => CurrentSettingsAccessor.SetValue(nameof(ChatbotModel), value);
    }
}
