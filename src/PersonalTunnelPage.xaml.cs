/*
 * Page for the personal tunnel settings, using a view model from the container. The constructor
 * fills labels, headers and button texts from translation keys. It then copies the view model's
 * Token into the password box and writes every later change back to the view model.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>Personal Tunnel: publishes a local TCP service at the server's remote port.</summary>
public sealed partial class PersonalTunnelPage : Page
{
    public PersonalTunnelPageViewModel VM = IOC.Container.GetInstance<PersonalTunnelPageViewModel>();

    public PersonalTunnelPage()
    {
        InitializeComponent();
        PrivacyBadgeText.Text = "PersonalTunnel_PrivacyBadge".Translate();
        PublicEndpointLabel.Text = "PersonalTunnel_PublicEndpoint".Translate();
        CopyButton.Content = "PersonalTunnel_CopyUrl".Translate();
        ConfigTitle.Text = "PersonalTunnel_ConfigTitle".Translate();
        ServerAddrBox.Header = "PersonalTunnel_ServerAddr".Translate();
        ServerPortBox.Header = "PersonalTunnel_ServerPort".Translate();
        TokenBox.Header = "PersonalTunnel_Token".Translate();
        ProxyNameBox.Header = "PersonalTunnel_ProxyName".Translate();
        LocalIpBox.Header = "PersonalTunnel_LocalIp".Translate();
        LocalPortBox.Header = "PersonalTunnel_LocalPort".Translate();
        RemotePortBox.Header = "PersonalTunnel_RemotePort".Translate();
        ConnectButton.Content = "PersonalTunnel_Connect".Translate();
        DisconnectButton.Content = "PersonalTunnel_Disconnect".Translate();
        HowItWorksTitle.Text = "PersonalTunnel_HowItWorks".Translate();
        HowItWorksBody.Text = "PersonalTunnel_HowItWorksBody".Translate();
        // The password box is not bound, so the token is copied in by hand; subscribing afterwards
        // means only later edits are written back to the view model.
        TokenBox.Password = VM.Token;
        TokenBox.PasswordChanged += (s, e) => VM.Token = TokenBox.Password;
    }
}
