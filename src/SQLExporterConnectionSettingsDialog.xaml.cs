/*
 * Code-behind for the SQL Server connection dialog, reading and writing one shared
 * SQLDatabaseExporterPageViewModel. The constructor copies the view model's fields into the
 * controls, and choosing a saved profile overwrites them. SaveToViewModel writes the controls
 * back. Test Connection keeps the dialog open, builds a connection string from the current
 * controls, runs a trivial query, and copies the values back and sets IsConnectionSuccessful only
 * when that query succeeds. Save copies the values back without testing and lets the dialog close.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace WhisperUI
{
    public sealed partial class SQLExporterConnectionSettingsDialog : ContentDialog
    {
        /// <summary>
        /// Source and destination of every field the dialog edits; profile saves and deletes also
        /// run through its commands.
        /// </summary>
        private readonly SQLDatabaseExporterPageViewModel _viewModel;

        public SQLExporterConnectionSettingsDialog()
        {
            InitializeComponent();
            _viewModel = IOC.Container.GetInstance<SQLDatabaseExporterPageViewModel>();
            
            ServerTextBox.Text = _viewModel.ServerAddress;
            PortTextBox.Text = _viewModel.ServerPort;
            DatabaseTextBox.Text = _viewModel.DatabaseName;
            AuthTypeComboBox.SelectedIndex = _viewModel.AuthTypeIndex;
            UsernameTextBox.Text = _viewModel.Username;
            PasswordBox.Password = _viewModel.Password;
            ProfileNameTextBox.Text = _viewModel.ProfileName;

            LoadProfiles();
            // Called explicitly so the credential panels match the loaded auth type whether or not
            // setting SelectedIndex raised SelectionChanged.
            UpdateCredentialsVisibility();
        }

        private void LoadProfiles()
        {
            // Rebuilds the list from scratch and stores each profile in Tag, which the selection
            // and delete handlers read back. Clearing also clears the selection and raises
            // SelectionChanged with no item.
            ProfileComboBox.Items.Clear();
            foreach (var profile in _viewModel.Profiles)
            {
                ProfileComboBox.Items.Add(new ComboBoxItem 
                { 
                    Content = profile.Name,
                    Tag = profile 
                });
            }
        }

        private void ProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The guard makes a cleared selection, such as one caused by LoadProfiles, a no-op
            // instead of blanking the fields.
            if (ProfileComboBox.SelectedItem is ComboBoxItem item && 
                item.Tag is ConnectionProfile profile)
            {
                ServerTextBox.Text = profile.ServerAddress;
                PortTextBox.Text = profile.ServerPort;
                DatabaseTextBox.Text = profile.DatabaseName;
                AuthTypeComboBox.SelectedIndex = profile.AuthTypeIndex;
                UsernameTextBox.Text = profile.Username;
                // A stored profile may have no password, so null is mapped to an empty string
                // before it reaches the PasswordBox.
                PasswordBox.Password = profile.Password ?? string.Empty;
                ProfileNameTextBox.Text = profile.Name;
                UpdateCredentialsVisibility();
            }
        }

        private void AuthTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCredentialsVisibility();
        }

        private void UpdateCredentialsVisibility()
        {
            // Index 1 is SQL Server Authentication, going by the item order in the markup, so only
            // that choice shows username and password.
            Microsoft.UI.Xaml.Visibility visibility = 
                AuthTypeComboBox.SelectedIndex == 1 ? 
                    Microsoft.UI.Xaml.Visibility.Visible : 
                    Microsoft.UI.Xaml.Visibility.Collapsed;
            // SelectionChanged can fire inside InitializeComponent, before the panels declared
            // later in the markup are assigned, so the panels may still be null here.
            if (CredentialsPanel != null)
                CredentialsPanel.Visibility = visibility;
            if (PasswordPanel != null)
                PasswordPanel.Visibility = visibility;
        }

        private async void SaveProfile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ProfileNameTextBox.Text))
            {
                ConnectionStatusText.Text = "Please enter a profile name";
                ConnectionStatusText.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Orange);
                return;
            }

            // The command saves from view model state, so every field and the name are copied in
            // before it runs.
            SaveToViewModel();
            _viewModel.ProfileName = ProfileNameTextBox.Text;
            
            // The command runs on a worker thread. The await resumes on the UI thread, where the
            // list is reloaded to show the saved profile.
            await Task.Run(() => _viewModel.SaveProfileCommand.Execute(null));
            LoadProfiles();
            ConnectionStatusText.Text = $"Profile '{ProfileNameTextBox.Text}' saved";
            ConnectionStatusText.Foreground = new SolidColorBrush(Microsoft.UI.Colors.LimeGreen);
        }

        private async void DeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileComboBox.SelectedItem is ComboBoxItem item && 
                item.Tag is ConnectionProfile profile)
            {
                // The delete command is handed its target through SelectedProfile, so this must be
                // set first.
                _viewModel.SelectedProfile = profile;
                await Task.Run(() => _viewModel.DeleteProfileCommand.Execute(null));
                LoadProfiles();
                ConnectionStatusText.Text = "Profile deleted";
                ConnectionStatusText.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray);
            }
        }

        private async void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancel keeps the dialog open so the result can be shown. The deferral holds the
            // close decision until the async test ends, and finally completes it even on failure.
            var deferral = args.GetDeferral();
            args.Cancel = true;

            try
            {
                ConnectionStatusText.Text = "Testing connection...";
                ConnectionStatusText.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Gray);

                var connectionString = BuildConnectionString();
                
                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync();
                    // A query proves the server answers, not only that the login was accepted.
                    var command = new SqlCommand("SELECT 1", connection);
                    await command.ExecuteScalarAsync();
                }

                ConnectionStatusText.Text = "Connection successful!";
                ConnectionStatusText.Foreground = new SolidColorBrush(Microsoft.UI.Colors.LimeGreen);
                
                // Values reach the view model only after a successful test. On failure only the
                // flag is cleared.
                SaveToViewModel();
                _viewModel.IsConnectionSuccessful = true;
            }
            catch (Exception ex)
            {
                ConnectionStatusText.Text = $"Connection failed: {ex.Message}";
                ConnectionStatusText.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Red);
                _viewModel.IsConnectionSuccessful = false;
            }
            finally
            {
                deferral.Complete();
            }
        }

        /// <summary>
        /// The dialog closes here without a test, and IsConnectionSuccessful keeps its earlier
        /// value.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            SaveToViewModel();
        }

        private void SaveToViewModel()
        {
            _viewModel.ServerAddress = ServerTextBox.Text;
            _viewModel.ServerPort = PortTextBox.Text;
            _viewModel.DatabaseName = DatabaseTextBox.Text;
            _viewModel.AuthTypeIndex = AuthTypeComboBox.SelectedIndex;
            _viewModel.Username = UsernameTextBox.Text;
            _viewModel.Password = PasswordBox.Password;
        }

        private string BuildConnectionString()
        {
            var dataSource = ServerTextBox.Text;
            // A port is appended in SqlClient's "server,port" form. For example, Server "db01"
            // with Port "1433" gives "db01,1433", while a blank or non-numeric port such as "abc"
            // leaves just "db01".
            if (!string.IsNullOrWhiteSpace(PortTextBox.Text) && int.TryParse(PortTextBox.Text, out int port))
                dataSource = $"{ServerTextBox.Text},{port}";

            var builder = new SqlConnectionStringBuilder
            {
                DataSource = dataSource,
                InitialCatalog = DatabaseTextBox.Text,
                IntegratedSecurity = AuthTypeComboBox.SelectedIndex == 0
            };

            // Credentials are added only for SQL authentication, so a username left in the hidden
            // box is not sent with Windows authentication.
            if (AuthTypeComboBox.SelectedIndex == 1)
            {
                builder.UserID = UsernameTextBox.Text;
                builder.Password = PasswordBox.Password;
            }

            return builder.ConnectionString;
        }
    }
}
