namespace WhisperUI;

/// <summary>A speech project: the folder its spoken segments are kept in.</summary>
public class TTSProjectItem
{
    public string Name { get; set; }
    public string Folder { get; set; }
}

/// <summary>The text-to-speech page: one block of text to speak, in the selected project.</summary>
[Singleton]
public class ChatTTSPageViewModel : ViewModelBase
{
    public static ChatTTSPageViewModel Instance;

    public ChatTTSPageViewModel()
    {
        Instance = this;
    }

    public TTSMessageBlock Block { get; } = new();

    /// <summary>The project the speech goes to; none keeps it in the temporary folder.</summary>
    public TTSProjectItem SelectedItem
    {
        get => _selectedItem;
        set => Set(nameof(SelectedItem), ref _selectedItem, value);
    }
    TTSProjectItem _selectedItem;
}
