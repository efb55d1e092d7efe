/*
 * Holds the state of the AskTube page. A video URL is loaded through IAIAskTubeService to get its
 * title, and questions about that URL are then sent to the same service, with each question and
 * answer appended to Messages. StatusMessage reports progress and errors. ClearCommand empties
 * both the shown messages and the service's conversation history, so the two stay matched.
 */
using System.Collections.ObjectModel;
using WhisperUI.Services;

namespace WhisperUI;

/// <summary>One turn of the AskTube conversation.</summary>
public record AskTubeMessage(string Header, string Content);

[Singleton]
public class AIAskTubePageViewModel : ViewModelBase
{
    private readonly IAIAskTubeService askTubeService;

    public AIAskTubePageViewModel(IAIAskTubeService askTubeService)
    {
        this.askTubeService = askTubeService;

        // Exceptions from loading are caught and shown in StatusMessage, and VideoTitle keeps its
        // earlier value. The busy scope is disposed on either path.
        LoadVideoCommand = new SimpleCommand(async _ =>
        {
            using var busy = MakeBusy();
            try
            {
                var info = await askTubeService.LoadVideoAsync(VideoUrl);
                VideoTitle = info.Title;
                StatusMessage = $"Loaded {info.Title}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
            }
        });

        // Blank or whitespace questions are ignored before the busy scope starts. The question is
        // copied first because Question is bound to the input and may change while the answer is
        // awaited.
        AskCommand = new SimpleCommand(async _ =>
        {
            if (string.IsNullOrWhiteSpace(Question)) return;
            using var busy = MakeBusy();
            var question = Question;
            // The user's turn appears at once. If the request fails, it stays in Messages with no
            // answer, and Question is not cleared.
            Messages.Add(new AskTubeMessage("You", question));
            StatusMessage = "Asking...";
            try
            {
                var answer = await askTubeService.AskQuestionAsync(VideoUrl, question);
                Messages.Add(new AskTubeMessage("AI", answer));
                Question = string.Empty;
                StatusMessage = string.Empty;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
            }
        });

        ClearCommand = new SimpleCommand(_ =>
        {
            Messages.Clear();
            // Clears the service's conversation history along with the shown messages, so the two
            // match.
            askTubeService.ConversationHelper.ClearHistory();
            StatusMessage = string.Empty;
        });
    }

    public SimpleCommand LoadVideoCommand { get; }
    public SimpleCommand AskCommand { get; }
    public SimpleCommand ClearCommand { get; }

    public ObservableCollection<AskTubeMessage> Messages { get; } = new();

    private string _videoUrl = string.Empty;
    public string VideoUrl
    {
        get => _videoUrl;
        set => Set(nameof(VideoUrl), ref _videoUrl, value);
    }

    private string _videoTitle = string.Empty;
    public string VideoTitle
    {
        get => _videoTitle;
        set => Set(nameof(VideoTitle), ref _videoTitle, value);
    }

    private string _question = string.Empty;
    public string Question
    {
        get => _question;
        set => Set(nameof(Question), ref _question, value);
    }

    private string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        set => Set(nameof(StatusMessage), ref _statusMessage, value);
    }
}
