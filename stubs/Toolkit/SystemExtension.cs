// Stand-in for the maker's toolkit: the general helpers the program calls on strings,
// collections and JSON.
using System.Collections;
using Newtonsoft.Json;

namespace System
{
    public static class SystemExtension
    {
        public static string IfEmptyUse(this string? value, string fallback)
            => string.IsNullOrEmpty(value) ? fallback : value;

        public static bool IsEmptyItems(this string? value) => string.IsNullOrEmpty(value);

        public static bool IsNotEmptyItems(this string? value) => !string.IsNullOrEmpty(value);

        public static bool IsEmptyItems(this IEnumerable? items) => items == null || !items.GetEnumerator().MoveNext();

        public static bool IsNotEmptyItems(this IEnumerable? items) => !items.IsEmptyItems();

        public static bool IsEqualToInsensitive(this string? value, string? other)
            => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static double? AsDouble(this string? value)
            => double.TryParse(value, Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, out var d)
               || double.TryParse(value, out d) ? d : null;

        public static int? AsInt(this string? value) => int.TryParse(value, out var i) ? i : null;

        public static string ToJSONString(this object? value) => JsonConvert.SerializeObject(value);

        public static T? FromJSONObject<T>(this string? json) => json == null ? default : JsonConvert.DeserializeObject<T>(json);

        public static string ToBase64(this string value) => Convert.ToBase64String(Text.Encoding.UTF8.GetBytes(value));

        /// <summary>A hash of the string that is the same in every run of the program.</summary>
        public static int GetStringStableHashCode(string value)
        {
            unchecked
            {
                int hash = 23;
                foreach (var c in value) hash = hash * 31 + c;
                return hash;
            }
        }

        /// <summary>A new file name in the temporary folder with the given extension.</summary>
        public static string GetTmpFileWithExtension(string extension)
            => IO.Path.Combine(IO.Path.GetTempPath(), $"{Guid.NewGuid():N}.{extension.TrimStart('.')}");

        public static string FromBase64(this string value) => Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }
}
