/*
 * Two download list controls. DLItemControl sets its DataContext to Item and lets bindings on
 * Name, Progress and State follow that item; double-tapping it opens the details page in the
 * nearest Frame. DLItemFileControl does not use bindings. It copies the file's name, progress and
 * sizes into its text blocks each time Item is assigned.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using TPlayer.Views;
using WhisperUI;

namespace TPlayer.Controls;

/// <summary>A download in a list: name, progress, state and sizes; tapping it opens its details.</summary>
public sealed class DLItemControl : UserControl
{
    /// <summary>
    /// Copying the new item into DataContext is what the path-only bindings below resolve against,
    /// and a null item clears them.
    /// </summary>
    public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(nameof(Item), typeof(IDLItem), typeof(DLItemControl),
        new PropertyMetadata(null, (d, e) => ((DLItemControl)d).DataContext = e.NewValue));

    public DLItemControl()
    {
        var name = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        name.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath(nameof(IDLItem.Name)) });
        // The bar's maximum of 100 means Progress is read as a percentage.
        var progress = new ProgressBar { Maximum = 100 };
        progress.SetBinding(ProgressBar.ValueProperty, new Binding { Path = new PropertyPath(nameof(IDLItem.Progress)) });
        var state = new TextBlock { Opacity = 0.7 };
        state.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath(nameof(IDLItem.State)) });
        var percent = new TextBlock { Opacity = 0.7 };
        // Progress is bound a second time as text and followed by a literal "%" block, e.g. 42
        // shows as "42 %".
        percent.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath(nameof(IDLItem.Progress)) });
        Content = new StackPanel
        {
            Padding = new Thickness(8),
            Spacing = 4,
            Children = { name, progress, new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { state, percent, new TextBlock { Text = "%", Opacity = 0.7 } } } },
        };
        // When no Frame is found among the ancestors, the tap does nothing; otherwise the item is
        // passed as the navigation parameter.
        DoubleTapped += (s, e) => FindFrame()?.Navigate(typeof(DLItemDetailPage), Item);
    }

    public IDLItem? Item
    {
        get => (IDLItem?)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    Frame? FindFrame()
    {
        DependencyObject? node = this;
        while (node != null && node is not Frame) node = VisualTreeHelper.GetParent(node);
        return node as Frame;
    }
}

/// <summary>A file of a download: its name and progress.</summary>
public sealed class DLItemFileControl : UserControl
{
    /// <summary>
    /// The values are copied only when Item is assigned a different value, and a non-file value
    /// arrives as null.
    /// </summary>
    public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(nameof(Item), typeof(IDLItemFile), typeof(DLItemFileControl),
        new PropertyMetadata(null, (d, e) => ((DLItemFileControl)d).Show(e.NewValue as IDLItemFile)));

    readonly TextBlock name = new() { TextTrimming = TextTrimming.CharacterEllipsis };
    readonly TextBlock size = new() { Opacity = 0.7 };
    readonly ProgressBar progress = new() { Maximum = 100 };

    public DLItemFileControl()
    {
        Content = new StackPanel { Padding = new Thickness(4), Spacing = 2, Children = { name, progress, size } };
    }

    public IDLItemFile? Item
    {
        get => (IDLItemFile?)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    /// <summary>
    /// A null file clears the name and size and sets the progress to 0.
    /// </summary>
    void Show(IDLItemFile? file)
    {
        name.Text = file?.Name ?? string.Empty;
        progress.Value = file?.Progress ?? 0;
        // The size line reads as completed bytes over total bytes, both formatted by
        // SpeedDownloadItem.FormatBytes.
        size.Text = file == null ? string.Empty : $"{SpeedDownloadItem.FormatBytes(file.CompletedLength)} / {SpeedDownloadItem.FormatBytes(file.Length)}";
    }
}
