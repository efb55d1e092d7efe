/*
 * Two more voice-typing texts for the shared LocalizationUI class; each getter builds a new
 * Translatable on every read, with a literal key equal to its property name.
 */
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    public static partial class LocalizationUI
    {
        // ==================== AI VOICE TYPING ====================

        public static ITranslatable AIVoiceTyping_Correct => new Translatable
        {
            Key = "AIVoiceTyping_Correct",
            DisplayName = "Correct"
        };

        public static ITranslatable AIVoiceTyping_Correcting => new Translatable
        {
            Key = "AIVoiceTyping_Correcting",
            DisplayName = "Correcting..."
        };
    }
}
