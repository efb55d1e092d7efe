// Stand-in for the maker's settings-page library (ParallaxGalleryControl's settings UI): the
// settings items' extra fields, the cell view model, the navigation controller's contract and
// the hooks through which the program handles cell events; only what the program's cells call.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace bosxixi.Toolkit14
{
    public partial class SetttingsGroup
    {
        /// <summary>Values the page keeps while it is open.</summary>
        public object? RuntimeSettings { get; set; }

        public partial class Item
        {
            /// <summary>What the item is: "PageGroup", "MultiValue", "NativeHandler", ...</summary>
            public string? Type { get; set; }
            /// <summary>The page the item opens.</summary>
            public SetttingsGroup? Group { get; set; }
        }

        public partial class PlatformExtension
        {
            public string? FallbackIconUrl { get; set; }
        }
    }

    public static class UIHelper
    {
        public static T? FindParent<T>(this DependencyObject child) where T : class
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && parent is not T) parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }

    /// <summary>An item's settings for the iOS-style cells.</summary>
    public class iOSExtension
    {
        public string? Enabled { get; set; }
        public string? FakeButton { get; set; }
        public string? TextColor { get; set; }
        public object? CenterBarSettings { get; set; }
    }
}

namespace ParallaxGalleryControl
{
    using bosxixi.Toolkit14;

    public interface ICellUserControl
    {
        SetttingsGroup.Item CellItem { get; }
    }

    public interface IHasLoading
    {
        object? GetIndicator { get; }
    }

    public class SetttingsGroupEventArgs : EventArgs
    {
        public object? UISource { get; set; }
        public SetttingsGroup? Group { get; set; }
        public SetttingsGroup.Item? SelectedItem { get; set; }
        public object? RuntimeSettings { get; set; }
        public object? Indicator { get; set; }
    }

    /// <summary>What a native handler asks of the page when it is done.</summary>
    public class NativeHandlerInvokeResult
    {
        public bool DismissViewController { get; set; }
        public SetttingsGroup? NewPage { get; set; }
        /// <summary>A follow-up item; a "NativeHandler" one is run next.</summary>
        public SetttingsGroup.Item? Item { get; set; }
    }

    public partial class InitializerOption
    {
        /// <summary>Lets the program see each cell control as it is made.</summary>
        public Action<string, object, SetttingsGroupEventArgs>? UIElementPassthrough { get; set; }
        /// <summary>Runs a "NativeHandler" item's command.</summary>
        public Func<string?, SetttingsGroupEventArgs, Task<NativeHandlerInvokeResult?>?>? NativeHandlerExecutor { get; set; }
    }

    public static class SettingsViewController
    {
        /// <summary>The settings page being shown.</summary>
        public static SetttingsGroup? EditGroup { get; set; }
    }

    /// <summary>A cell's state: its item and the values of its switch or slider.</summary>
    public class CellViewModel : INotifyPropertyChanged
    {
        public SetttingsGroup.Item _item = new();

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler<double>? ValueChanged;

        bool _isOn;
        public bool IsOn
        {
            get => _isOn;
            set { _isOn = value; OnPropertyChanged(); }
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;
        public double Step { get; set; } = 1;

        public void Slider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e) => ValueChanged?.Invoke(this, e.NewValue);

        void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
