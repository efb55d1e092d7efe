/*
 * Adds three labels for the coding agent's ask-user dialog to LocalizationUI. Each getter builds a
 * fresh Translatable that pairs a lookup key with its English fallback text, and
 * GetAllTranslatables finds these labels by reflection along with all the others.
 */
using bosxixi.Toolkit14;
using static bosxixi.Toolkit14.SetttingsGroup;

namespace WhisperUI
{
    public static partial class LocalizationUI
    {
        // ==================== CODING AGENT: ASK-USER DIALOG ====================

        public static ITranslatable IxrevikCode_AskNoQuestions => new Translatable
        {
            Key = "IxrevikCode_AskNoQuestions",
            DisplayName = "The agent asked no questions."
        };

        public static ITranslatable IxrevikCode_AskOther => new Translatable
        {
            Key = "IxrevikCode_AskOther",
            DisplayName = "Other"
        };

        public static ITranslatable IxrevikCode_AskTypeAnswer => new Translatable
        {
            Key = "IxrevikCode_AskTypeAnswer",
            DisplayName = "Type your answer"
        };
    }
}
