using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>
/// The format studios' shell: one frame, and a menu whose entries follow the app's identity —
/// the HEIC studio opens on its home page, the other studios go straight to the converter.
/// </summary>
[Singleton]
public class HeicShellPageViewModel : ViewModelBase
{
    public HeicShellPageViewModel()
    {
        _ = LoadAsync();
    }

    Frame? _frame;

    public Frame Frame => _frame ??= new Frame();

    /// <summary>The frame each menu entry shows its page in, by the entry's title.</summary>
    public Dictionary<string, Frame> Frames { get; } = [];

    public ObservableCollection<MenuItem> MenuItems { get; } = [];

    public bool CanGoBack => Frame.CanGoBack;

    public Action<UIElement>? AddNewCallback { get; set; }

    public Grid? AddNewGrid { get; set; }

    public void BackRequested()
    {
        if (Frame.CanGoBack) Frame.GoBack();
        RaisePropertyChanged(nameof(CanGoBack));
    }

    public override Task LoadAsync()
    {
        MenuItems.Clear();
        Frames.Clear();
        if (AppGlobalSettings.IsHeicStudioApp)
        {
            MenuItems.Add(new MenuItem { Title = "Home", PageType = typeof(HeicHomePage) });
        }
        MenuItems.Add(new MenuItem { Title = "Convert", PageType = typeof(HeicConversionPage) });
        foreach (var item in MenuItems) Frames[item.Title] = Frame;
        return Task.CompletedTask;
    }
}
