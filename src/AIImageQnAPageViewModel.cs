/*
 * Answers questions about one picked image through the chat service. The image path and the
 * question gate CanAskQuestion. Asking adds the question to both the shown Conversation and the
 * AIConversationHelper history, then sends the helper's message with its attachments plus the
 * image file. The answer is recorded in both places. ClearConversation empties both together so
 * they stay matched.
 */
using System.Collections.ObjectModel;
using WhisperUI.Services;

namespace WhisperUI;

/// <summary>Questions about a picked image, answered by the chat service with the image attached.</summary>
[Singleton]
public partial class AIImageQnAPageViewModel : ViewModelBase
{
    public const string SystemPrompt = "You answer questions about the attached image. Answer from what the image shows; say so when it doesn't show the answer.";

    readonly IChatbotService chatbotService;
    readonly AIConversationHelper conversation = new("Answer about the attached image.");

    public AIImageQnAPageViewModel(IChatbotService chatbotService)
    {
        this.chatbotService = chatbotService;
        AskQuestionCommand = new SimpleCommand(async _ => await AskQuestionAsync());
        PickImageCommand = new SimpleCommand(async _ => await PickImageAsync());
        ClearImageCommand = new SimpleCommand(_ => SelectedImagePath = string.Empty);
        ClearConversationCommand = new SimpleCommand(_ => ClearConversation());
        StatusText = "Pick an image, then ask a question about it.";
    }

    public SimpleCommand AskQuestionCommand { get; }
    public SimpleCommand PickImageCommand { get; }
    public SimpleCommand ClearImageCommand { get; }
    public SimpleCommand ClearConversationCommand { get; }

    /// <summary>
    /// Optional; every use is null-conditional, so the view model works without it.
    /// </summary>
    public IRelativeProgressBar? RelativeProgress { get; set; }

    public ObservableCollection<ConversationMessage> Conversation { get; } = new();

    string _statusText = string.Empty;
    public string StatusText { get => _statusText; set => Set(ref _statusText, value); }

    string _question = string.Empty;
    public string Question
    {
        get => _question;
        set { Set(ref _question, value); RaisePropertyChanged(nameof(CanAskQuestion)); }
    }

    string _selectedImagePath = string.Empty;
    public string SelectedImagePath
    {
        get => _selectedImagePath;
        // CanDrop and CanAskQuestion derive from the path and must be raised with it. Clearing the
        // path to empty makes CanDrop true again.
        set { Set(ref _selectedImagePath, value); RaisePropertyChanged(nameof(CanDrop), nameof(CanAskQuestion)); }
    }

    public bool CanDrop => string.IsNullOrEmpty(SelectedImagePath);

    /// <summary>
    /// IsBusy blocks a second question while one is being answered.
    /// </summary>
    public bool CanAskQuestion => !IsBusy && !CanDrop && !string.IsNullOrWhiteSpace(Question);

    public override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // IsBusy belongs to the base class, so its change is caught here to refresh
        // CanAskQuestion, which depends on it.
        if (propertyName == nameof(IsBusy)) base.OnPropertyChanged(nameof(CanAskQuestion));
    }

    async Task PickImageAsync()
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        foreach (var extension in new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" })
            picker.FileTypeFilter.Add(extension);
        // A WinUI desktop picker needs the main window's handle before it can be shown.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSingleFileAsync();
        if (file != null) SelectedImagePath = file.Path;
    }

    /// <summary>Sends the question with the image to the chat service and adds the answer to the conversation.</summary>
    public async Task AskQuestionAsync()
    {
        if (!CanAskQuestion) return;
        var question = Question.Trim();
        var imagePath = SelectedImagePath;
        // The input is cleared and the user's turn is recorded before the request, so on failure
        // the history holds the question with no answer.
        Question = string.Empty;
        // Conversation is bound to the UI, so it is changed on the UI thread.
        IOC.RunAtUI(() => Conversation.Add(new ConversationMessage { Role = "You", Content = question }));
        conversation.AddMessage("user", question);

        using var busy = MakeBusy();
        RelativeProgress?.Start();
        StatusText = "Thinking...";
        try
        {
            var attachments = await conversation.BuildAttachments(question, 10);
            // The image goes after the helper's attachments and is read whole into memory for each
            // question.
            attachments.Add((Path.GetFileName(imagePath), await File.ReadAllBytesAsync(imagePath), MimeType(imagePath)));
            var answer = await chatbotService.SendCompletionAsync(
                conversation.BuildUserMessageWithInstruction(question, null), SystemPrompt, attachments, false);
            conversation.AddMessage("assistant", answer);
            IOC.RunAtUI(() => Conversation.Add(new ConversationMessage { Role = "AI", Content = answer }));
            StatusText = "Ready";
            RelativeProgress?.Stop();
        }
        catch (Exception ex)
        {
            // On error, the status shows the exception message and no assistant turn is recorded.
            RelativeProgress?.Cancel();
            StatusText = ex.Message;
        }
    }

    void ClearConversation()
    {
        Conversation.Clear();
        conversation.ClearHistory();
        StatusText = "Pick an image, then ask a question about it.";
    }

    /// <summary>
    /// Anything not listed, including .jpg and .jpeg, is sent as image/jpeg.
    /// </summary>
    static string MimeType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".gif" => "image/gif",
        ".bmp" => "image/bmp",
        ".webp" => "image/webp",
        _ => "image/jpeg",
    };
}
