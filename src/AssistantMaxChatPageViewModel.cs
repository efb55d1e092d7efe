namespace WhisperUI;

/// <summary>The AssistantMax page's editor state; the page holds it beside its chat view model.</summary>
[Singleton]
public class AssistantMaxChatPageViewModel : ViewModelBase
{
}
