// Stand-in for the WinUIEx package, which the registry doesn't serve: the window manager the
// program calls, over the window's own AppWindow and its presenter.
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace WinUIEx
{
    public class WindowManager
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Window, WindowManager> managers = new();
        readonly Window _window;
        double _minWidth, _minHeight;

        WindowManager(Window window)
        {
            _window = window;
            window.AppWindow.Changed += (sender, args) =>
            {
                if (args.DidPositionChange) PositionChanged?.Invoke(this, sender.Position);
                if (args.DidSizeChange) KeepMinSize();
                if (args.DidPresenterChange && Presenter is { } p) WindowStateChanged?.Invoke(this, p.State switch
                {
                    OverlappedPresenterState.Minimized => WindowState.Minimized,
                    OverlappedPresenterState.Maximized => WindowState.Maximized,
                    _ => WindowState.Normal,
                });
            };
        }

        public static WindowManager Get(Window window) => managers.GetValue(window, w => new WindowManager(w));

        public event EventHandler<PointInt32>? PositionChanged;

        OverlappedPresenter? Presenter => _window.AppWindow.Presenter as OverlappedPresenter;

        public bool IsAlwaysOnTop
        {
            get => Presenter?.IsAlwaysOnTop ?? false;
            set { if (Presenter is { } p) p.IsAlwaysOnTop = value; }
        }

        public double Width
        {
            get => _window.AppWindow.Size.Width;
            set => _window.AppWindow.Resize(new SizeInt32((int)value, _window.AppWindow.Size.Height));
        }

        public double Height
        {
            get => _window.AppWindow.Size.Height;
            set => _window.AppWindow.Resize(new SizeInt32(_window.AppWindow.Size.Width, (int)value));
        }

        public double MinWidth
        {
            get => _minWidth;
            set { _minWidth = value; KeepMinSize(); }
        }

        public double MinHeight
        {
            get => _minHeight;
            set { _minHeight = value; KeepMinSize(); }
        }

        double _maxWidth, _maxHeight;

        public double MaxWidth
        {
            get => _maxWidth;
            set { _maxWidth = value; KeepMinSize(); }
        }

        public double MaxHeight
        {
            get => _maxHeight;
            set { _maxHeight = value; KeepMinSize(); }
        }

        public bool IsResizable
        {
            get => Presenter?.IsResizable ?? false;
            set { if (Presenter is { } p) p.IsResizable = value; }
        }

        public event EventHandler<WindowState>? WindowStateChanged;

        /// <summary>Windows messages: there are none here, so it is never raised.</summary>
        public event EventHandler<Messaging.WindowMessageEventArgs>? WindowMessageReceived;

        /// <summary>
        /// In this stub the size limits are kept by resizing the AppWindow after each size change
        /// or limit change, in raw pixels with no DPI scaling, and a maximum of zero means no
        /// limit. WinUIEx applies MinWidth and MaxWidth while the window is sized, through its
        /// window messages.
        /// </summary>
        void KeepMinSize()
        {
            var size = _window.AppWindow.Size;
            var width = Math.Max(Math.Min(size.Width, _maxWidth > 0 ? (int)_maxWidth : int.MaxValue), (int)_minWidth);
            var height = Math.Max(Math.Min(size.Height, _maxHeight > 0 ? (int)_maxHeight : int.MaxValue), (int)_minHeight);
            if (width != size.Width || height != size.Height) _window.AppWindow.Resize(new SizeInt32(width, height));
        }
    }

    public enum WindowState { Normal, Minimized, Maximized }

    /// <summary>A backdrop that lets what is behind the window show: the window's default here.</summary>
    public class TransparentTintBackdrop : Microsoft.UI.Xaml.Media.SystemBackdrop
    {
    }
}

namespace WinUIEx.Messaging
{
    public class WindowMessageEventArgs : EventArgs
    {
    }
}
