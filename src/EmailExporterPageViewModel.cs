/*
 * Holds IMAP connection settings, lists the account's folders and keeps the settings between runs.
 * The constructor loads settings by writing the fields directly, so no change events fire.
 * PersistSettings writes the server, port, user and SSL flag to local settings and the password to
 * the Windows credential vault. RefreshFoldersAsync connects with those values, collects the
 * existing personal folders with their message counts, and publishes the list and a status on the
 * UI thread.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.Security.Credentials;

namespace WhisperUI;

/// <summary>
/// Email exporter: the IMAP account it reads (set in EmailConnectionSettingsDialog) and the
/// account's folders with their message counts.
/// </summary>
[Singleton]
public class EmailExporterPageViewModel : ViewModelBase
{
    string _imapServer = string.Empty;
    /// <summary>
    /// The port is kept as text and parsed only when connecting. A non-numeric value makes
    /// int.Parse throw, and the catch reports it as a failed connection.
    /// </summary>
    string _port = "993";
    string _username = string.Empty;
    string _password = string.Empty;
    bool _useSSL = true;
    bool _isConnectionSuccessful;
    string _connectionStatus = string.Empty;
    Brush _connectionStatusColor = new SolidColorBrush(Colors.Gray);

    public string IMAPServer { get => _imapServer; set => Set(nameof(IMAPServer), ref _imapServer, value); }
    public string Port { get => _port; set => Set(nameof(Port), ref _port, value); }
    public string Username { get => _username; set => Set(nameof(Username), ref _username, value); }
    public string Password { get => _password; set => Set(nameof(Password), ref _password, value); }
    public bool UseSSL { get => _useSSL; set => Set(nameof(UseSSL), ref _useSSL, value); }
    public bool IsConnectionSuccessful { get => _isConnectionSuccessful; set => Set(nameof(IsConnectionSuccessful), ref _isConnectionSuccessful, value); }
    public string ConnectionStatus { get => _connectionStatus; set => Set(nameof(ConnectionStatus), ref _connectionStatus, value); }
    public Brush ConnectionStatusColor { get => _connectionStatusColor; set => Set(nameof(ConnectionStatusColor), ref _connectionStatusColor, value); }

    public ObservableCollection<MailFolder_Item> Folders { get; } = new ObservableCollection<MailFolder_Item>();

    public ICommand RefreshFoldersCommand { get; }

    public EmailExporterPageViewModel()
    {
        RefreshFoldersCommand = new SimpleCommand(async _ => await RefreshFoldersAsync());
        LoadSettings();
    }

    /// <summary>Logs in to the IMAP server and lists the account's folders with their message counts.</summary>
    public async Task RefreshFoldersAsync()
    {
        // With no server set, the method returns at once and Folders and the status keep their old
        // values.
        if (string.IsNullOrWhiteSpace(IMAPServer)) return;
        try
        {
            IsBusy = true;
            var folders = new List<MailFolder_Item>();
            using (var client = new ImapClient())
            {
                await client.ConnectAsync(IMAPServer, int.Parse(Port), UseSSL);
                await client.AuthenticateAsync(Username, Password);
                // Only the first personal namespace is read. StatusItems.Count asks the server for
                // each folder's message count in the same request.
                var personal = await client.GetFoldersAsync(client.PersonalNamespaces[0], StatusItems.Count);
                foreach (var folder in personal.Where(f => f.Exists))
                    folders.Add(new MailFolder_Item { Name = folder.Name, FullName = folder.FullName, MessageCount = folder.Count });
                // Passing true sends a logout before the connection closes.
                await client.DisconnectAsync(true, default(CancellationToken));
            }
            // The list is built in full before this update, so a failure partway through leaves
            // the old Folders untouched.
            IOC.RunAtUI(() =>
            {
                Folders.Clear();
                foreach (var f in folders) Folders.Add(f);
                IsConnectionSuccessful = true;
                ConnectionStatus = "Connection successful!";
                ConnectionStatusColor = new SolidColorBrush(Colors.LimeGreen);
            });
        }
        catch (Exception ex)
        {
            IOC.RunAtUI(() =>
            {
                IsConnectionSuccessful = false;
                ConnectionStatus = $"Connection failed: {ex.Message}";
                ConnectionStatusColor = new SolidColorBrush(Colors.Red);
            });
        }
        finally
        {
            // The finally block clears busy on success and on failure alike.
            IsBusy = false;
        }
    }

    public void PersistSettings()
    {
        var values = ApplicationData.Current.LocalSettings.Values;
        values["EE_IMAPServer"] = IMAPServer;
        values["EE_Port"] = Port;
        values["EE_Username"] = Username;
        values["EE_UseSSL"] = UseSSL;
        try
        {
            var vault = new PasswordVault();
            // Every stored credential for this resource is removed first, so only one password is
            // kept even after the user name changes. FindAllByResource throws when none exist, and
            // the catch absorbs that.
            foreach (var cred in vault.FindAllByResource("EmailExporter")) vault.Remove(cred);
        }
        catch { }
        try
        {
            // An empty user name or password stores nothing, which leaves the vault with no
            // credential.
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                new PasswordVault().Add(new PasswordCredential("EmailExporter", Username, Password));
        }
        catch { }
    }

    void LoadSettings()
    {
        try
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            _imapServer = values["EE_IMAPServer"]?.ToString() ?? string.Empty;
            _port = values["EE_Port"]?.ToString() ?? "993";
            _username = values["EE_Username"]?.ToString() ?? string.Empty;
            // SSL stays on unless a stored boolean says otherwise. An exception anywhere in the
            // block leaves the remaining fields at their initial values.
            _useSSL = values["EE_UseSSL"] is bool b ? b : true;
            var creds = new PasswordVault().FindAllByResource("EmailExporter");
            if (creds.Count > 0)
            {
                // RetrievePassword fills the Password property from the vault. Only the first
                // stored credential is used.
                creds[0].RetrievePassword();
                _password = creds[0].Password;
            }
        }
        catch { }
    }
}
