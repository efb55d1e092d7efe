// Stand-in for the maker's toolkit: the navigation service the photo tools' view models take.
namespace bosxixi.Toolkit14
{
    public interface INavigation { }

    public class NavigationService : INavigation { }
}

namespace bosxixi.Toolkit14
{
    /// <summary>Dialogs on a page's XamlRoot; without a XamlRoot (no window) nothing is shown.</summary>
    public static partial class WinUI3Helper
    {
        public static async Task DisplayDialogAsync(Microsoft.UI.Xaml.XamlRoot? root, string title, string content)
        {
            if (root == null) return;
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog { XamlRoot = root, Title = title, Content = content, CloseButtonText = "OK" };
            await dialog.ShowAsync();
        }

        /// <summary>The same dialog with optional primary and secondary buttons; the primary action runs when its button is pressed.</summary>
        public static async Task DisplayDialogAsync(Microsoft.UI.Xaml.XamlRoot? root, string title, string content,
            string? primaryButtonText, string? secondaryButtonText, Func<Task>? primaryAction)
        {
            if (root == null) return;
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog
            {
                XamlRoot = root, Title = title, Content = content, CloseButtonText = "OK",
                PrimaryButtonText = primaryButtonText ?? string.Empty, SecondaryButtonText = secondaryButtonText ?? string.Empty
            };
            if (await dialog.ShowAsync() == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary && primaryAction != null)
                await primaryAction();
        }
    }
}

namespace bosxixi.Toolkit14
{
    /// <summary>A page that refreshes its data when its menu entry is chosen again.</summary>
    public interface IReloadData
    {
        Task ReloadDataAsync();
    }
}

namespace bosxixi.Toolkit
{
    public static class StringStreamExtension
    {
        /// <summary>The text as a UTF-8 stream, positioned at its start.</summary>
        public static Stream GenerateStreamFromString(this string text) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
    }
}
