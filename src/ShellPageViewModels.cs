using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>
/// A shell's view model: one frame that every menu entry shows its page in, the menu, and the back
/// button's state. LoadAsync builds the menu for the app and opens its first page.
/// </summary>
public abstract class ShellPageViewModelBase : ViewModelBase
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

    /// <summary>The app's menu entries; an entry whose page isn't part of this program has no page type.</summary>
    protected abstract IEnumerable<MenuItem> CreateMenuItems();

    /// <summary>Puts the app's menu entries in the menu, each shown in the one frame.</summary>
    protected void FillMenu()
    {
        MenuItems.Clear();
        Frames.Clear();
        foreach (var item in CreateMenuItems())
        {
            MenuItems.Add(item);
            Frames[item.Title] = Frame;
        }
    }

    public override Task LoadAsync()
    {
        using (MakeBusy())
        {
            FillMenu();
            if (Frame.Content is null && MenuItems.FirstOrDefault(m => m.PageType is not null) is { } first)
            {
                first.Selected = true;
                Frame.Navigate(first.PageType, first.Parameter);
            }
            RaisePropertyChanged(nameof(CanGoBack));
        }
        return Task.CompletedTask;
    }
}

/// <summary>The media server's shell.</summary>
[Singleton]
public class ShellMainPageViewModel : ShellPageViewModelBase
{
    protected override IEnumerable<MenuItem> CreateMenuItems() =>
    [
        new MenuItem { Title = "Home" },
        new MenuItem { Title = "Library" },
        new MenuItem { Title = "Settings" },
    ];
}

/// <summary>The IELTS word app's shell.</summary>
[Singleton]
public class ShellIWPageViewModel : ShellPageViewModelBase
{
    protected override IEnumerable<MenuItem> CreateMenuItems() =>
    [
        new MenuItem { Title = "Words" },
        new MenuItem { Title = "Settings" },
    ];
}

/// <summary>The chat apps' shell (ChatGPT, ChatPDF); its page doesn't load it, so it loads itself.</summary>
[Singleton]
public class GPTShellPageViewModel : ShellPageViewModelBase
{
    public GPTShellPageViewModel()
    {
        _ = LoadAsync();
    }

    protected override IEnumerable<MenuItem> CreateMenuItems() =>
    [
        new MenuItem { Title = AppGlobalSettings.IsChatPDFApp ? "ChatPDF" : "Chat" },
        new MenuItem { Title = "Settings" },
    ];
}
