// Stand-in for the maker's toolkit: translatable texts. A key's display name is the one the
// program's LocalizationUI.GetAllTranslatables() lists; an unknown key stays as it is.
using System.Reflection;

namespace bosxixi.Toolkit14
{
    public interface ITranslatable
    {
        string Key { get; set; }
        string DisplayName { get; set; }
    }

    public static partial class Extension
    {
        static Dictionary<string, string>? _names;

        static Dictionary<string, string> Names => _names ??= LoadNames();

        static Dictionary<string, string> LoadNames()
        {
            var names = new Dictionary<string, string>();
            var method = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("WhisperUI.LocalizationUI"))
                .FirstOrDefault(t => t != null)?
                .GetMethod("GetAllTranslatables", BindingFlags.Public | BindingFlags.Static);
            if (method?.Invoke(null, null) is IEnumerable<ITranslatable> all)
                foreach (var t in all) names[t.Key] = t.DisplayName;
            return names;
        }

        public static string Translate(this ITranslatable? translatable) => translatable?.DisplayName ?? string.Empty;

        public static string Translate(this string? key)
        {
            if (key == null) return string.Empty;
            return Names.TryGetValue(key, out var name) ? name : key;
        }
    }
}

namespace bosxixi.Toolkit14
{
    public partial class SetttingsGroup
    {
        public class Translatable : ITranslatable
        {
            public string Key { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
            public override string ToString() => DisplayName;
        }
    }
}
