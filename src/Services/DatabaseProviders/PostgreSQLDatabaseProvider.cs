/*
 * PostgreSQL through Npgsql. Like the MSSQL provider, every call opens its own connection. The
 * schema is read from information_schema in the user's schemas (all but pg_catalog,
 * information_schema and pg_toast): tables with their columns, primary and foreign keys, views
 * with their columns, procedures and functions with their parameters. Keys are "KIND:schema.name".
 */
using System.Data;
using Npgsql;
using static WhisperUI.Services.DatabaseProviders.DatabaseProviderCommon;

namespace WhisperUI.Services.DatabaseProviders;

public class PostgreSQLDatabaseProvider : IDatabaseProvider
{
    /// <summary>
    /// This is spliced as text after table_schema or routine_schema in three interpolated queries
    /// below, so it must stay a complete right-hand side of the predicate; the schema, table and
    /// routine names themselves go in as parameters.
    /// </summary>
    const string UserSchemas = "NOT IN ('pg_catalog', 'information_schema', 'pg_toast')";

    public DatabaseType DatabaseType => DatabaseType.PostgreSQL;

    public string DisplayName => "PostgreSQL";

    public int DefaultPort => 5432;

    public string SqlDialect => "PL/pgSQL";

    /// <summary>
    /// A port that is not a number is left out, so the client uses 5432. With integrated security
    /// no user name or password is set: the client then logs in as the operating system user.
    /// </summary>
    public string BuildConnectionString(string server, string port, string database, bool integratedSecurity, string username, string password)
    {
        var builder = new NpgsqlConnectionStringBuilder
        {
            Host = server,
            Database = database
        };
        if (int.TryParse(port, out var portNum))
        {
            builder.Port = portNum;
        }
        if (!integratedSecurity)
        {
            builder.Username = username;
            builder.Password = password;
        }
        return builder.ConnectionString;
    }

    /// <summary>
    /// The connection comes back unopened and belongs to the caller; the methods below each create,
    /// open and dispose their own instead.
    /// </summary>
    public IDbConnection CreateConnection(string connectionString) => new NpgsqlConnection(connectionString);

    public async Task<bool> TestConnectionAsync(string connectionString)
    {
        // The shared helper only ever returns true, so a bad host, database or login shows up as
        // an exception from the open, not as false; await using disposes the connection in both
        // cases.
        await using var connection = new NpgsqlConnection(connectionString);
        return await DatabaseProviderCommon.TestConnectionAsync(connection);
    }

