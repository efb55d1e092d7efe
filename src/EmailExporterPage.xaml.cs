/*
 * Binds to the shared email exporter view model taken from the container. It opens the connection
 * settings dialog on this page's XamlRoot and awaits it until it closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>Email exporter: the IMAP account's connection settings and folders.</summary>
public sealed partial class EmailExporterPage : Page
{
    public EmailExporterPageViewModel VM = IOC.Container.GetInstance<EmailExporterPageViewModel>();

    public EmailExporterPage()
    {
        InitializeComponent();
    }

    private async void OpenConnectionSettings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new EmailConnectionSettingsDialog { XamlRoot = this.XamlRoot };
        await dialog.ShowAsync();
    }
}
