using Microsoft.UI.Xaml.Controls;

namespace WhisperUI
{
    /// <summary>
    /// The page that lets the user pick one of the suite's apps; the logo controls' back button
    /// returns to it. Its picker isn't part of this program, so it shows nothing.
    /// </summary>
    public sealed partial class AppSelectionPage : Page
    {
    }
}
