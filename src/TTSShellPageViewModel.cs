using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>
/// The speech studio's shell: one frame, and a menu of its pages — text to speech and the
/// voice library.
/// </summary>
[Singleton]
public class TTSShellPageViewModel : ViewModelBase
{
    Frame? _frame;

    public Frame Frame => _frame ??= new Frame();

    /// <summary>The frame each menu entry shows its page in, by the entry's title.</summary>
    public Dictionary<string, Frame> Frames { get; } = [];

    public ObservableCollection<MenuItem> MenuItems { get; } = [];

    public bool CanGoBack => Frame.CanGoBack;

    public Func<XamlRoot>? GetXamlRootCallback { get; set; }

    public Action<UIElement>? AddNewCallback { get; set; }

    public Grid? AddNewGrid { get; set; }

    public void BackRequested()
    {
        if (Frame.CanGoBack) Frame.GoBack();
        RaisePropertyChanged(nameof(CanGoBack));
    }

    public override Task LoadAsync()
    {
        using var busy = MakeBusy();
        MenuItems.Clear();
        Frames.Clear();
        MenuItems.Add(new MenuItem { Title = "Text to Speech", PageType = typeof(ChatTTSPage) });
        MenuItems.Add(new MenuItem { Title = "Voices", PageType = typeof(TTSVoicePage) });
        foreach (var item in MenuItems) Frames[item.Title] = Frame;
        if (Frame.Content == null && MenuItems.Count > 0)
        {
            MenuItems[0].Selected = true;
            Frame.Navigate(MenuItems[0].PageType, MenuItems[0].Parameter);
        }
        return Task.CompletedTask;
    }
}
