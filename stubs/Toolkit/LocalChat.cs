// Stand-in for the maker's toolkit and its LLM, gallery-control and animation libraries: the
// pieces the local LLM chat pages (Llama2ChatPage, GemmaAIChatPage) call. HTTP helpers do plain
// requests; hosted GPT clients, which can't be had, say they are unavailable.
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace bosxixi.Toolkit14
{
    public static partial class Extension
    {
        static readonly HttpClient _http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>The body of a GET, or null when the request fails.</summary>
        public static async Task<string?> GetUrlStringAsync(string url, Dictionary<string, string>? headers = null, TimeSpan? timeout = null)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                return await SendAsync(request, headers, timeout);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>POSTs the JSON text (or the given content) and returns the body, or null when the request fails.</summary>
        public static async Task<string?> PostUrlStringAsync(string url, string? json, bool useJson, TimeSpan? timeout = null,
            HttpContent? content = null, Dictionary<string, string>? headers = null, string? contentType = null)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = content ?? new StringContent(json ?? string.Empty, System.Text.Encoding.UTF8, contentType ?? "application/json");
                return await SendAsync(request, headers, timeout);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static async Task<string?> SendAsync(HttpRequestMessage request, Dictionary<string, string>? headers, TimeSpan? timeout)
        {
            if (headers != null)
                foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            using var cts = new CancellationTokenSource(timeout ?? TimeSpan.FromSeconds(100));
            using var response = await _http.SendAsync(request, cts.Token);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadAsStringAsync(cts.Token);
        }

        public static T? TryFromJSONObject<T>(this string? json)
        {
            try { return json == null ? default : JsonConvert.DeserializeObject<T>(json); }
            catch (Exception) { return default; }
        }

        public static JObject? TryFromJObject(this string? json)
        {
            try { return json == null ? null : JObject.Parse(json); }
            catch (Exception) { return null; }
        }

        /// <summary>Reads the JSON into an object shaped like the template (an anonymous type); the template itself when the text isn't that JSON.</summary>
        public static T FromJSONObject<T>(this string? json, T template)
        {
            try { return (json == null ? default : JsonConvert.DeserializeAnonymousType(json, template)) ?? template; }
            catch (JsonException) { return template; }
        }

        public static string ToJSONString(this object? value, bool indented, bool ignoreNulls = false)
            => JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include });

        static readonly string[] _pictureTypes = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp", ".tif", ".tiff", ".heic", ".ico" };

        /// <summary>True when the file name or extension is a picture's.</summary>
        public static bool IsPictureType(this string? nameOrExtension)
            => nameOrExtension != null && _pictureTypes.Contains(Path.GetExtension(nameOrExtension).IfEmptyUse(nameOrExtension).ToLowerInvariant());

        public static int GetStringStableHashCode(this string value) => System.SystemExtension.GetStringStableHashCode(value);
    }

    public static partial class XamarinExtension
    {
        public static void SetClipboard(string text)
        {
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }
    }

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
            if (buttons.Length > 0) dialog.PrimaryButtonText = buttons[0].Text;
            if (buttons.Length > 1) dialog.SecondaryButtonText = buttons[1].Text;
            if (buttons.Length > 2) dialog.CloseButtonText = buttons[2].Text;
            var result = await dialog.ShowAsync();
            var index = result switch
            {
                Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary => 0,
                Microsoft.UI.Xaml.Controls.ContentDialogResult.Secondary => 1,
                _ => 2
            };
            if (index < buttons.Length) buttons[index]!.Action();
        }

        /// <summary>Shows the control in a dialog with the view model as its data; false without a XamlRoot.</summary>
        public static async Task<bool> DisplayDialogAsync(Microsoft.UI.Xaml.XamlRoot? root, Microsoft.UI.Xaml.Controls.Control control, object viewModel)
        {
            if (root == null) return false;
            control.DataContext = viewModel;
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog { XamlRoot = root, Content = control, CloseButtonText = "OK" };
            await dialog.ShowAsync();
            return true;
        }
    }

    /// <summary>The maker's settings dialog content.</summary>
    public class LogoControl : Microsoft.UI.Xaml.Controls.ContentControl { }

    public static class SettingsUIHelper
    {
        /// <summary>The page of that file name, or null when the file isn't there.</summary>
        public static async Task<SetttingsGroup?> GetByNameAsync(string name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name);
            if (!File.Exists(path)) return null;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SetttingsGroup>(await File.ReadAllTextAsync(path));
        }

        /// <summary>Drops the items the installed app doesn't offer: none are marked here.</summary>
        public static void CleanGroupInApp(SetttingsGroup? group, Func<SetttingsGroup.Item, bool>? caseLogic) { }
    }

}

namespace ParallaxGalleryControl
{
    /// <summary>The maker's gallery control (the chat pages only name the type).</summary>
    public class ParallaxGallery : Microsoft.UI.Xaml.Controls.UserControl { }

    /// <summary>The gallery's media size names (imported statically by the chat page, nothing used).</summary>
    public static class MediaSize { }

