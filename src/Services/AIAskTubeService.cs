/*
 * Keeps one remembered YouTube URL and a running chat history so that questions about a single
 * video can be sent to a chatbot service. LoadVideoAsync checks the URL and stores it.
 * AskQuestionAsync runs only when it is given that exact stored URL; it then records the question,
 * builds a prompt and a system message, sends them with any history attachments, and records the
 * reply. Both public methods wrap their work in a metric operation from customEvent, add tags as
 * they go, and report and rethrow any failure. The video details are left to the model, which the
 * system prompt tells to fetch them with yt-dlp through MCP tools.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using bosxixi.Toolkit14;
using WhisperUI.Services;

namespace WhisperUI.Services
{
    /// <summary>
    /// Implementation of IAIAskTubeService that handles YouTube video Q&A functionality
    /// </summary>
    public class AIAskTubeService : IAIAskTubeService
    {
        private readonly ICustomEvent customEvent;
        private readonly IChatbotService chatbotService;
        /// <summary>
        /// Created once per service instance in the constructor. LoadVideoAsync never clears it, so
        /// history builds up across every AskQuestionAsync call on the same instance, even when a
        /// different video is loaded.
        /// </summary>
        private readonly AIConversationHelper conversationHelper;
        /// <summary>
        /// Set only by a successful LoadVideoAsync and null until the first load. A later load
        /// replaces it. AskQuestionAsync compares it by exact, case-sensitive string equality.
        /// </summary>
        private string currentVideoUrl;

        public AIAskTubeService(
            ICustomEvent customEvent,
            IChatbotService chatbotService)
        {
            this.customEvent = customEvent;
            this.chatbotService = chatbotService;
            this.conversationHelper = new AIConversationHelper(
                "Write your response into output.txt and upload it using the MCP tool.");
        }

        /// <summary>
        /// Gets the conversation helper for managing chat history and context
        /// </summary>
        public AIConversationHelper ConversationHelper => conversationHelper;

        /// <summary>
        /// Validates and remembers a YouTube video URL and returns a basic VideoInfo placeholder
        /// </summary>
        /// <param name="youtubeUrl">The YouTube video URL</param>
        /// <returns>VideoInfo object with default values</returns>
        public async Task<VideoInfo> LoadVideoAsync(string youtubeUrl)
        {
            // The operation is disposed when the method exits, whether it returns or throws, so
            // every tag added below is attached first.
            using var opMetric = customEvent.StartOp("AIAskTubeService_LoadVideoAsync");

            try
            {
                // Validate input
                if (youtubeUrl.IsEmptyItems())
                {
                    // Because the method is async, this throw and the others here reach the caller
                    // through the returned Task, after passing through the catch block below.
                    throw new ArgumentException("YouTube URL is required");
                }

                // The URL is tagged before the format check, so URLs that are rejected still
                // appear in the metric.
                opMetric.AddUpdate("youtube_url", youtubeUrl);

                // Validate URL format (basic check)
                if (!youtubeUrl.Contains("youtube.com") && !youtubeUrl.Contains("youtu.be"))
                {
                    throw new ArgumentException("Invalid YouTube URL");
                }

                // Store the current video URL
                currentVideoUrl = youtubeUrl;

                // Only the title gets fixed text and no metadata is fetched here, so callers
                // receive the same placeholder for every accepted URL.
                var videoInfo = new VideoInfo
                {
                    Title = "YouTube Video",
                    Channel = "",
                    Duration = "",
                    ViewCount = 0,
                    Description = "",
                    UploadDate = "",
                    Subtitles = new List<string>()
                };

                opMetric.AddUpdate("success", "true");
                return videoInfo;
            }
            catch (Exception ex)
            {
                opMetric.AddUpdate("error", ex.Message);
                ex.TrackError();
                throw;
            }
        }

        /// <summary>
        /// Asks a question about a loaded YouTube video and gets an AI response
        /// </summary>
        /// <param name="youtubeUrl">The YouTube video URL (must be the same as previously loaded)</param>
        /// <param name="question">The question to ask</param>
        /// <returns>AI response as a string</returns>
        public async Task<string> AskQuestionAsync(string youtubeUrl, string question)
        {
            using var opMetric = customEvent.StartOp("AIAskTubeService_AskQuestionAsync");

            try
            {
                // Validate inputs
                if (youtubeUrl.IsEmptyItems())
                {
                    throw new ArgumentException("YouTube URL is required");
                }

                if (question.IsEmptyItems())
                {
                    throw new ArgumentException("Question is required");
                }

                if (currentVideoUrl.IsEmptyItems() || currentVideoUrl != youtubeUrl)
                {
                    throw new InvalidOperationException("Video must be loaded before asking questions. Call LoadVideoAsync first.");
                }

                opMetric.AddUpdate("question", question);
                opMetric.AddUpdate("youtube_url", youtubeUrl);

                // Add user message to conversation history
                conversationHelper.AddMessage("user", question);

                // Build system prompt with video Q&A instructions
                string systemMessage = BuildSystemPrompt();

                // Build full prompt with conversation history and current question
                var promptBuilder = new System.Text.StringBuilder();
                promptBuilder.AppendLine("=== YouTube Video Q&A Request ===");
                promptBuilder.AppendLine($"YouTube URL: {youtubeUrl}");
                promptBuilder.AppendLine();

                // The current question was added to history just above, so the note is written
                // only when at least one earlier entry exists, such as an earlier question, answer
                // or error.
                if (conversationHelper.MessageCount > 1)
                {
                    promptBuilder.AppendLine("Note: Previous conversation history about this video is attached for context.");
                    promptBuilder.AppendLine();
                }

                promptBuilder.AppendLine($"Question: {question}");

                string prompt = promptBuilder.ToString();

                // Build user message with file instruction
                string messageWithInstruction = conversationHelper.BuildUserMessageWithInstruction(prompt, null);
                opMetric.AddUpdate("message_length", messageWithInstruction.Length.ToString());

                // Prepare attachments from conversation history
                var attachments = await conversationHelper.BuildAttachments(null, 20);

                // An empty attachment list is passed to the chatbot as null rather than as an
                // empty list.
                opMetric.AddUpdate("attachments_count", attachments.Count.ToString());

                // Send the completion request
                var response = await chatbotService.SendCompletionAsync(
                    messageWithInstruction,
                    systemMessage,
                    attachments.Count > 0 ? attachments : null,
                    true);

                // A reply is added to history only when it is not empty. An empty reply becomes an
                // exception, and the catch block records that as a system error entry.
                if (response.IsNotEmptyItems())
                {
                    opMetric.AddUpdate("response_length", response.Length.ToString());

                    // Add AI response to conversation history
                    conversationHelper.AddMessage("assistant", response);

                    return response;
                }
                else
                {
                    throw new InvalidOperationException("Empty response from AI service");
                }
            }
            catch (Exception ex)
            {
                // Every failure is added to history as a system entry, including the argument
                // checks above. A validation failure records only the error. A later failure
                // leaves both the question and the error in history.
                opMetric.AddUpdate("error", ex.Message);
                // Add error to conversation history
                conversationHelper.AddMessage("system", $"Error: {ex.Message}");
                ex.TrackError();
                throw;
            }
        }

        /// <summary>
        /// Builds the system prompt for YouTube video Q&A with yt-dlp instructions
        /// </summary>
        private string BuildSystemPrompt()
        {
            // The prompt is fixed text and does not contain the URL. The model receives the URL
            // only through the user message built in AskQuestionAsync.
            return "You are a YouTube video analysis assistant with access to yt-dlp via MCP tools.\n\n" +
                "Your role is to:\n" +
                "1. Use yt-dlp (available via MCP tools) to extract video information from the provided YouTube URL\n" +
                "2. Extract video metadata: title, channel, description, duration, view count, upload date\n" +
                "3. Extract and download subtitles/transcripts when available (use --write-auto-subs flag)\n" +
                "4. Answer questions accurately based on the extracted video information\n" +
                "5. Provide clear, concise, and helpful responses about the video content\n" +
                "6. Maintain context from previous questions in the conversation\n" +
                "7. Be professional and friendly\n\n" +
                "How to use yt-dlp (via MCP tools):\n" +
                "- To get video metadata: Use yt-dlp with --dump-json flag to extract full video information in JSON format\n" +
                "- To get subtitles: Use yt-dlp with --write-auto-subs --sub-lang en --skip-download flags\n" +
                "- Parse the JSON output to get title, channel, description, duration, view_count, upload_date, etc.\n" +
                "- Parse subtitle files (VTT format) to understand video content\n\n" +
                "When answering questions:\n" +
                "- ALWAYS start by using yt-dlp to extract video information if you haven't already\n" +
                "- Quote relevant sections from the video description or subtitles when applicable\n" +
                "- If subtitles are available, use them to provide detailed answers about video content\n" +
                "- If subtitles are NOT available, rely on the video metadata and description\n" +
                "- Provide timestamps when relevant (if available in subtitles)\n" +
                "- Stay focused on the video content and metadata\n" +
                "- Consider previous questions and answers when providing context\n" +
                "- If you encounter errors with yt-dlp, explain them clearly to the user\n\n" +
                "Important Notes:\n" +
                "- You have access to yt-dlp via MCP tools - use it to extract all video information\n" +
                "- You can extract metadata, description, and subtitles/transcripts using yt-dlp\n" +
                "- If the user asks about visual content not described in subtitles/description, politely explain your limitations\n" +
                "- The YouTube URL will be provided in the user's message\n" +
                "- Use yt-dlp to analyze the video BEFORE answering questions";
        }
    }
}
