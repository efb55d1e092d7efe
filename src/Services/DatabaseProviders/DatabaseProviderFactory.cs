/*
 * Returns a new provider instance on every call; any value outside the four cases, such as an
 * out-of-range integer cast to DatabaseType, throws NotSupportedException.
 */
namespace WhisperUI.Services.DatabaseProviders;

public static class DatabaseProviderFactory
{
    public static IDatabaseProvider GetProvider(DatabaseType databaseType) => databaseType switch
    {
        DatabaseType.MSSQL => new MSSQLDatabaseProvider(),
        DatabaseType.MySQL => new MySQLDatabaseProvider(),
        DatabaseType.PostgreSQL => new PostgreSQLDatabaseProvider(),
        DatabaseType.SQLite => new SQLiteDatabaseProvider(),
        _ => throw new NotSupportedException($"Database type {databaseType} is not supported")
    };
}
