/*
 * Copies a database connection between a shared view model and the form: the constructor fills the
 * controls from the view model, a saved profile can refill them, and SaveToViewModel writes them
 * back. Connect builds a connection string through the provider for the chosen database type and
 * tests it while the dialog stays open. The form is stored in the view model only when that test
 * succeeds. Save and Delete run the view model's profile commands on a background thread and then
 * rebuild the profile list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using WhisperUI.Services.DatabaseProviders;

namespace WhisperUI;

/// <summary>
/// SQL database connection settings dialog with multi-database support
/// </summary>
public sealed partial class SQLConnectionSettingsDialog : ContentDialog
{
    /// <summary>
    /// Resolved from the IOC container; every read and write of connection fields in this dialog
    /// goes through this one instance.
    /// </summary>
    private readonly AISQLQueryBuilderPageViewModel _viewModel;

    public SQLConnectionSettingsDialog()
    {
        InitializeComponent();

        _viewModel = IOC.Container.GetInstance<AISQLQueryBuilderPageViewModel>();

        // Load connection settings from the ViewModel
        DatabaseTypeComboBox.SelectedIndex = (int)_viewModel.DatabaseType;
        ServerTextBox.Text = _viewModel.ServerAddress;
        PortTextBox.Text = _viewModel.ServerPort;
        DatabaseTextBox.Text = _viewModel.DatabaseName;
        AuthTypeComboBox.SelectedIndex = _viewModel.AuthTypeIndex;
        UsernameTextBox.Text = _viewModel.Username;
        PasswordBox.Password = _viewModel.Password;
        ProfileNameTextBox.Text = _viewModel.ProfileName;

        // Load saved profiles
        LoadProfiles();

        // Update UI based on auth type
        UpdateCredentialsVisibility();
        UpdatePortPlaceholder();
    }

    /// <summary>
    /// Rebuilds the list from scratch, and each item's Tag holds the profile object itself, which
    /// the selection and delete handlers read back. A selection change raised by the clear finds no
    /// selected item and is ignored.
    /// </summary>
    private void LoadProfiles()
    {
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
        // The explicit updates at the end cover the case where the indexes are unchanged and no
        // SelectionChanged event fires for them.
        if (ProfileComboBox.SelectedItem is ComboBoxItem item && item.Tag is AISQLConnectionProfile profile)
        {
            DatabaseTypeComboBox.SelectedIndex = (int)profile.DatabaseType;
            ServerTextBox.Text = profile.ServerAddress;
            PortTextBox.Text = profile.ServerPort;
            DatabaseTextBox.Text = profile.DatabaseName;
            AuthTypeComboBox.SelectedIndex = profile.AuthTypeIndex;
            UsernameTextBox.Text = profile.Username;
            PasswordBox.Password = profile.Password ?? string.Empty;
            ProfileNameTextBox.Text = profile.Name;
            UpdateCredentialsVisibility();
            UpdatePortPlaceholder();
        }
    }

    private void DatabaseTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdatePortPlaceholder();
    }

    private void UpdatePortPlaceholder()
    {
        // Returns early if either control is still null, for a selection change raised before the
        // named elements are connected.
        if (PortTextBox == null || DatabaseTypeComboBox == null) return;

        var dbType = (DatabaseType)DatabaseTypeComboBox.SelectedIndex;
        var provider = DatabaseProviderFactory.GetProvider(dbType);
        // Sets only the hint text, never the value; for a DefaultPort of 5432 and DisplayName
        // "PostgreSQL" it shows "5432 (PostgreSQL default)".
        PortTextBox.PlaceholderText = $"{provider.DefaultPort} ({provider.DisplayName} default)";
    }

    private void AuthTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateCredentialsVisibility();
    }

    private void UpdateCredentialsVisibility()
    {
        // Index 1 is the "SQL Server Authentication" item. Any other index, including -1 when
        // nothing is selected, collapses the username and password panels.
        var isSqlAuth = AuthTypeComboBox.SelectedIndex == 1;
        var visibility = isSqlAuth ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

        if (CredentialsPanel != null)
            CredentialsPanel.Visibility = visibility;
        if (PasswordPanel != null)
            PasswordPanel.Visibility = visibility;
    }

    private async void SaveProfile_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // A blank or whitespace-only name stops the save before the view model is touched.
        if (string.IsNullOrWhiteSpace(ProfileNameTextBox.Text))
        {
            ConnectionStatusText.Text = "Please enter a profile name";
            ConnectionStatusText.Foreground = new SolidColorBrush(Colors.Orange);
            return;
        }

        // Save current settings to ViewModel first
        SaveToViewModel();
        // Set separately because SaveToViewModel copies only the connection fields, not the
        // profile name.
        _viewModel.ProfileName = ProfileNameTextBox.Text;

        // Execute save on a background thread
        await Task.Run(() => _viewModel.SaveProfileCommand.Execute(null));
        LoadProfiles();

        ConnectionStatusText.Text = $"Profile '{ProfileNameTextBox.Text}' saved";
        ConnectionStatusText.Foreground = new SolidColorBrush(Colors.LimeGreen);
    }

    private async void DeleteProfile_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (ProfileComboBox.SelectedItem is ComboBoxItem item && item.Tag is AISQLConnectionProfile profile)
        {
            // The chosen profile is handed to the view model as SelectedProfile before the delete
            // command runs. With no profile selected, the click does nothing.
            _viewModel.SelectedProfile = profile;
            await Task.Run(() => _viewModel.DeleteProfileCommand.Execute(null));
            LoadProfiles();
            
            ConnectionStatusText.Text = "Profile deleted";
            ConnectionStatusText.Foreground = new SolidColorBrush(Colors.Gray);
        }
    }

    private async void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral makes the dialog wait for this async handler. Cancel stays true on every
        // path, so Connect never closes the dialog and its result only appears in the status text.
        var deferral = args.GetDeferral();
        args.Cancel = true;

        try
        {
            var selectedDbType = (DatabaseType)DatabaseTypeComboBox.SelectedIndex;
            var provider = DatabaseProviderFactory.GetProvider(selectedDbType);

            // Update UI state
            ConnectionStatusText.Text = $"Testing {provider.DisplayName} connection...";
            ConnectionStatusText.Foreground = new SolidColorBrush(Colors.Gray);

            var connectionString = provider.BuildConnectionString(
                ServerTextBox.Text,
                PortTextBox.Text,
                DatabaseTextBox.Text,
                AuthTypeComboBox.SelectedIndex == 0,
                UsernameTextBox.Text,
                PasswordBox.Password);

            // An exception from GetProvider, BuildConnectionString or this test, or a test that
            // returns false, skips the success lines. The view model then keeps its previous
            // fields and is marked unsuccessful.
            if (!await provider.TestConnectionAsync(connectionString))
                throw new InvalidOperationException($"{provider.DisplayName} did not accept the connection");
            
            ConnectionStatusText.Text = $"Connected to {provider.DisplayName}!";
            ConnectionStatusText.Foreground = new SolidColorBrush(Colors.LimeGreen);
            
            SaveToViewModel();
            _viewModel.IsConnectionSuccessful = true;
        }
        catch (Exception ex)
        {
            ConnectionStatusText.Text = $"Connection failed: {ex.Message}";
            ConnectionStatusText.Foreground = new SolidColorBrush(Colors.Red);
            _viewModel.IsConnectionSuccessful = false;
        }
        finally
        {
            deferral.Complete();
        }
    }

    /// <summary>
    /// Cancel closes the dialog but still copies the form into the view model, so edits survive
    /// without a connection test and without changing IsConnectionSuccessful.
    /// </summary>
    private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // User cancelled, but still save temporary settings
        SaveToViewModel();
    }

    /// <summary>
    /// Copies the connection fields only; the profile name and the connection result are set by the
    /// callers.
    /// </summary>
    private void SaveToViewModel()
    {
        _viewModel.DatabaseType = (DatabaseType)DatabaseTypeComboBox.SelectedIndex;
        _viewModel.ServerAddress = ServerTextBox.Text;
        _viewModel.ServerPort = PortTextBox.Text;
        _viewModel.DatabaseName = DatabaseTextBox.Text;
        _viewModel.AuthTypeIndex = AuthTypeComboBox.SelectedIndex;
        _viewModel.Username = UsernameTextBox.Text;
        _viewModel.Password = PasswordBox.Password;
    }

    private string BuildConnectionString()
    {
        var server = ServerTextBox.Text;
        if (!string.IsNullOrWhiteSpace(PortTextBox.Text) && int.TryParse(PortTextBox.Text, out int port))
        {
            server = $"{ServerTextBox.Text},{port}";
        }

        var builder = new System.Data.SqlClient.SqlConnectionStringBuilder
        {
            DataSource = server,
            InitialCatalog = DatabaseTextBox.Text,
            IntegratedSecurity = AuthTypeComboBox.SelectedIndex == 0,
            TrustServerCertificate = false
        };

        if (AuthTypeComboBox.SelectedIndex == 1) // SQL Server Authentication
        {
            builder.UserID = UsernameTextBox.Text;
            builder.Password = PasswordBox.Password;
        }

        return builder.ConnectionString;
    }
}
