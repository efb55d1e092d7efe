/*
 * Creates a borderless window, 1280 by 180, hidden from the task switchers, with an invisible
 * title bar and a transparent or acrylic backdrop. Its on-top, resize and transparency options
 * follow AppGlobalSettings while it is open. Its frame stays empty: the live dictation page it
 * showed is not part of this program. Moves are recorded in a static position that RestorePosition reuses,
 * minimizing raises RequestRestore for the owner to handle, and IsClosed reports that the window
 * has closed.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Foundation.Collections;
using Windows.Graphics;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI;
using WinRT;
using CommunityToolkit.WinUI.Animations;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Shapes;
using Windows.Graphics.DirectX;
using WinUIEx;
using Colors = System.Drawing.Color;
using Image = Microsoft.UI.Xaml.Controls.Image;

namespace WhisperUI;

public sealed partial class ImmerseWindow : Window
{
    private AppWindow _apw;
    private OverlappedPresenter _presenter;
    public bool IsClosed { get; private set; } = false;
    /// <summary>
    /// Static, so the last recorded position is shared by every instance and outlives a closed
    /// window. It stays (0, 0) until the window is first moved elsewhere.
    /// </summary>
    public static (int,int) LastPosition = default;

    public event EventHandler RequestRestore;

    public ImmerseWindow()
    {
        this.InitializeComponent();

        // Must run before any use of _apw or _presenter below.
        GetAppWindowAndPresenter();

        _apw.IsShownInSwitchers = false;
        // With the border and title bar removed, the transparent 32-pixel MyTitleBar grid becomes
        // the area the window is dragged by.
        _presenter.SetBorderAndTitleBar(false, false);
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(MyTitleBar);

        var wm = WindowManager.Get(this);
        wm.IsAlwaysOnTop = AppGlobalSettings.FloatWindowAlwaysOnTop;
        wm.IsResizable = AppGlobalSettings.FloatWindowIsResize;
        wm.Height = 180;
        wm.Width = 1280;
        wm.PositionChanged += Wm_PositionChanged;
        wm.WindowMessageReceived += Wm_WindowMessageReceived;
        wm.WindowStateChanged += Wm_WindowStateChanged;

        UpdateCurrentWindowBackground();

        // Later changes to these three settings are applied to the open window; other property
        // names are ignored.
        AppGlobalSettings.PropertyChanged += AppGlobalSettings_PropertyChanged;

        // Every title bar color, caption buttons included, is made transparent so none of the
        // system chrome shows over the content.
        var titleBar = _apw.TitleBar;
        titleBar.BackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ForegroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.InactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.InactiveForegroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonForegroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonInactiveForegroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonHoverBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonHoverForegroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonPressedBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonPressedForegroundColor = Microsoft.UI.Colors.Transparent;

        this.VisibilityChanged += FloatWindow_VisibilityChanged;

        this.Closed += FloatWindow_Closed;
    }

    private void AppGlobalSettings_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        var wm = WindowManager.Get(this);

        if (e.PropertyName == nameof(AppGlobalSettings.FloatWindowAlwaysOnTop))
            wm.IsAlwaysOnTop = AppGlobalSettings.FloatWindowAlwaysOnTop;

        if (e.PropertyName == nameof(AppGlobalSettings.FloatWindowIsResize))
            wm.IsResizable = AppGlobalSettings.FloatWindowIsResize;

        if (e.PropertyName == nameof(AppGlobalSettings.FloatWindowIsTransparent))
            UpdateCurrentWindowBackground();
    }

    private void UpdateCurrentWindowBackground()
    {
        if (AppGlobalSettings.FloatWindowIsTransparent)
        {
            SystemBackdrop = new TransparentTintBackdrop();
        }
        else
        {
            var acrylic = new DesktopAcrylicBackdrop();
            SystemBackdrop = acrylic;
        }
    }

    private void Wm_WindowStateChanged(object? sender, WindowState e)
    {
        // Only a change to Minimized raises RequestRestore; the window does not restore itself
        // here.
        if (e == WindowState.Minimized)
        {
            RequestRestore?.Invoke(this, EventArgs.Empty);
        }
    }

    private void Wm_WindowMessageReceived(object? sender, WinUIEx.Messaging.WindowMessageEventArgs e)
    {
    }

    private void FloatWindow_VisibilityChanged(object sender, WindowVisibilityChangedEventArgs args)
    {
        VisibilityChanged -= FloatWindow_VisibilityChanged;
    }

    public void RestorePosition()
    {
        // Before any move has been recorded, this moves the window to (0, 0), the default of
        // LastPosition.
        AppWindow.Move(new PointInt32(LastPosition.Item1, LastPosition.Item2));
    }

    private void Wm_PositionChanged(object sender, PointInt32 e)
    {
        // A report of (0, 0) is not recorded, so a window at the screen origin never updates
        // LastPosition.
        if (e is { X: 0, Y: 0 })
        {
            return;
        }
        LastPosition = (e.X, e.Y);
    }

    private void FloatWindow_Closed(object sender, WindowEventArgs args)
    {
        AppGlobalSettings.PropertyChanged -= AppGlobalSettings_PropertyChanged;
        IsClosed = true;
    }

    public void GetAppWindowAndPresenter()
    {
        _apw = AppWindow;
        _presenter = _apw.Presenter as OverlappedPresenter;
    }
}
