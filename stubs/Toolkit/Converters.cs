// Stand-in for the maker's toolkit: the toolkit's half of the converter set-up (it keeps the
// visibility factories and the translate function the program hands it), and the helpers the
// program's converters call: theme and device queries, markdown display, glyph names, runtime
// configuration, and JSON/string/collection helpers.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace bosxixi.Toolkit14
{
    public static class FuncConverterX
    {
        public static Func<object>? VisibilityCollapsed { get; private set; }
        public static Func<object>? VisibilityVisible { get; private set; }
        public static Func<string, string>? TranslateFunc { get; private set; }

        /// <summary>Keeps the factories; the named files register no converters of the toolkit's own.</summary>
        public static void InitConverter(Func<object> visibilityCollapsed, Func<object> visibilityVisible, Func<string, string> translate)
        {
            VisibilityCollapsed = visibilityCollapsed;
            VisibilityVisible = visibilityVisible;
            TranslateFunc = translate;
        }
    }

    public static partial class XamarinExtension
    {
        public static bool IsDarkTheme() => Application.Current?.RequestedTheme == ApplicationTheme.Dark;

        public static bool IsiPad => false;

        public static bool IsDROID => false;

        /// <summary>The toolkit's built-in folder and file pictures (none here).</summary>
        public static byte[] folderBits { get; } = Array.Empty<byte>();
        public static byte[] fileBits { get; } = Array.Empty<byte>();

        public static void SetImageSource(Image image, byte[] bits)
        {
            if (bits.Length == 0) return;
            var bitmap = new BitmapImage();
            bitmap.SetSource(new MemoryStream(bits).AsRandomAccessStream());
            image.Source = bitmap;
        }

        public static double GetWindowWidth() => Window.Current?.Bounds.Width ?? 0;
    }

    /// <summary>Shows a message's markdown: here the text as it is, selectable.</summary>
    public static class MarkdownConverter
    {
        public static RichTextBlock ConvertMarkdownToRichTextBlock(string markdown)
        {
            var paragraph = new Paragraph();
            paragraph.Inlines.Add(new Run { Text = markdown });
            var block = new RichTextBlock { IsTextSelectionEnabled = true };
            block.Blocks.Add(paragraph);
            return block;
        }

        public static UIElement GetUIElement(this RichTextBlock block) => block;

        public static Style? GetStyleByName(string name)
            => Application.Current?.Resources.TryGetValue(name, out var style) == true ? style as Style : null;
    }

    public static class WinUIExtension
    {
        public static class ASL_GlyphA
        {
            public const string Stop = "\uE71A";
        }

        public static class ASL_GlyphR
        {
            public const string Microphone = "\uE720";
        }
    }

    /// <summary>The maker's remote configuration files, by name (none here).</summary>
    public static class RuntimeService
    {
        public static Dictionary<string, string> RuntimeConfigs { get; } = new();
    }

    public static class SystemHelper
    {
        public static TValue? TryGetValue<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;
    }

    public interface IDeviceInfoProvider
    {
        string PackageName { get; }
    }

    public static class ConverterHelpers
    {
        public static T[]? GetArrayValue<T>(this JObject jObject, string key) => jObject[key]?.ToObject<T[]>();

        public static string? GetStringValue(this JObject jObject, string key) => jObject[key]?.ToString();

        public static IEnumerable<T> DistinctByEX<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key) => items.DistinctBy(key);

        public static string TakeFirstSentence(this string text)
        {
            var end = text.IndexOfAny(['.', '!', '?', '。']);
            return end < 0 ? text : text[..(end + 1)];
        }

        /// <summary>Translates each comma-separated part.</summary>
        public static string TranslateComma(this string text)
            => string.Join(", ", text.Split(',').Select(c => c.Trim().Translate()));
    }
}

namespace bosxixi.Toolkit
{
    public static class UrlService
    {
        public static string? Get(string key) => bosxixi.Toolkit14.UrlService.Get(key, string.Empty);
    }
}

namespace bosxixi.ScorpioPlayer.Core
{
    public static class Extension
    {
        static readonly string[] pictureTypes = [".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".tif", ".tiff"];

        public static bool IsPictureType(string path) => pictureTypes.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant());
    }
}
