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

        public Task SetValueAsync(string key, string value)
        {
            _store.SetValue(key, value);
            return Task.CompletedTask;
        }
    }
}
