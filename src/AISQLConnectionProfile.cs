using System.Text.Json.Serialization;
using WhisperUI.Services.DatabaseProviders;

namespace WhisperUI;

/// <summary>A saved connection of the AI SQL query builder; its password is kept in the password vault, not in the profile file.</summary>
public class AISQLConnectionProfile
{
    public string Name { get; set; } = string.Empty;
    public string ServerAddress { get; set; } = string.Empty;
    public string ServerPort { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public int AuthTypeIndex { get; set; }
    public string Username { get; set; } = string.Empty;
    [JsonIgnore]
    public string Password { get; set; } = string.Empty;
    public DatabaseType DatabaseType { get; set; }
}
