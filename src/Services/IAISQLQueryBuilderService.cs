using WhisperUI.Services.DatabaseProviders;

namespace WhisperUI.Services;

public interface IAISQLQueryBuilderService
{
    AIConversationHelper ConversationHelper { get; }

    Task<string> GenerateSQLAsync(
        string naturalLanguageQuery,
        string queryType,
        Dictionary<string, List<string>> schema,
        DatabaseType databaseType = DatabaseType.MSSQL);

    Task<string> ExplainSQLAsync(string sqlQuery, DatabaseType databaseType = DatabaseType.MSSQL);
}
