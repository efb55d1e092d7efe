namespace WhisperUI;

/// <summary>
/// The speech studio's shell: one frame, and a menu of its pages — text to speech and the
/// voice library.
/// </summary>
[Singleton]
public class TTSShellPageViewModel : ShellPageViewModelBase
{
    protected override IEnumerable<MenuItem> CreateMenuItems() =>
    [
        new MenuItem { Title = "Text to Speech", PageType = typeof(ChatTTSPage) },
        new MenuItem { Title = "Voices", PageType = typeof(TTSVoicePage) },
    ];
}
