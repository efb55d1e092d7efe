/*
 * Hosts the SQL query builder, whose view model comes from the IOC container, and opens the
 * connection settings dialog from a button.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

public sealed partial class AISQLQueryBuilderPage : Page
{
    public AISQLQueryBuilderPageViewModel VM = IOC.Container.GetInstance<AISQLQueryBuilderPageViewModel>();

    public AISQLQueryBuilderPage()
    {
        InitializeComponent();
    }

    private async void Settings_Click(object sender, RoutedEventArgs e)
    {
        // The dialog gets this page's XamlRoot so it opens over this page's window.
        await new SQLConnectionSettingsDialog { XamlRoot = XamlRoot }.ShowAsync();
    }
}
