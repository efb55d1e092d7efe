// Stand-in for the maker's toolkit: helpers the speech pages' view models call.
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
        public static JObject FromJObject(this string json) => JObject.Parse(json);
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
