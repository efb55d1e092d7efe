using System.Collections.ObjectModel;

namespace WhisperUI;

/// <summary>
/// The connection state of the SQL database exporter, as its connection dialog reads and writes
/// it. Only the members the dialog uses: the exporter page itself is not in the program.
/// Profiles are kept for the running program (matched by name on save).
/// </summary>
[Singleton]
public class SQLDatabaseExporterPageViewModel : ViewModelBase
{
    public SQLDatabaseExporterPageViewModel()
    {
        SaveProfileCommand = new SimpleCommand(_ =>
        {
            var profile = Profiles.FirstOrDefault(p => p.Name == ProfileName);
            if (profile == null) Profiles.Add(profile = new ConnectionProfile { Name = ProfileName });
            profile.ServerAddress = ServerAddress;
            profile.ServerPort = ServerPort;
            profile.DatabaseName = DatabaseName;
            profile.AuthTypeIndex = AuthTypeIndex;
            profile.Username = Username;
            profile.Password = Password;
        });
        DeleteProfileCommand = new SimpleCommand(_ =>
        {
            if (SelectedProfile != null) Profiles.Remove(SelectedProfile);
            SelectedProfile = null;
        });
    }

    public SimpleCommand SaveProfileCommand { get; }
    public SimpleCommand DeleteProfileCommand { get; }

    public ObservableCollection<ConnectionProfile> Profiles { get; } = new();
    public ConnectionProfile? SelectedProfile { get; set; }

    public string ServerAddress { get; set; } = "localhost";
    public string ServerPort { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public int AuthTypeIndex { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string ProfileName { get; set; } = string.Empty;
    public bool IsConnectionSuccessful { get; set; }
}
