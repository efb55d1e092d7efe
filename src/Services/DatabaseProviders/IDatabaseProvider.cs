using System.Data;

namespace WhisperUI.Services.DatabaseProviders;

/// <summary>
/// Connects to one kind of database: builds and tests connection strings, reads the schema as
/// "KIND:schema.name" → one-line definitions, runs SQL, and describes its dialect for the AI prompt.
/// </summary>
public interface IDatabaseProvider
{
    DatabaseType DatabaseType { get; }
    string DisplayName { get; }
    int DefaultPort { get; }
    string SqlDialect { get; }

    string BuildConnectionString(string server, string port, string database, bool integratedSecurity, string username, string password);
    IDbConnection CreateConnection(string connectionString);
    Task<bool> TestConnectionAsync(string connectionString);
    Task<Dictionary<string, List<string>>> GetDatabaseSchemaAsync(string connectionString);
    Task<(List<string> Columns, List<Dictionary<string, object?>> Rows)> ExecuteQueryAsync(string connectionString, string sql);
    Task<int> ExecuteNonQueryAsync(string connectionString, string sql);
    string GetSqlSyntaxRules();
    (string StartQuote, string EndQuote) GetIdentifierQuotes();
}
