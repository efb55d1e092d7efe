/*
 * MySQL and MariaDB through MySqlConnector. Every call opens its own connection. The schema is read
 * from information_schema for the connection's database (DATABASE()): tables with their columns,
 * primary and foreign keys, views with their columns, procedures and functions with their
 * parameters. Keys are "KIND:database.name".
 */
using System.Data;
using MySqlConnector;
using static WhisperUI.Services.DatabaseProviders.DatabaseProviderCommon;

namespace WhisperUI.Services.DatabaseProviders;

public class MySQLDatabaseProvider : IDatabaseProvider
{
    public DatabaseType DatabaseType => DatabaseType.MySQL;

    public string DisplayName => "MySQL";

    public int DefaultPort => 3306;

    public string SqlDialect => "MySQL SQL";

    /// <summary>A port that is not a number is left out, so the client uses 3306. Integrated security sets no user name or password.</summary>
    public string BuildConnectionString(string server, string port, string database, bool integratedSecurity, string username, string password)
    {
        var builder = new MySqlConnectionStringBuilder
        {
            Server = server,
            Database = database
        };
        // uint.TryParse accepts "3307" but rejects "", "-1" and "abc", and each rejected value
        // leaves Port at the builder's default.
        if (uint.TryParse(port, out var portNum))
        {
            builder.Port = portNum;
        }
        if (!integratedSecurity)
        {
            builder.UserID = username;
            builder.Password = password;
        }
        return builder.ConnectionString;
    }

    public IDbConnection CreateConnection(string connectionString) => new MySqlConnection(connectionString);

    public async Task<bool> TestConnectionAsync(string connectionString)
    {
        await using var connection = new MySqlConnection(connectionString);
        // The helper opens the connection and runs SELECT 1. It only ever returns true, so a
        // failed connection surfaces as an exception rather than as false.
        return await DatabaseProviderCommon.TestConnectionAsync(connection);
    }

