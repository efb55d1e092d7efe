// Stand-in for the maker's toolkit: typed preferences, remote settings and compressed storage,
// all kept in the program's settings file (SettingsAccessor). UrlService and the feature flags are
// the maker's remote configuration: here a key is read from the same local settings.
using System.Globalization;
using Newtonsoft.Json;

namespace bosxixi.Toolkit14
{
    public static class Preferences
    {
        static SettingsAccessor Store => Settings.Current;

        public static T Get<T>(string key, T defaultValue)
        {
            var text = Store.GetValue(key);
            if (text == null) return defaultValue;
            try { return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { return defaultValue; }
        }

        public static void Set<T>(string key, T value)
            => Store.SetValue(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    public static class SettingService
    {
        public static T Get<T>(string key, T defaultValue)
        {
            var text = Settings.Current.GetValue(key);
            return text == null ? defaultValue : JsonConvert.DeserializeObject<T>(text) ?? defaultValue;
        }

        public static void Set<T>(string key, T value) => Settings.Current.SetValue(key, JsonConvert.SerializeObject(value));
    }

    public static class UrlService
    {
        public static string Get(string key, string defaultValue) => Settings.Current.GetValue(key).IfEmptyUse(defaultValue);
    }

    public static class extensionfeatureflag
    {
        public static string? GetFeatureFlag(string name) => Settings.Current.GetValue("FeatureFlag_" + name);
    }

    public static class DefaultValue
    {
        public const string SubtitleCustomFontColor = "#FFFFFF";
    }

    /// <summary>Values kept under one storage name, as JSON, in the settings file.</summary>
    public class CompressedStorage
    {
        public enum Storage { ID }

        readonly Storage _storage;

        public CompressedStorage(Storage storage) => _storage = storage;

        public T? TryGet<T>(string key)
        {
            var text = Settings.Current.GetValue($"{_storage}_{key}");
            return text == null ? default : JsonConvert.DeserializeObject<T>(text);
        }

        public void TrySet<T>(string key, T value) => Settings.Current.SetValue($"{_storage}_{key}", JsonConvert.SerializeObject(value));
    }

    /// <summary>The settings file shared by the helpers above.</summary>
    static class Settings
    {
        static SettingsAccessor? _current;
        public static SettingsAccessor Current => _current ??= new SettingsAccessor();
    }

    public static class StringExtension
    {
        public static double? ToDoubleInvariantCulture(this string? value)
            => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    }

    public static class ExtInternal
    {
        public static string Translate(string key) => key.Translate();
    }
}
