/*
 * Page for the personal DNS server, bound to a view model taken from the container. The
 * constructor sets each button, header and label from translated localization keys. Each time the
 * page loads, it asks the view model to refresh everything. Removing a zone passes the clicked
 * element's bound item to the view model's remove command.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>Personal DNS Server: the server's state and settings, stats, records, lookup and query log.</summary>
public sealed partial class PersonalDNSServerPage : Page
{
    /// <summary>
    /// Field initializers run before the constructor body, so the view model exists before
    /// InitializeComponent sets up the bindings.
    /// </summary>
    public PersonalDNSServerPageViewModel VM = IOC.Container.GetInstance<PersonalDNSServerPageViewModel>();

    public PersonalDNSServerPage()
    {
        InitializeComponent();
        StartButton.Content = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StartMyServer);
        StopButton.Content = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StopServer);
        ListenAddressBox.Header = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_ListenAddress);
        ListenPortBox.Header = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_ListenPort);
        PortHintText.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_PortHint);
        StatTotalLabel.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatTotal);
        StatLocalLabel.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatLocal);
        StatForwardedLabel.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatForwarded);
        StatNxdomainLabel.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatNxdomain);
        StatUptimeLabel.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_StatUptime);
        CustomRecordsTitle.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_CustomRecords);
        LookupTitle.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_LookupTool);
        ResolveButton.Content = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_Resolve);
        QueryLogTitle.Text = XamarinExtension.Translate(LocalizationUI.PersonalDNSServer_QueryLog);
        // Loaded can fire again whenever the page re-enters the visual tree, so the refresh runs
        // on every showing, not just the first.
        Loaded += (s, e) => VM.RefreshAll();
    }

    private void RemoveZone_Click(object sender, RoutedEventArgs e)
    {
        // The sender's DataContext is the item bound to that row; a sender that is not a
        // FrameworkElement passes null.
        VM.RemoveZoneCommand.Execute((sender as FrameworkElement)?.DataContext);
    }
}