    /// <summary>Drives the settings dialog of the maker's settings UI; shown, it lists the group's title and item keys.</summary>
    public class SettingsUINavigationController : Microsoft.UI.Xaml.Controls.UserControl, IHasLoading
    {
        public SettingsUINavigationController(bosxixi.Toolkit14.SetttingsGroup settings)
        {
            Settings = settings;
            var panel = new Microsoft.UI.Xaml.Controls.StackPanel { Spacing = 8 };
            panel.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = bosxixi.Toolkit14.Extension.Translate(settings.Title ?? settings.Key ?? string.Empty) });
            foreach (var item in settings.Items ?? []) panel.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = bosxixi.Toolkit14.Extension.Translate(item.Key ?? string.Empty) });
            Content = panel;
        }

        public bosxixi.Toolkit14.SetttingsGroup Settings { get; }
        public int Version { get; set; }
        public event EventHandler<object>? GotFocusableControl;

        readonly Stack<bosxixi.Toolkit14.SetttingsGroup> pages = new();

        public bosxixi.Toolkit14.SetttingsGroup? CurrentGroup => pages.Count > 0 ? pages.Peek() : Settings;

        public object? GetIndicator => null;

        public void NavToGroup(bosxixi.Toolkit14.SetttingsGroup group)
        {
            pages.Push(group);
            SettingsViewController.EditGroup = group;
        }
    }
}

// Namespaces the chat pages import without using any of their members.
namespace PivotParallaxTransitions
{
    public static class PivotParallaxTransitionsNamespace { }
}

namespace CommunityToolkit.WinUI.Animations
{
    public static class AnimationsNamespace { }
}

namespace WinUIEx.Messaging
{
    public static class MessagingNamespace { }
}

namespace bosxixi.LorroVex.Core
{
    /// <summary>
    /// An answer that arrives word by word: the producer adds words to the enumerator; a reader
    /// gets them as they come. ReadyCallback runs when the first word is there; FinishedCallback
    /// is called with the full answer and ends the reading.
    /// </summary>
    public class WordsIAsyncEnumerable : IAsyncEnumerable<string>
    {
        readonly WordsIAsyncEnumerator _content;
        Action? _ready;
        Action<string>? _finished;

        public WordsIAsyncEnumerable(WordsIAsyncEnumerator content)
        {
            _content = content;
            _content.FirstItem += () => _ready?.Invoke();
        }

        public Action? ReadyCallback
        {
            get => _ready;
            set
            {
                _ready = value;
                if (_content.HasItems) value?.Invoke();
            }
        }

        public Action<string>? FinishedCallback
        {
            get => c => { _content.Complete(); _finished?.Invoke(c); };
            set => _finished = value;
        }

        public IAsyncEnumerator<string> GetAsyncEnumerator(CancellationToken cancellationToken = default)
            => _content.Read(cancellationToken).GetAsyncEnumerator(cancellationToken);

        public class WordsIAsyncEnumerator
        {
            readonly Channel<string> _channel = Channel.CreateUnbounded<string>();
            int _count;
            internal event Action? FirstItem;

            /// <summary>Reading stops when no word came for this many seconds.</summary>
            public int StopSeconds { get; set; } = 60;

            internal bool HasItems => _count > 0;

            public void AddItem(string word)
            {
                _channel.Writer.TryWrite(word);
                if (Interlocked.Increment(ref _count) == 1) FirstItem?.Invoke();
            }

            internal void Complete() => _channel.Writer.TryComplete();

            internal async IAsyncEnumerable<string> Read([EnumeratorCancellation] CancellationToken token)
            {
                while (true)
                {
                    using var wait = CancellationTokenSource.CreateLinkedTokenSource(token);
                    wait.CancelAfter(TimeSpan.FromSeconds(StopSeconds));
                    bool more;
                    try { more = await _channel.Reader.WaitToReadAsync(wait.Token); }
                    catch (OperationCanceledException) { yield break; }
                    if (!more) yield break;
                    while (_channel.Reader.TryRead(out var word)) yield return word;
                }
            }
        }
    }

    /// <summary>A chat model client.</summary>
    public interface IGPTClient
    {
        string ModelName { get; }
        Task<bool> CreateNewSession(string prompt);
        IAsyncEnumerable<string> InferAsync(string prompt, string? systemPrompt, CancellationToken token);
    }
}

namespace LorroVex.Core
{
    using bosxixi.LorroVex.Core;

    /// <summary>The hosted Groq model, which can't be had here: no session is ever created.</summary>
    public class GroqGPTClient : IGPTClient
    {
        public GroqGPTClient(bosxixi.Toolkit14.ICustomEvent customEvent) { }
        public string ModelName => "Groq (unavailable)";
        public Task<bool> CreateNewSession(string prompt) => Task.FromResult(false);
        public IAsyncEnumerable<string> InferAsync(string prompt, string? systemPrompt, CancellationToken token)
            => throw new NotSupportedException("The Groq service is unavailable.");
    }

    /// <summary>The Azure OpenAI model, which can't be had here: no session is ever created.</summary>
    public class AzureAIGPTClient : IGPTClient
    {
        public AzureAIGPTClient(bosxixi.Toolkit14.ICustomEvent customEvent) { }
        public string ModelName => "Azure OpenAI (unavailable)";
        public Task<bool> CreateNewSession(string prompt) => Task.FromResult(false);
        public IAsyncEnumerable<string> InferAsync(string prompt, string? systemPrompt, CancellationToken token)
            => throw new NotSupportedException("The Azure OpenAI service is unavailable.");
    }
}
