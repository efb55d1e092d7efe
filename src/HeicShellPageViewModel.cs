namespace WhisperUI;

/// <summary>
/// The format studios' shell: one frame, and a menu whose entries follow the app's identity —
/// the HEIC studio opens on its home page, the other studios go straight to the converter.
/// </summary>
[Singleton]
public class HeicShellPageViewModel : ShellPageViewModelBase
{
    public HeicShellPageViewModel()
    {
        _ = LoadAsync();
    }

    protected override IEnumerable<MenuItem> CreateMenuItems()
    {
        if (AppGlobalSettings.IsHeicStudioApp)
        {
            yield return new MenuItem { Title = "Home", PageType = typeof(HeicHomePage) };
        }
        yield return new MenuItem { Title = "Convert", PageType = typeof(HeicConversionPage) };
    }

    /// <summary>Fills the menu only: the page opens the entry the user picks.</summary>
    public override Task LoadAsync()
    {
        FillMenu();
        return Task.CompletedTask;
    }
}
