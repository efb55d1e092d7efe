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
    }
}
