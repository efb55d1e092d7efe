namespace WhisperUI;

/// <summary>A saved SQL Server connection of the SQL database exporter.</summary>
public class ConnectionProfile
{
    public string Name { get; set; } = string.Empty;
    public string ServerAddress { get; set; } = string.Empty;
    public string ServerPort { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public int AuthTypeIndex { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
