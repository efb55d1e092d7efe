// Stand-in for the maker's toolkit: small data types the program names.
namespace bosxixi.Toolkit14
{
    /// <summary>A menu entry: its title key and the page it opens.</summary>
    public class MenuItem : ViewModelBase
    {
        bool _selected;

        public string Title { get; set; } = string.Empty;
        public Type? PageType { get; set; }
        /// <summary>What the page is navigated to with.</summary>
        public object? Parameter { get; set; }

        public bool Selected
        {
            get => _selected;
            set => Set(nameof(Selected), ref _selected, value);
        }

        /// <summary>Tells the bindings that the entry changed.</summary>
        public void Update() => RaisePropertyChanged(nameof(Title), nameof(Selected));

        public override string ToString() => Title;
    }

    public interface IAppSettings
    {
        string UserID { get; set; }
        int ProfileID { get; set; }
        string ProfileIcon { get; set; }
        string DeviceCode { get; set; }
        bool UseConnectedAnimation { get; set; }
        string UserIDTracker { get; set; }
        string SessionId { get; set; }
    }

    public enum SortOption { Popularity, Year, Title, KXRating }

    /// <summary>A colour given by the name of a Colors property, or by #AARRGGBB / #RRGGBB.</summary>
    public class NamedColor
    {
        public NamedColor(string name) => Name = name;
        public string Name { get; }
        public bool IsNamedColor => !IsHexColor;
        public bool IsHexColor => Name.StartsWith('#');

        public Windows.UI.Color HexColor
        {
            get
            {
                var hex = Name.TrimStart('#');
                if (hex.Length == 6) hex = "FF" + hex;
                var v = Convert.ToUInt32(hex, 16);
                return Windows.UI.Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
        }
    }

    public static class Get
    {
        /// <summary>The system colours by name: every public Colors property.</summary>
        public static Dictionary<string, NamedColor> SysColorDic { get; } =
            typeof(Microsoft.UI.Colors).GetProperties().ToDictionary(p => p.Name, p => new NamedColor(p.Name));
    }
}

namespace bosxixi.Toolkit14
{
    /// <summary>A page of settings: groups of items, as the settings files describe them.</summary>
    public partial class SetttingsGroup
    {
        public List<SetttingsGroup>? Settings { get; set; }
        public List<Item>? Items { get; set; }

        /// <summary>One entry of a settings group.</summary>
        public partial class Item
        {
            public string? Key { get; set; }
            public string? DefaultValue { get; set; }
            public PlatformExtension? Extension { get; set; }
        }

        /// <summary>Per-platform values of an item.</summary>
        public partial class PlatformExtension
        {
            public iOSExtension? iOS { get; set; }
        }
    }
}

namespace System
{
    public enum LoginPageType { Login, Register, ForgotPassword }
}

/// <summary>Stand-in for the maker's toolkit: values shared for the whole run.</summary>
public static partial class ConstantValues
{
    public static string SessionId { get; set; } = Guid.NewGuid().ToString();
}
