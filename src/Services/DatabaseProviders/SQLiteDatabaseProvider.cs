/*
 * SQLite through Microsoft.Data.Sqlite. The database is a file: its path is the Database field, or
 * the Server field when Database is blank; port and credentials do not apply. The file is opened
 * read-write and never created, so a wrong path fails the connection test. The schema is read
 * from sqlite_master and the table-valued pragmas: tables with columns, primary and foreign keys,
 * and views with columns. Keys are "KIND:main.name".
 */
using System.Data;
using Microsoft.Data.Sqlite;
using static WhisperUI.Services.DatabaseProviders.DatabaseProviderCommon;

namespace WhisperUI.Services.DatabaseProviders;

public class SQLiteDatabaseProvider : IDatabaseProvider
{
    public DatabaseType DatabaseType => DatabaseType.SQLite;

    public string DisplayName => "SQLite";

    /// <summary>
    /// A file database has no port: BuildConnectionString ignores its port argument, as well as the
    /// credentials and the integrated-security flag.
    /// </summary>
    public int DefaultPort => 0;

    public string SqlDialect => "SQLite SQL";

    public string BuildConnectionString(string server, string port, string database, bool integratedSecurity, string username, string password)
    {
        // With Database blank and Server set to C:\data\app.db, DataSource becomes that path; when
        // Database holds a value, Server is ignored.
        return new SqliteConnectionStringBuilder
        {
            DataSource = string.IsNullOrWhiteSpace(database) ? server : database,
            Mode = SqliteOpenMode.ReadWrite
        }.ConnectionString;
    }

    public IDbConnection CreateConnection(string connectionString) => new SqliteConnection(connectionString);

    public async Task<bool> TestConnectionAsync(string connectionString)
    {
        await using var connection = new SqliteConnection(connectionString);
        return await DatabaseProviderCommon.TestConnectionAsync(connection);
    }

    public async Task<Dictionary<string, List<string>>> GetDatabaseSchemaAsync(string connectionString)
    {
        var schema = new Dictionary<string, List<string>>();
        await using var connection = new SqliteConnection(connectionString);
        // QueryAsync expects an open connection; the one opened here serves every query below.
        await connection.OpenAsync();

        // ORDER BY type puts every table ahead of every view, because 'table' sorts before 'view'.
        var objects = await QueryAsync(connection, @"
            SELECT name, type FROM sqlite_master
            WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%'
            ORDER BY type, name");

        foreach (var obj in objects)
        {
            var (name, type) = (Text(obj[0])!, Text(obj[1])!);
            var isView = type == "view";
            // Every object is keyed under main, the only schema whose sqlite_master is read.
            var key = $"{(isView ? "VIEW" : "TABLE")}:main.{name}";
            schema[key] = new List<string>();

            // Rows are grouped by source column, and only the group's first row is kept, so a
            // column in several foreign keys shows one reference. For example, orders.customer_id
            // referencing customers.id maps "customer_id" to "FK -> main.customers.id".
            var foreignKeys = (await QueryAsync(connection,
                    @"SELECT ""from"", ""table"", ""to"" FROM pragma_foreign_key_list(@Name)", ("@Name", name)))
                .GroupBy(f => Text(f[0])!)
                .ToDictionary(g => g.Key, g => $"FK -> main.{Text(g.First()[1])}.{Text(g.First()[2])}");

            var columns = await QueryAsync(connection,
                @"SELECT name, type, ""notnull"", dflt_value, pk FROM pragma_table_info(@Name) ORDER BY cid", ("@Name", name));
            foreach (var c in columns)
            {
                var columnName = Text(c[0])!;
                var dataType = Text(c[1]);
                // The declared type text is kept as written, so "varchar(50)" prints as
                // VARCHAR(50) without any size argument; an undeclared type prints as ANY. pk
                // holds the column's position in the key (1, 2, …), so each column of a composite
                // primary key is marked. For views, the default and the primary-key flag are
                // dropped.
                schema[key].Add(ColumnDefinition(columnName, string.IsNullOrEmpty(dataType) ? "ANY" : dataType, null, null, null,
                    Number(c[2]) == 1, isView ? null : Text(c[3]), !isView && Number(c[4]) > 0,
                    foreignKeys.GetValueOrDefault(columnName)));
            }
        }

        return schema;
    }

    public async Task<(List<string> Columns, List<Dictionary<string, object?>> Rows)> ExecuteQueryAsync(string connectionString, string sql)
    {
        await using var connection = new SqliteConnection(connectionString);
        return await DatabaseProviderCommon.ExecuteQueryAsync(connection, sql);
    }

    public async Task<int> ExecuteNonQueryAsync(string connectionString, string sql)
    {
        await using var connection = new SqliteConnection(connectionString);
        return await DatabaseProviderCommon.ExecuteNonQueryAsync(connection, sql);
    }

    public string GetSqlSyntaxRules()
    {
        return @"SQLite Syntax Rules:
1. Use double quotes ""TableName"" for identifiers with special characters or reserved words
2. Use LIMIT N (and OFFSET M) for limiting rows (e.g., SELECT * FROM table LIMIT 10)
3. String concatenation uses the || operator (e.g., first_name || ' ' || last_name)
4. Use datetime('now') for current date/time and date(x, '+7 days') for date arithmetic
5. Use IFNULL() or COALESCE() for null handling
6. Boolean values are 1/0 (no separate BOOLEAN type)
7. INTEGER PRIMARY KEY columns number rows by themselves (AUTOINCREMENT is optional)
8. String literals use single quotes 'text'
9. Types are affinities: TEXT, INTEGER, REAL, BLOB, NUMERIC
10. Common table expressions use WITH clause
11. There are no stored procedures or user functions in SQL
12. ALTER TABLE supports only RENAME and ADD COLUMN (and DROP COLUMN from 3.35)";
    }

    /// <summary>
    /// Both ends use the double-quote character, matching rule 1 of the syntax text above.
    /// </summary>
    public (string StartQuote, string EndQuote) GetIdentifierQuotes() => ("\"", "\"");
}