    public async Task<Dictionary<string, List<string>>> GetDatabaseSchemaAsync(string connectionString)
    {
        var schema = new Dictionary<string, List<string>>();
        await using var connection = new MySqlConnection(connectionString);
        // This one connection, opened here, serves every catalog query below, because QueryAsync
        // does not open it.
        await connection.OpenAsync();

        // DATABASE() limits rows to the connection's database. With no database selected it is
        // NULL, no row matches, and the schema comes back empty.
        var tables = await QueryAsync(connection, @"
            SELECT table_schema, table_name, table_type
            FROM information_schema.tables
            WHERE table_schema = DATABASE()
            ORDER BY table_name");

        foreach (var table in tables)
        {
            var (schemaName, tableName, tableType) = (Text(table[0])!, Text(table[1])!, Text(table[2])!);
            // Any table_type other than VIEW, e.g. BASE TABLE, is listed as TABLE, so table
            // shop.orders gets the key "TABLE:shop.orders".
            var isView = tableType == "VIEW";
            var key = $"{(isView ? "VIEW" : "TABLE")}:{schemaName}.{tableName}";
            schema[key] = new List<string>();

            // QueryAsync has already read the table list into memory, so this query can run on the
            // same connection. The subquery keeps at most one foreign-key target per column (LIMIT
            // 1), and column_key "PRI" marks a primary key.
            var columns = await QueryAsync(connection, @"
                SELECT c.column_name, c.data_type, c.character_maximum_length, c.numeric_precision,
                       c.numeric_scale, c.is_nullable, c.column_default, c.column_key,
                       (SELECT CONCAT('FK -> ', k.referenced_table_schema, '.', k.referenced_table_name, '.', k.referenced_column_name)
                        FROM information_schema.key_column_usage k
                        WHERE k.table_schema = c.table_schema AND k.table_name = c.table_name
                            AND k.column_name = c.column_name AND k.referenced_table_name IS NOT NULL
                        LIMIT 1) AS foreign_key_ref
                FROM information_schema.columns c
                WHERE c.table_schema = @SchemaName AND c.table_name = @TableName
                ORDER BY c.ordinal_position",
                ("@SchemaName", schemaName), ("@TableName", tableName));

            foreach (var c in columns)
            {
                // View columns keep only name, type, length and nullability. A table column price
                // decimal(10,2) NOT NULL gives "price DECIMAL(10,2) NOT NULL", while the same
                // column in a view gives "price DECIMAL NOT NULL", because precision and scale are
                // passed as null.
                schema[key].Add(isView
                    ? ColumnDefinition(Text(c[0])!, Text(c[1])!, Number(c[2]), null, null, Text(c[5]) == "NO", null, false, null)
                    : ColumnDefinition(Text(c[0])!, Text(c[1])!, Number(c[2]), Number(c[3]), Number(c[4]),
                        Text(c[5]) == "NO", Text(c[6]), Text(c[7]) == "PRI", Text(c[8])));
            }
        }

        // Procedures and functions come from the same query. routine_type separates them below,
        // and data_type is used only as a function's return type.
        var routines = await QueryAsync(connection, @"
            SELECT routine_schema, routine_name, routine_type, data_type
            FROM information_schema.routines
            WHERE routine_schema = DATABASE()
            ORDER BY routine_name");

        foreach (var routine in routines)
        {
            var (schemaName, name, kind, returnType) = (Text(routine[0])!, Text(routine[1])!, Text(routine[2])!, Text(routine[3]));
            // Position 0 is the row a function has for its return value, so the filter keeps only
            // real parameters.
            var parameters = await QueryAsync(connection, @"
                SELECT parameter_name, data_type, parameter_mode
                FROM information_schema.parameters
                WHERE specific_schema = @SchemaName AND specific_name = @Name AND ordinal_position > 0
                ORDER BY ordinal_position",
                ("@SchemaName", schemaName), ("@Name", name));
            // An INOUT parameter p_count of type int gives "p_count INT OUTPUT"; IN parameters get
            // no suffix.
            var lines = parameters.Select(p =>
                $"{Text(p[0])} {Text(p[1])!.ToUpperInvariant()}{(Text(p[2]) is "OUT" or "INOUT" ? " OUTPUT" : "")}").ToList();

            // Any routine_type other than PROCEDURE is handled as a function.
            if (kind == "PROCEDURE")
            {
                schema[$"PROCEDURE:{schemaName}.{name}"] = lines;
            }
            else
            {
                // A function f(a int) returning varchar yields the lines "-- FUNCTION", "a INT"
                // and "RETURNS VARCHAR", in that order.
                lines.Insert(0, "-- FUNCTION");
                if (!string.IsNullOrEmpty(returnType)) lines.Add($"RETURNS {returnType.ToUpperInvariant()}");
                schema[$"FUNCTION:{schemaName}.{name}"] = lines;
            }
        }

        return schema;
    }

    public async Task<(List<string> Columns, List<Dictionary<string, object?>> Rows)> ExecuteQueryAsync(string connectionString, string sql)
    {
        await using var connection = new MySqlConnection(connectionString);
        // Opens a fresh connection per call, and the helper runs the SQL text exactly as passed.
        return await DatabaseProviderCommon.ExecuteQueryAsync(connection, sql);
    }

    public async Task<int> ExecuteNonQueryAsync(string connectionString, string sql)
    {
        await using var connection = new MySqlConnection(connectionString);
        return await DatabaseProviderCommon.ExecuteNonQueryAsync(connection, sql);
    }

    public string GetSqlSyntaxRules()
    {
        // Returned as prompt text describing the dialect; nothing in this class parses or enforces
        // these rules.
        return @"MySQL Syntax Rules:
1. Use backticks `TableName` for identifiers with special characters or reserved words
2. Use LIMIT N (and OFFSET M, or LIMIT M, N) for limiting rows (e.g., SELECT * FROM table LIMIT 10)
3. String concatenation uses CONCAT() (e.g., CONCAT(first_name, ' ', last_name))
4. Use NOW() for current date/time, DATE_ADD/DATE_SUB/DATEDIFF for date arithmetic
5. Use IFNULL() or COALESCE() for null handling
6. Boolean values are 1/0 (TINYINT(1), BOOLEAN is an alias)
7. Use AUTO_INCREMENT for auto-increment columns
8. String literals use single quotes 'text'
9. Use ON DUPLICATE KEY UPDATE for upserts
10. Common table expressions use WITH clause (MySQL 8+, MariaDB 10.2+)
11. Use CALL to run stored procedures
12. User variables are written @name";
    }

    /// <summary>
    /// Backticks on both sides, matching rule 1 of GetSqlSyntaxRules.
    /// </summary>
    public (string StartQuote, string EndQuote) GetIdentifierQuotes() => ("`", "`");
}
