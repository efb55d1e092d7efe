namespace WhisperUI;

/// <summary>
/// A style the photo generator can ask for; at most one is selected at a time.
/// </summary>
public class StylePresetItem : ViewModelBase
{
    public string Key { get; set; }
    public string DisplayName { get; set; }
    public string Glyph { get; set; }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => Set(nameof(IsSelected), ref _isSelected, value);
    }
}
