using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace WhisperUI;

public static class ViewManagementService
{
    /// <summary>The first element of type T below the given one, depth first.</summary>
    public static T? FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found) return found;
            if (FindVisualChild<T>(child) is T inner) return inner;
        }
        return null;
    }
}
