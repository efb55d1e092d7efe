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
