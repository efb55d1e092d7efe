// Stand-in for the maker's toolkit: the window accessor the speech pages' view models take, and
// the folder of the current local model (GPTCommon), for which this stand-in uses a "models"
// folder in the app-data folder.
namespace bosxixi.Toolkit14
{
    public interface IWindowAccessor { }

    public class WindowAccessor : IWindowAccessor { }

    public static class GPTCommon
    {
        /// <summary>The folder of the current local model (created when missing).</summary>
        public static Task<string> GetCurrentModelGPTPathAsync()
        {
            var folder = Path.Combine(SettingsAccessor.AppDataFolder, "models");
            Directory.CreateDirectory(folder);
            return Task.FromResult(folder);
        }
    }
}

namespace bosxixi.Toolkit14
{
    using System.Collections.ObjectModel;

    public static class SpeechExtension
    {
        public static string[] ReadAllLines(this string text) => text.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }

        public static void AddRangeEX<T>(this ObservableCollection<T> collection, IEnumerable<T> items) => collection.AddRange(items);

        /// <summary>The value of the key, or default when the dictionary lacks it.</summary>
        public static TValue? TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;
    }
}

namespace bosxixi.Toolkit14
{
    /// <summary>Runs the action once when disposed.</summary>
    public sealed class SafeDisposableAction : IDisposable
    {
        Action? _action;

        public SafeDisposableAction(Action action) => _action = action;

        public void Dispose()
        {
            try { Interlocked.Exchange(ref _action, null)?.Invoke(); } catch { }
        }
    }

    public static class Base64Extension
    {
        public static byte[] FromBase64ToBytes(this string value) => Convert.FromBase64String(value);
    }
}

namespace bosxixi.Toolkit14
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>The JSON helpers the speech view models call.</summary>
    public static class SpeechJsonExtension
    {
        /// <summary>The JSON read into the shape of the given (anonymous) object.</summary>
        public static T? FromJSONObject<T>(this string? json, T shape) => json == null ? default : JsonConvert.DeserializeAnonymousType(json, shape);

        public static JObject FromJObject(this string json) => JObject.Parse(json);

        /// <summary>The JSON of the value, indented and/or without null members.</summary>
        public static string ToJSONString(this object? value, bool indented, bool ignoreNull = false)
            => JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = ignoreNull ? NullValueHandling.Ignore : NullValueHandling.Include });

        public static int GetStringStableHashCode(this string value) => SystemExtension.GetStringStableHashCode(value);
    }
}

namespace bosxixi.Toolkit14
{
    public static partial class WinUI3Helper
    {
        /// <summary>A dialog button: its text and what it does.</summary>
        public class DialogButtonAction
        {
            public DialogButtonAction(string text, Action action) { Text = text; Action = action; }
            public string Text { get; }
            public Action Action { get; }
        }

        /// <summary>
        /// A dialog with up to three buttons (null ones left out; none: an OK button); the chosen
        /// one's action runs. Without a XamlRoot (no window) nothing is shown.
        /// </summary>
        public static async Task DisplayDialogAsync(Microsoft.UI.Xaml.XamlRoot? root, string title, object content, params DialogButtonAction?[] buttons)
        {
            if (root == null) return;
            buttons = buttons.Where(b => b != null).ToArray();
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog { XamlRoot = root, Title = title, Content = content };
            if (buttons.Length == 0) dialog.CloseButtonText = "OK";
            if (buttons.Length > 0) dialog.PrimaryButtonText = buttons[0]!.Text;
            if (buttons.Length > 1) dialog.SecondaryButtonText = buttons[1]!.Text;
            if (buttons.Length > 2) dialog.CloseButtonText = buttons[2]!.Text;
            var result = await dialog.ShowAsync();
            var index = result switch
            {
                Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary => 0,
                Microsoft.UI.Xaml.Controls.ContentDialogResult.Secondary => 1,
                _ => 2
            };
            if (index < buttons.Length) buttons[index]!.Action();
        }
    }
}

namespace bosxixi.Toolkit14
{
    /// <summary>Windows virtual-key codes of the keys a hotkey may use.</summary>
    public enum VK
    {
        VK_SPACE = 0x20,
        VK_A = 0x41,
        VK_R = 0x52,
        VK_T = 0x54,
        VK_V = 0x56,
        VK_F1 = 0x70, VK_F2, VK_F3, VK_F4, VK_F5, VK_F6, VK_F7, VK_F8, VK_F9, VK_F10, VK_F11, VK_F12,
    }
}
