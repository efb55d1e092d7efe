// Stand-in for the maker's cloud key/value store (MoviesFinder), which can't be had: the values
// of each user and profile are kept in a JSON file under the app-data folder.
namespace MoviesFinder
{
    public class FinderServiceX
    {
        readonly bosxixi.Toolkit14.SettingsAccessor _store;

        FinderServiceX(string name) => _store = new bosxixi.Toolkit14.SettingsAccessor(
            Path.Combine(bosxixi.Toolkit14.SettingsAccessor.AppDataFolder, "finder", $"{name}.json"));

        public static FinderServiceX Create(string? userId = null, int profileId = 0) => new($"{userId}_{profileId}");

        public Task<bool> SetValueAsync(string key, string value)
        {
            _store.SetValue(key, value);
            return Task.FromResult(true);
        }

        /// <summary>The value under the key and those under keys that extend it with "_".</summary>
        public Task<List<string>> GetValuesAsync(string key, bool useCache)
            => Task.FromResult(_store.GetValues(key));

        /// <summary>The key of the devices linked to this user; each device's name lies under DevicesKeyFull.</summary>
        public string DevicesKey => "SMF_LinkedDevices";

        public string DevicesKeyFull(string deviceCode) => $"{DevicesKey}_{deviceCode}";
    }

    /// <summary>One choice of a selection list: its label, the item it stands for, and what picking it does.</summary>
    public class SelectionItem
    {
        public string? DisplayName { get; set; }
        public object? Payload { get; set; }
        public Action<object>? Action { get; set; }
    }
}
