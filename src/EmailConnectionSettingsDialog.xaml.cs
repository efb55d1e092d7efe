using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using MailKit.Net.Imap;
using MailKit;
using System.Threading;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;

namespace WhisperUI
{
    public sealed partial class EmailConnectionSettingsDialog : ContentDialog
    {
        private readonly EmailExporterPageViewModel _viewModel;
        
        public EmailConnectionSettingsDialog()
        {
            InitializeComponent();
            
            // Get the view model instance
            _viewModel = IOC.Container.GetInstance<EmailExporterPageViewModel>();
            
            // Populate the dialog with existing values
            IMAPServerTextBox.Text = _viewModel.IMAPServer;
            PortTextBox.Text = _viewModel.Port;
            UsernameTextBox.Text = _viewModel.Username;
            PasswordBox.Password = _viewModel.Password;
            UseSSLCheckBox.IsChecked = _viewModel.UseSSL;
        }

        private async void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // We need to defer the dialog close until our async operation completes
            var deferral = args.GetDeferral();
            args.Cancel = true; // Prevent dialog from closing automatically
            
            try
            {
                // Show testing status
                ConnectionStatusText.Text = "Testing connection...";
                ConnectionStatusText.Foreground = new SolidColorBrush(Colors.Gray);
                
                using (var client = new ImapClient())
                {
                    // Connect to server
                    await client.ConnectAsync(
                        IMAPServerTextBox.Text, 
                        int.Parse(PortTextBox.Text), 
                        UseSSLCheckBox.IsChecked ?? false);
                    
                    // Authenticate
                    await client.AuthenticateAsync(
                        UsernameTextBox.Text, 
                        PasswordBox.Password);
                    
                    // Disconnect gracefully
                    await client.DisconnectAsync(true, default(CancellationToken));
                    
                    // Success - show success message and save settings
                    ConnectionStatusText.Text = "Connection successful!";
                    ConnectionStatusText.Foreground = new SolidColorBrush(Colors.LimeGreen);
                    
                    // Explicitly save settings here
                    SaveToViewModel(true);
                    
                    // Now we can close the dialog
                    this.Hide();
                    
                    // Immediately refresh folders after successful connection
                    _viewModel.RefreshFoldersCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                // Show error message
                ConnectionStatusText.Text = $"Connection failed: {ex.Message}";
                ConnectionStatusText.Foreground = new SolidColorBrush(Colors.Red);
            }
            finally
            {
                // Complete the deferral regardless of outcome
                deferral.Complete();
            }
        }

        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Just save values without testing connection
            SaveToViewModel(false);
        }

        private void SaveToViewModel(bool connectionSuccessful = false)
        {
            // Save the dialog values back to the view model
            _viewModel.IMAPServer = IMAPServerTextBox.Text;
            _viewModel.Port = PortTextBox.Text;
            _viewModel.Username = UsernameTextBox.Text;
            _viewModel.Password = PasswordBox.Password;
            _viewModel.UseSSL = UseSSLCheckBox.IsChecked ?? false;
            
            // If connection was successful, explicitly mark it in the view model
            if (connectionSuccessful)
            {
                _viewModel.IsConnectionSuccessful = true;
                _viewModel.ConnectionStatus = "Connection successful!";
                _viewModel.ConnectionStatusColor = new SolidColorBrush(Colors.LimeGreen);
                
                // Persist settings
                _viewModel.PersistSettings();
            }
        }
    }
}
