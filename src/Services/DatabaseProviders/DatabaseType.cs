namespace WhisperUI.Services.DatabaseProviders;

/// <summary>
/// The kinds of database the query builder connects to, in the order the connection dialog lists
/// them (its selected index is cast to this enum).
/// </summary>
public enum DatabaseType
{
    MSSQL,
    MySQL,
    PostgreSQL,
    SQLite
}
