// Stand-in for the maker's toolkit: its cross-platform UI helpers.
namespace bosxixi.Toolkit14
{
    public static partial class XamarinExtension
    {
        public static string Translate(ITranslatable? translatable) => translatable.Translate();

        /// <summary>Lays a translucent layer of the theme's colour over the grid, as a blur would.</summary>
        public static Task AddBlurToGrid(Microsoft.UI.Xaml.Controls.Grid grid, string key, string theme, bool forceUpdate = false)
        {
            var color = theme == "Dark" ? Microsoft.UI.Colors.Black : Microsoft.UI.Colors.White;
            color.A = 0xB0;
            grid.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(color);
            return Task.CompletedTask;
        }

        /// <summary>Opens the link with the system's handler; false when it can't be opened.</summary>
        public static async Task<bool> TryOpenAsync(string link)
        {
            try { return await Windows.System.Launcher.LaunchUriAsync(new Uri(link)); }
            catch (Exception) { return false; }
        }
    }

    /// <summary>Where a page shows messages that the program's parts send it.</summary>
    public static class UIMessageCenter
    {
        public static Action<string>? Action { get; set; }
    }

    /// <summary>Stand-in for the maker's link forwarder: a link named by its parts, on a placeholder host.</summary>
    public static class ForwarderEX
    {
        public static string GetLink(params string[] parts)
            => "https://links.example/" + string.Join("/", parts.Where(p => !string.IsNullOrEmpty(p)));
    }
}
