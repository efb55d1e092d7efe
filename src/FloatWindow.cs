using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
using WinUIEx;

namespace WhisperUI;

/// <summary>
/// The small window left on screen while the main window is hidden: a button that asks the owner
/// to bring the main window back. Its position is kept for the next time it opens.
/// </summary>
public sealed partial class FloatWindow : Window
{
    public static (int, int) LastPosition = default;

    public event EventHandler RequestRestore;

    public bool IsClosed { get; private set; }

    public FloatWindow()
    {
        var button = new Button { Content = new SymbolIcon(Symbol.Up), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        button.Click += (s, e) => RequestRestore?.Invoke(this, EventArgs.Empty);
        Content = button;
        AppWindow.IsShownInSwitchers = false;
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.SetBorderAndTitleBar(false, false);
            presenter.IsAlwaysOnTop = AppGlobalSettings.FloatWindowAlwaysOnTop;
        }
        AppWindow.Resize(new SizeInt32(136, 48));
        WindowManager.Get(this).PositionChanged += (s, e) =>
        {
            if (e is { X: 0, Y: 0 }) return;
            LastPosition = (e.X, e.Y);
        };
        Closed += (s, e) => IsClosed = true;
    }

    public void RestorePosition()
    {
        AppWindow.Move(new PointInt32(LastPosition.Item1, LastPosition.Item2));
    }
}
