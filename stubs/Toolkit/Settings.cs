// Stand-in for the maker's toolkit: settings kept as a key/value JSON file under the user's
// app-data folder (WHISPERUI_DATA_DIR overrides the folder).
using Newtonsoft.Json;

namespace bosxixi.Toolkit14
{
    public class SettingsAccessor
    {
        readonly object _lock = new();
        readonly string _path;
        Dictionary<string, string?> _values;

        public SettingsAccessor() : this(Path.Combine(AppDataFolder, "settings.json")) { }

        public SettingsAccessor(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string?>>(File.ReadAllText(path)) ?? new()
                : new();
        }

        public static string AppDataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("WHISPERUI_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WhisperUI");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public string? GetValue(string key, string? defaultValue = null)
        {
            lock (_lock) return _values.TryGetValue(key, out var v) && v != null ? v : defaultValue;
        }

        public List<string> GetValues(string key)
        {
            lock (_lock)
                return _values.Where(p => p.Value != null && (p.Key == key || p.Key.StartsWith(key + "_")))
                    .Select(p => p.Value!).ToList();
        }

        public bool GetBool(string key, bool defaultValue)
            => bool.TryParse(GetValue(key), out var b) ? b : defaultValue;

        public void SetValue(string key, string? value)
        {
            lock (_lock)
            {
                _values[key] = value;
                Save();
            }
        }

        public void ResetAll()
        {
            lock (_lock)
            {
                _values.Clear();
                Save();
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }
    }
}
