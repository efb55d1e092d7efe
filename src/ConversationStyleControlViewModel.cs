/*
 * View models for the style pickers. Each ConversationStyleMenuItem carries a style's key, colour
 * profile and tip, plus Selected and IsOpen flags, and the control view models hold the lists of
 * these items.
 */
using System.Collections.ObjectModel;

namespace WhisperUI;

/// <summary>A conversation style (colour profile) the user can pick, with its tip.</summary>
public class ConversationStyleMenuItem : ViewModelBase, ITranslatable
{
    public string Key { get; set; }
    public string DisplayName { get; set; }
    public object Params { get; set; }
    public string Subtitle { get; set; }
    public int ColorProfile { get; set; }
    /// <summary>
    /// Decides whether the subtitle line is shown.
    /// </summary>
    public bool HasSubtitle => Subtitle.IsNotEmptyItems();

    private bool _selected;
    public bool Selected
    {
        get { return _selected; }
        set { Set(nameof(Selected), ref _selected, value); }
    }

    private bool _isOpen;
    public bool IsOpen
    {
        get { return _isOpen; }
        set { Set(nameof(IsOpen), ref _isOpen, value); }
    }
}

public class ConversationStyleControlViewModel : ViewModelBase
{
    public ObservableCollection<ConversationStyleMenuItem> MenuItems { get; } = new ObservableCollection<ConversationStyleMenuItem>();

    public XamlCommand<string> DisplayConfigCommand { get; }

    public ConversationStyleControlViewModel()
    {
        DisplayConfigCommand = new XamlCommand<string>(_ =>
        {
            foreach (var item in MenuItems)
            {
                // Opens the tip of each selected item and closes all the others; the command's
                // string parameter is ignored.
                item.IsOpen = item.Selected;
            }
        });
    }
}

/// <summary>The model styles (colour profiles) ModelStyleControl offers; it sets the window's accent.</summary>
public class ModelStyleControlViewModel : ViewModelBase
{
    public ObservableCollection<ConversationStyleMenuItem> MenuItems { get; } = new ObservableCollection<ConversationStyleMenuItem>();

    /// <summary>
    /// Resolved from the IOC container when the view model is created.
    /// </summary>
    public IWindowAccessor WindowAccessor { get; } = IOC.Container.GetInstance<IWindowAccessor>();
}
