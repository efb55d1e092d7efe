/*
 * Declares loading a video from a URL and asking questions about it, with conversation history
 * exposed through ConversationHelper.
 */
namespace WhisperUI.Services
{
    public interface IAIAskTubeService
    {
        AIConversationHelper ConversationHelper { get; }

        Task<VideoInfo> LoadVideoAsync(string youtubeUrl);

        Task<string> AskQuestionAsync(string youtubeUrl, string question);
    }
}