    public async Task<Dictionary<string, List<string>>> GetDatabaseSchemaAsync(string connectionString)
    {
        var schema = new Dictionary<string, List<string>>();
        await using var connection = new NpgsqlConnection(connectionString);
        // QueryAsync does not open the connection itself, so this must come before the first
        // catalog query; the same connection then serves every query in this method.
        await connection.OpenAsync();

        // Only BASE TABLE rows are taken here, so views do not get TABLE keys; they are read
        // separately below.
        var tables = await QueryAsync(connection, $@"
            SELECT table_schema, table_name
            FROM information_schema.tables
            WHERE table_type = 'BASE TABLE' AND table_schema {UserSchemas}
            ORDER BY table_schema, table_name");

        foreach (var table in tables)
        {
            var (schemaName, tableName) = ((string)table[0]!, (string)table[1]!);
            var key = $"TABLE:{schemaName}.{tableName}";
            // Assigning by index instead of Add means a repeated key replaces the earlier list
            // rather than throwing.
            schema[key] = new List<string>();

            // is_primary_key is a boolean EXISTS per column. foreign_key_ref pairs the column with
            // the referenced column at the same position in the referenced key, e.g. the second
            // column of a two-column foreign key maps to ordinal_position 2 of the target
            // constraint; LIMIT 1 keeps a single reference when a column belongs to several
            // foreign keys.
            var columns = await QueryAsync(connection, @"
                SELECT c.column_name, c.data_type, c.character_maximum_length, c.numeric_precision,
                       c.numeric_scale, c.is_nullable, c.column_default,
                       EXISTS (
                           SELECT 1
                           FROM information_schema.table_constraints tc
                           JOIN information_schema.key_column_usage ku
                               ON tc.constraint_name = ku.constraint_name AND tc.constraint_schema = ku.constraint_schema
                           WHERE tc.constraint_type = 'PRIMARY KEY'
                               AND ku.table_schema = c.table_schema AND ku.table_name = c.table_name
                               AND ku.column_name = c.column_name) AS is_primary_key,
                       (SELECT 'FK -> ' || ccu.table_schema || '.' || ccu.table_name || '.' || ccu.column_name
                        FROM information_schema.table_constraints tc
                        JOIN information_schema.key_column_usage ku
                            ON tc.constraint_name = ku.constraint_name AND tc.constraint_schema = ku.constraint_schema
                        JOIN information_schema.referential_constraints rc
                            ON tc.constraint_name = rc.constraint_name AND tc.constraint_schema = rc.constraint_schema
                        JOIN information_schema.key_column_usage ccu
                            ON rc.unique_constraint_name = ccu.constraint_name AND rc.unique_constraint_schema = ccu.constraint_schema
                                AND ccu.ordinal_position = ku.position_in_unique_constraint
                        WHERE tc.constraint_type = 'FOREIGN KEY'
                            AND ku.table_schema = c.table_schema AND ku.table_name = c.table_name
                            AND ku.column_name = c.column_name
                        LIMIT 1) AS foreign_key_ref
                FROM information_schema.columns c
                WHERE c.table_schema = @SchemaName AND c.table_name = @TableName
                ORDER BY c.ordinal_position",
                ("SchemaName", schemaName), ("TableName", tableName));

            foreach (var c in columns)
            {
                // Worked cases: character varying with length 50 and is_nullable "NO" gives "name
                // CHARACTER VARYING(50) NOT NULL"; numeric with precision 10 and scale 2 gives
                // "(10,2)"; integer reports precision 32 and scale 0, so it gets no suffix. c[7]
                // is true matches only a boolean true, so null or false leaves PRIMARY KEY off.
                schema[key].Add(ColumnDefinition((string)c[0]!, (string)c[1]!, Number(c[2]), Number(c[3]), Number(c[4]),
                    Text(c[5]) == "NO", Text(c[6]), c[7] is true, Text(c[8])));
            }
        }

        var views = await QueryAsync(connection, $@"
            SELECT table_schema, table_name
            FROM information_schema.views
            WHERE table_schema {UserSchemas}
            ORDER BY table_schema, table_name");

        foreach (var view in views)
        {
            var (schemaName, viewName) = ((string)view[0]!, (string)view[1]!);
            var key = $"VIEW:{schemaName}.{viewName}";
            schema[key] = new List<string>();

            var columns = await QueryAsync(connection, @"
                SELECT column_name, data_type, character_maximum_length, is_nullable
                FROM information_schema.columns
                WHERE table_schema = @SchemaName AND table_name = @ViewName
                ORDER BY ordinal_position",
                ("SchemaName", schemaName), ("ViewName", viewName));

            foreach (var c in columns)
            {
                // Only the length is passed, so a numeric(10,2) view column prints as plain
                // NUMERIC, and views never show a default, primary key or foreign key.
                schema[key].Add(ColumnDefinition((string)c[0]!, (string)c[1]!, Number(c[2]), null, null,
                    Text(c[3]) == "NO", null, false, null));
            }
        }

        // specific_name is read as well because overloaded functions share routine_name, while
        // each overload has its own specific_name.
        var routines = await QueryAsync(connection, $@"
            SELECT routine_schema, routine_name, specific_name, routine_type, data_type
            FROM information_schema.routines
            WHERE routine_schema {UserSchemas} AND routine_type IN ('PROCEDURE', 'FUNCTION')
            ORDER BY routine_schema, routine_name");

        foreach (var routine in routines)
        {
            var (schemaName, name, specificName, kind, returnType) =
                ((string)routine[0]!, (string)routine[1]!, (string)routine[2]!, (string)routine[3]!, Text(routine[4]));
            // Looking parameters up by specific_name keeps each overload's parameters apart.
            var parameters = await QueryAsync(connection, @"
                SELECT parameter_name, data_type, parameter_mode
                FROM information_schema.parameters
                WHERE specific_schema = @SchemaName AND specific_name = @SpecificName
                ORDER BY ordinal_position",
                ("SchemaName", schemaName), ("SpecificName", specificName));
            // Each parameter becomes "name TYPE", with " OUTPUT" appended for OUT or INOUT. An
            // unnamed parameter interpolates as empty, giving " INTEGER", and Trim turns that into
            // "INTEGER".
            var lines = parameters.Select(p =>
                $"{Text(p[0])} {Text(p[1])!.ToUpperInvariant()}{(Text(p[2]) is "OUT" or "INOUT" ? " OUTPUT" : "")}".Trim()).ToList();

            if (kind == "PROCEDURE")
            {
                // Overloads share this key, so the overload read last replaces the lines of the
                // ones before it.
                schema[$"PROCEDURE:{schemaName}.{name}"] = lines;
            }
            else
            {
                // The marker goes first and the return type last, e.g. ["-- FUNCTION", "a
                // INTEGER", "RETURNS INTEGER"]; a procedure's list holds only its parameters.
                lines.Insert(0, "-- FUNCTION");
                // A null or empty data_type adds no RETURNS line.
                if (!string.IsNullOrEmpty(returnType)) lines.Add($"RETURNS {returnType.ToUpperInvariant()}");
                schema[$"FUNCTION:{schemaName}.{name}"] = lines;
            }
        }

        return schema;
    }

    public async Task<(List<string> Columns, List<Dictionary<string, object?>> Rows)> ExecuteQueryAsync(string connectionString, string sql)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        // The shared helper opens the connection; await using closes it once all rows have been
        // loaded into memory.
        return await DatabaseProviderCommon.ExecuteQueryAsync(connection, sql);
    }

    public async Task<int> ExecuteNonQueryAsync(string connectionString, string sql)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        return await DatabaseProviderCommon.ExecuteNonQueryAsync(connection, sql);
    }

    public string GetSqlSyntaxRules()
    {
        return @"PostgreSQL Syntax Rules:
1. Use double quotes ""TableName"" for identifiers with capitals, special characters or reserved words; unquoted names fold to lower case
2. Use LIMIT N (and OFFSET M) for limiting rows (e.g., SELECT * FROM table LIMIT 10)
3. String concatenation uses the || operator (e.g., first_name || ' ' || last_name)
4. Use NOW() or CURRENT_TIMESTAMP for current date/time, INTERVAL for date arithmetic (e.g., NOW() - INTERVAL '7 days')
5. Use COALESCE() for null handling
6. Boolean values are TRUE/FALSE (BOOLEAN type)
7. Use SERIAL or GENERATED ALWAYS AS IDENTITY for auto-increment columns
8. String literals use single quotes 'text'; ILIKE matches case-insensitively
9. Use RETURNING to get values from INSERT/UPDATE/DELETE
10. Common table expressions use WITH clause
11. Use CALL to run procedures and SELECT to call functions
12. Casts use :: (e.g., '2024-01-01'::date)";
    }

    /// <summary>
    /// PostgreSQL uses the same double-quote character at both ends, matching rule 1 of the syntax
    /// text above.
    /// </summary>
    public (string StartQuote, string EndQuote) GetIdentifierQuotes() => ("\"", "\"");
}
