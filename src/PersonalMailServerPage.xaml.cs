/*
 * Shows a page whose only code-behind action opens a mail-server settings dialog built entirely in
 * code and hands the edited values to a view model. The click handler fills each control from the
 * view model's current properties and shows the dialog. Only when the primary button is chosen
 * does it copy every field back and await the view model's test-and-connect call. Cancelling
 * leaves the view model unchanged.
 */
namespace WhisperUI;

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

public sealed partial class PersonalMailServerPage : Page
{
    /// <summary>
    /// Resolved from the container when the field initializer runs, which is before the constructor
    /// body, so it already exists when InitializeComponent runs.
    /// </summary>
    public PersonalMailServerPageViewModel VM = IOC.Container.GetInstance<PersonalMailServerPageViewModel>();

    public PersonalMailServerPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Async void because it is an event handler; the page does not wait for the dialog or the
    /// connection test to finish.
    /// </summary>
    private async void OpenServerSettingsDialog_Click(object sender, RoutedEventArgs e)
    {
        // WinUI needs XamlRoot on a ContentDialog created in code, otherwise ShowAsync fails; it
        // is taken from this page so the dialog opens over the page's window.
        ContentDialog settingsDialog = new()
        {
            Title = Extension.Translate("PersonalMailServer_ServerSettings"),
            PrimaryButtonText = Extension.Translate("PersonalMailServer_TestAndSave"),
            CloseButtonText = Extension.Translate("PersonalMailServer_Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = this.XamlRoot,
        };

        StackPanel settingsPanel = new()
        {
            Spacing = 12,
            MinWidth = 400,
        };

        TextBlock smtpSectionLabel = new()
        {
            Text = Extension.Translate("PersonalMailServer_SMTPOutgoing"),
            FontSize = 16,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
        };
        settingsPanel.Children.Add(smtpSectionLabel);

        TextBox smtpServerBox = new()
        {
            Header = Extension.Translate("PersonalMailServer_SMTPServer"),
            Text = VM.SMTPServer,
            PlaceholderText = "smtp.example.com",
        };
        settingsPanel.Children.Add(smtpServerBox);

        // The port stays plain text, so whatever is typed, including an empty or non-numeric
        // value, reaches the view model unparsed.
        TextBox smtpPortBox = new()
        {
            Header = Extension.Translate("PersonalMailServer_SMTPPort"),
            Text = VM.SMTPPort,
            PlaceholderText = "587",
        };
        settingsPanel.Children.Add(smtpPortBox);

        TextBlock imapSectionLabel = new()
        {
            Text = Extension.Translate("PersonalMailServer_IMAPIncoming"),
            FontSize = 16,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 0),
        };
        settingsPanel.Children.Add(imapSectionLabel);

        TextBox imapServerBox = new()
        {
            Header = Extension.Translate("PersonalMailServer_IMAPServer"),
            Text = VM.IMAPServer,
            PlaceholderText = "imap.example.com",
        };
        settingsPanel.Children.Add(imapServerBox);

        TextBox imapPortBox = new()
        {
            Header = Extension.Translate("PersonalMailServer_IMAPPort"),
            Text = VM.IMAPPort,
            PlaceholderText = "993",
        };
        settingsPanel.Children.Add(imapPortBox);

        TextBlock credentialsLabel = new()
        {
            Text = Extension.Translate("PersonalMailServer_Credentials"),
            FontSize = 16,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 0),
        };
        settingsPanel.Children.Add(credentialsLabel);

        TextBox usernameBox = new()
        {
            Header = Extension.Translate("PersonalMailServer_Username"),
            Text = VM.Username,
            PlaceholderText = "user@example.com",
        };
        settingsPanel.Children.Add(usernameBox);

        // The stored password is shown in a PasswordBox, which masks it; it is read back through
        // Password, not Text.
        PasswordBox passwordBox = new()
        {
            Header = Extension.Translate("PersonalMailServer_Password"),
            Password = VM.Password,
        };
        settingsPanel.Children.Add(passwordBox);

        ToggleSwitch useSSLToggle = new()
        {
            Header = Extension.Translate("PersonalMailServer_UseSSL"),
            IsOn = VM.UseSSL,
        };
        settingsPanel.Children.Add(useSSLToggle);

        // MaxHeight of 480 with automatic vertical scrolling keeps the long form inside the
        // dialog, and disabled horizontal scrolling keeps the fields at the panel's width.
        ScrollViewer scrollViewer = new()
        {
            Content = settingsPanel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            MaxHeight = 480,
        };

        settingsDialog.Content = scrollViewer;

        // ShowAsync returns Primary for Test and Save and None for Cancel or Escape.
        ContentDialogResult dialogResult = await settingsDialog.ShowAsync();
        if (dialogResult == ContentDialogResult.Primary)
        {
            // All fields are written before the await below, so TestAndConnectAsync works with the
            // edited values and not the ones shown when the dialog opened.
            VM.SMTPServer = smtpServerBox.Text;
            VM.SMTPPort = smtpPortBox.Text;
            VM.IMAPServer = imapServerBox.Text;
            VM.IMAPPort = imapPortBox.Text;
            VM.Username = usernameBox.Text;
            VM.Password = passwordBox.Password;
            VM.UseSSL = useSSLToggle.IsOn;
            await VM.TestAndConnectAsync();
        }
    }
}
