/*
 * Sets the page's visible texts from translation keys once InitializeComponent has created the
 * named elements. The preshared-key box is filled from VM.Psk, and each edit is copied back, so
 * the box and the view model, taken from IOC.Container, hold the same value.
 */
using Microsoft.UI.Xaml.Controls;

namespace WhisperUI;

/// <summary>Personal VPN Server: the IKEv2 listener's settings, state, peer count and client hint.</summary>
public sealed partial class PersonalVpnServerPage : Page
{
    public PersonalVpnServerPageViewModel VM = IOC.Container.GetInstance<PersonalVpnServerPageViewModel>();

    public PersonalVpnServerPage()
    {
        InitializeComponent();
        PrivacyBadgeText.Text = "PersonalVpnServer_PrivacyBadge".Translate();
        ConfigTitle.Text = "PersonalVpnServer_ConfigTitle".Translate();
        ListenPortBox.Header = "PersonalVpnServer_ListenPort".Translate();
        PskBox.Header = "PersonalVpnServer_Psk".Translate();
        PublicAddrBox.Header = "PersonalVpnServer_PublicAddr".Translate();
        StartButton.Content = "PersonalVpnServer_Start".Translate();
        StopButton.Content = "PersonalVpnServer_Stop".Translate();
        ClientHintTitle.Text = "PersonalVpnServer_ClientHintTitle".Translate();
        CopyButton.Content = "PersonalVpnServer_Copy".Translate();
        HowItWorksTitle.Text = "PersonalVpnServer_HowItWorks".Translate();
        HowItWorksBody.Text = "PersonalVpnServer_HowItWorksBody".Translate();
        PskBox.Password = VM.Psk;
        // The handler is attached only after the box is seeded, so that initial assignment is not
        // copied back into VM.Psk.
        PskBox.PasswordChanged += (s, e) => VM.Psk = PskBox.Password;
    }
}
