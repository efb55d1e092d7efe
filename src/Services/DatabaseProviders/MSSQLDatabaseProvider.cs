/*
 * Every public method opens its own SqlConnection from the given connection string and disposes it
 * before returning, so no connection state is kept between calls. Schema collection opens one
 * connection and passes it to helpers that run in a fixed order: tables, then views, then
 * procedures, then functions. Each step first lists object names and then queries each object's
 * columns or parameters, adding entries to one shared dictionary. Each key has the form
 * "KIND:schema.name", and each value is a list of one-line text definitions. Query execution
 * returns column names together with rows that are keyed by column name.
 */
using System.Data;
using System.Data.SqlClient;

namespace WhisperUI.Services.DatabaseProviders;

/// <summary>
/// Implements IDatabaseProvider for one server type and holds no fields, so one instance can serve
/// any number of connection strings.
/// </summary>
public class MSSQLDatabaseProvider : IDatabaseProvider
{
    public DatabaseType DatabaseType => DatabaseType.MSSQL;

    public string DisplayName => "Microsoft SQL Server";

    /// <summary>
    /// Port that BuildConnectionString leaves out of the data source, because the client uses it
    /// when no port is given.
    /// </summary>
    public int DefaultPort => 1433;

    public string SqlDialect => "T-SQL";

    /// <summary>
    /// Builds a connection string with SqlConnectionStringBuilder, which quotes and escapes the
    /// values it writes. Username and password are used only when integratedSecurity is false.
    /// </summary>
    public string BuildConnectionString(string server, string port, string database, bool integratedSecurity, string username, string password)
    {
        var dataSource = server;
        // A blank port, a port that is not a number, or a port equal to DefaultPort all leave the
        // data source as the bare server name. For example, "1433" and "abc" both give "myhost".
        if (!string.IsNullOrWhiteSpace(port) && int.TryParse(port, out var portNum) && portNum != DefaultPort)
        {
            // SQL Server puts the port after a comma, not a colon. For example, server "myhost"
            // with port "1500" gives "myhost,1500".
            dataSource = $"{server},{portNum}";
        }

        var builder = new SqlConnectionStringBuilder
        {
            DataSource = dataSource,
            InitialCatalog = database,
            IntegratedSecurity = integratedSecurity
        };

        // With integrated security on, no user ID or password is set, so credentials the user
        // entered earlier do not get into the string.
        if (!integratedSecurity)
        {
            builder.UserID = username;
            builder.Password = password;
        }

        return builder.ConnectionString;
    }

    /// <summary>
    /// Returns the connection unopened; the caller must open it and dispose of it.
    /// </summary>
    public IDbConnection CreateConnection(string connectionString)
    {
        return new SqlConnection(connectionString);
    }

    /// <summary>
    /// Success is shown by returning true. A bad string, an unreachable server or failed login
    /// surfaces as an exception from OpenAsync or the query, not as false.
    /// </summary>
    public async Task<bool> TestConnectionAsync(string connectionString)
    {
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();

        using var command = new SqlCommand("SELECT 1", connection);
        // Running a trivial query after opening proves the session can execute commands, not only
        // that the login succeeded.
        await command.ExecuteScalarAsync();

        return true;
    }

    /// <summary>
    /// Collects tables, views, procedures and functions into one dictionary. Keys are prefixed with
    /// TABLE:, VIEW:, PROCEDURE: or FUNCTION:, so a table and a view that share a name do not
    /// collide. A database with no user objects returns an empty dictionary.
    /// </summary>
    public async Task<Dictionary<string, List<string>>> GetDatabaseSchemaAsync(string connectionString)
    {
        var schema = new Dictionary<string, List<string>>();
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();

        // Get tables first
        var tableQuery = @"
                    SELECT TABLE_SCHEMA, TABLE_NAME
                    FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_TYPE = 'BASE TABLE'";

        // The same connection is reused for every query that follows, so each reader must be
        // closed before the next command runs.
        var tableCommand = new SqlCommand(tableQuery, connection);
        var tableNames = new List<(string Schema, string Name)>();

        // Names are first buffered into tableNames and the reader is then closed by this block.
        // Only after that do the per-table column queries run, because one connection without
        // multiple active result sets allows only one open reader at a time.
        using (var tableReader = await tableCommand.ExecuteReaderAsync())
        {
            while (await tableReader.ReadAsync())
            {
                var schemaName = tableReader.GetString(0);
                var tableName = tableReader.GetString(1);
                tableNames.Add((schemaName, tableName));
                // The entry is created now, so a table with no readable columns still appears with
                // an empty list.
                schema[$"TABLE:{schemaName}.{tableName}"] = new List<string>();
            }
        }

        // Now get columns for each table
        foreach (var (schemaName, tableName) in tableNames)
        {
            // Returns one row per column in ordinal order. The LEFT JOIN to primary-key usage
            // yields 'PK' or an empty string. The LEFT JOIN through the referential constraints
            // yields "FK -> schema.table.column" or an empty string. Schema and table names go in
            // as parameters rather than spliced text.
            var columnQuery = @"
                        SELECT
                            c.COLUMN_NAME,
                            c.DATA_TYPE,
                            c.CHARACTER_MAXIMUM_LENGTH,
                            c.NUMERIC_PRECISION,
                            c.NUMERIC_SCALE,
                            c.IS_NULLABLE,
                            c.COLUMN_DEFAULT,
                            CASE WHEN pk.COLUMN_NAME IS NOT NULL THEN 'PK' ELSE '' END AS IS_PRIMARY_KEY,
                            CASE WHEN fk.COLUMN_NAME IS NOT NULL THEN
                                'FK -> ' + fk.REFERENCED_SCHEMA + '.' + fk.REFERENCED_TABLE + '.' + fk.REFERENCED_COLUMN
                            ELSE '' END AS FOREIGN_KEY_REF
                        FROM INFORMATION_SCHEMA.COLUMNS c
                        LEFT JOIN (
                            SELECT ku.TABLE_SCHEMA, ku.TABLE_NAME, ku.COLUMN_NAME
                            FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                            JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku
                                ON tc.CONSTRAINT_NAME = ku.CONSTRAINT_NAME
                                AND tc.TABLE_SCHEMA = ku.TABLE_SCHEMA
                            WHERE tc.CONSTRAINT_TYPE = 'PRIMARY KEY'
                        ) pk ON c.TABLE_SCHEMA = pk.TABLE_SCHEMA AND c.TABLE_NAME = pk.TABLE_NAME AND c.COLUMN_NAME = pk.COLUMN_NAME
                        LEFT JOIN (
                            SELECT
                                fk.TABLE_SCHEMA,
                                fk.TABLE_NAME,
                                cu.COLUMN_NAME,
                                pk.TABLE_SCHEMA AS REFERENCED_SCHEMA,
                                pk.TABLE_NAME AS REFERENCED_TABLE,
                                pt.COLUMN_NAME AS REFERENCED_COLUMN
                            FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc
                            JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS fk
                                ON rc.CONSTRAINT_NAME = fk.CONSTRAINT_NAME
                                AND rc.CONSTRAINT_SCHEMA = fk.CONSTRAINT_SCHEMA
                            JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS pk
                                ON rc.UNIQUE_CONSTRAINT_NAME = pk.CONSTRAINT_NAME
                                AND rc.UNIQUE_CONSTRAINT_SCHEMA = pk.CONSTRAINT_SCHEMA
                            JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE cu
                                ON fk.CONSTRAINT_NAME = cu.CONSTRAINT_NAME
                                AND fk.TABLE_SCHEMA = cu.TABLE_SCHEMA
                            JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE pt
                                ON pk.CONSTRAINT_NAME = pt.CONSTRAINT_NAME
                                AND pk.TABLE_SCHEMA = pt.TABLE_SCHEMA
                                AND cu.ORDINAL_POSITION = pt.ORDINAL_POSITION
                        ) fk ON c.TABLE_SCHEMA = fk.TABLE_SCHEMA AND c.TABLE_NAME = fk.TABLE_NAME AND c.COLUMN_NAME = fk.COLUMN_NAME
                        WHERE c.TABLE_SCHEMA = @SchemaName AND c.TABLE_NAME = @TableName
                        ORDER BY c.ORDINAL_POSITION";

            var columnCommand = new SqlCommand(columnQuery, connection);
            columnCommand.Parameters.AddWithValue("@SchemaName", schemaName);
            columnCommand.Parameters.AddWithValue("@TableName", tableName);

            // This reader's using is scoped to the loop body, so it is disposed at the end of each
            // pass before the next table's command runs.
            using var reader = await columnCommand.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // The reader columns are read by position, so BuildColumnDefinition depends on the
                // SELECT order in columnQuery above.
                var columnDef = BuildColumnDefinition(reader);
                schema[$"TABLE:{schemaName}.{tableName}"].Add(columnDef);
            }
        }

        // Get views with columns
        await GetViewsAsync(connection, schema);

        // Get stored procedures with parameters
        await GetStoredProceduresAsync(connection, schema);

        // Get functions with parameters
        await GetFunctionsAsync(connection, schema);

        return schema;
    }

    /// <summary>
    /// Turns one column row into a line such as "Name VARCHAR(50) NOT NULL" or "Id INT PRIMARY KEY
    /// NOT NULL". Ordinal 3 is read as a byte and ordinal 4 as an int, to match the catalog types
    /// of NUMERIC_PRECISION and NUMERIC_SCALE.
    /// </summary>
    private string BuildColumnDefinition(SqlDataReader reader)
    {
        var columnName = reader.GetString(0);
        var dataType = reader.GetString(1);
        var maxLength = reader.IsDBNull(2) ? (int?)null : reader.GetInt32(2);
        var precision = reader.IsDBNull(3) ? (byte?)null : reader.GetByte(3);
        var scale = reader.IsDBNull(4) ? (int?)null : reader.GetInt32(4);
        var isNullable = reader.GetString(5);
        var defaultValue = reader.IsDBNull(6) ? null : reader.GetString(6);
        var isPrimaryKey = reader.GetString(7);
        var foreignKeyRef = reader.GetString(8);

        var sb = new System.Text.StringBuilder(columnName);
        sb.Append(" ");
        sb.Append(dataType.ToUpper());

        // CHARACTER_MAXIMUM_LENGTH is -1 for MAX types, so the > 0 test drops the size for those.
        // For example, NVARCHAR(MAX) prints just "NVARCHAR" and VARCHAR(50) prints "VARCHAR(50)".
        if (maxLength.HasValue && maxLength > 0 && maxLength < int.MaxValue)
        {
            sb.Append($"({maxLength})");
        }
        else if (precision.HasValue && scale.HasValue && scale > 0)
        {
            // Precision and scale are shown only when scale is above zero. DECIMAL(10,2) gives
            // "DECIMAL(10,2)", while INT, which has precision 10 and scale 0, gives plain "INT".
            sb.Append($"({precision},{scale})");
        }

        // Flags are appended in a fixed order: key, nullability, default, then foreign key. The PK
        // and FK values come from the CASE expressions, which are empty strings rather than NULL
        // when they do not apply.
        if (isPrimaryKey == "PK") sb.Append(" PRIMARY KEY");
        if (isNullable == "NO") sb.Append(" NOT NULL");
        // The default is appended exactly as the catalog stores it, which usually includes its
        // surrounding parentheses, for example "DEFAULT (getdate())".
        if (!string.IsNullOrEmpty(defaultValue)) sb.Append($" DEFAULT {defaultValue}");
        // Wrapped in brackets, for example "CustomerId INT NOT NULL [FK -> dbo.Customers.Id]".
        if (!string.IsNullOrEmpty(foreignKeyRef)) sb.Append($" [{foreignKeyRef}]");

        return sb.ToString();
    }

    /// <summary>
    /// Uses the same two-pass pattern as tables. View lines carry only the name, the type, the
    /// length and NOT NULL; they have no key, default or precision details.
    /// </summary>
    private async Task GetViewsAsync(SqlConnection connection, Dictionary<string, List<string>> schema)
    {
        var viewQuery = @"
                SELECT TABLE_SCHEMA, TABLE_NAME
                FROM INFORMATION_SCHEMA.VIEWS";

        var viewCommand = new SqlCommand(viewQuery, connection);
        var viewNames = new List<(string Schema, string Name)>();

        using (var viewReader = await viewCommand.ExecuteReaderAsync())
        {
            while (await viewReader.ReadAsync())
            {
                var schemaName = viewReader.GetString(0);
                var viewName = viewReader.GetString(1);
                viewNames.Add((schemaName, viewName));
                // The entry is created before any columns are read, so every listed view has a key
                // even if its column query returns nothing.
                schema[$"VIEW:{schemaName}.{viewName}"] = new List<string>();
            }
        }

        foreach (var (schemaName, viewName) in viewNames)
        {
            var columnQuery = @"
                    SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE
                    FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_SCHEMA = @SchemaName AND TABLE_NAME = @ViewName
                    ORDER BY ORDINAL_POSITION";

            var columnCommand = new SqlCommand(columnQuery, connection);
            columnCommand.Parameters.AddWithValue("@SchemaName", schemaName);
            columnCommand.Parameters.AddWithValue("@ViewName", viewName);

            using var reader = await columnCommand.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var columnName = reader.GetString(0);
                var dataType = reader.GetString(1);
                var maxLength = reader.IsDBNull(2) ? (int?)null : reader.GetInt32(2);
                var isNullable = reader.GetString(3);

                var sb = new System.Text.StringBuilder(columnName);
                sb.Append(" ");
                sb.Append(dataType.ToUpper());
                // Uses the same length rule as BuildColumnDefinition: MAX types show no size.
                if (maxLength.HasValue && maxLength > 0 && maxLength < int.MaxValue)
                {
                    sb.Append($"({maxLength})");
                }
                if (isNullable == "NO") sb.Append(" NOT NULL");

                schema[$"VIEW:{schemaName}.{viewName}"].Add(sb.ToString());
            }
        }
    }

    /// <summary>
    /// Lists user procedures; is_ms_shipped = 0 leaves out system procedures. It then adds one line
    /// per parameter, in declared order.
    /// </summary>
    private async Task GetStoredProceduresAsync(SqlConnection connection, Dictionary<string, List<string>> schema)
    {
        var procQuery = @"
                SELECT
                    p.name AS ProcedureName,
                    SCHEMA_NAME(p.schema_id) AS SchemaName
                FROM sys.procedures p
                WHERE p.is_ms_shipped = 0
                ORDER BY p.name";

        var procCommand = new SqlCommand(procQuery, connection);
        var procNames = new List<(string Schema, string Name)>();

        using (var procReader = await procCommand.ExecuteReaderAsync())
        {
            while (await procReader.ReadAsync())
            {
                var procName = procReader.GetString(0);
                var schemaName = procReader.GetString(1);
                procNames.Add((schemaName, procName));
                // A procedure without parameters keeps an empty list.
                schema[$"PROCEDURE:{schemaName}.{procName}"] = new List<string>();
            }
        }

        foreach (var (schemaName, procName) in procNames)
        {
            // The procedure is matched by name and by SCHEMA_NAME, so procedures with the same
            // name in different schemas each get only their own parameters.
            var paramQuery = @"
                    SELECT
                        par.name AS ParameterName,
                        TYPE_NAME(par.user_type_id) AS DataType,
                        par.max_length,
                        par.is_output
                    FROM sys.procedures p
                    JOIN sys.parameters par ON p.object_id = par.object_id
                    WHERE p.name = @ProcName AND SCHEMA_NAME(p.schema_id) = @SchemaName
                    ORDER BY par.parameter_id";

            var paramCommand = new SqlCommand(paramQuery, connection);
            paramCommand.Parameters.AddWithValue("@ProcName", procName);
            paramCommand.Parameters.AddWithValue("@SchemaName", schemaName);

            using var reader = await paramCommand.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var paramName = reader.GetString(0);
                var dataType = reader.GetString(1);
                // max_length in sys.parameters is a smallint, so it is read with GetInt16. It is
                // -1 for MAX types.
                var maxLength = reader.GetInt16(2);
                var isOutput = reader.GetBoolean(3);

                var sb = new System.Text.StringBuilder(paramName);
                sb.Append(" ");
                sb.Append(dataType.ToUpper());
                // Sizes of -1 (MAX) and of 8000 or more are not printed. For example, a VARCHAR
                // max_length of 20 prints "(20)", while -1 prints just the type name.
                sb.Append(FormatParameterLength(dataType, maxLength));
                // OUTPUT marks parameters that the procedure can write back to the caller.
                if (isOutput) sb.Append(" OUTPUT");

                schema[$"PROCEDURE:{schemaName}.{procName}"].Add(sb.ToString());
            }
        }
    }

    /// <summary>
    /// Lists user functions of three kinds and adds their parameters. For scalar functions it also
    /// adds a RETURNS line.
    /// </summary>
    private async Task GetFunctionsAsync(SqlConnection connection, Dictionary<string, List<string>> schema)
    {
        // The WHERE clause admits only FN, IF and TF, so the CASE always maps to one of its three
        // labels.
        var funcQuery = @"
                SELECT
                    o.name AS FunctionName,
                    SCHEMA_NAME(o.schema_id) AS SchemaName,
                    CASE o.type
                        WHEN 'FN' THEN 'SCALAR'
                        WHEN 'IF' THEN 'INLINE TABLE'
                        WHEN 'TF' THEN 'TABLE'
                        ELSE o.type
                    END AS FunctionType
                FROM sys.objects o
                WHERE o.type IN ('FN', 'IF', 'TF') AND o.is_ms_shipped = 0
                ORDER BY o.name";

        var funcCommand = new SqlCommand(funcQuery, connection);
        var funcNames = new List<(string Schema, string Name, string Type)>();

        using (var funcReader = await funcCommand.ExecuteReaderAsync())
        {
            while (await funcReader.ReadAsync())
            {
                var funcName = funcReader.GetString(0);
                var schemaName = funcReader.GetString(1);
                var funcType = funcReader.GetString(2);
                funcNames.Add((schemaName, funcName, funcType));
                // The first line of each function's list is always a comment line giving its kind,
                // for example "-- SCALAR FUNCTION". Parameter lines follow it.
                schema[$"FUNCTION:{schemaName}.{funcName}"] = new List<string> { $"-- {funcType} FUNCTION" };
            }
        }

        foreach (var (schemaName, funcName, funcType) in funcNames)
        {
            // parameter_id > 0 skips row 0, which sys.parameters uses for a scalar function's
            // return value. That row is read separately below.
            var paramQuery = @"
                    SELECT
                        par.name AS ParameterName,
                        TYPE_NAME(par.user_type_id) AS DataType,
                        par.max_length,
                        par.is_output
                    FROM sys.objects o
                    JOIN sys.parameters par ON o.object_id = par.object_id
                    WHERE o.name = @FuncName AND SCHEMA_NAME(o.schema_id) = @SchemaName
                        AND par.parameter_id > 0
                    ORDER BY par.parameter_id";

            var paramCommand = new SqlCommand(paramQuery, connection);
            paramCommand.Parameters.AddWithValue("@FuncName", funcName);
            paramCommand.Parameters.AddWithValue("@SchemaName", schemaName);

            using var reader = await paramCommand.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                var paramName = reader.GetString(0);
                var dataType = reader.GetString(1);
                var maxLength = reader.GetInt16(2);

                var sb = new System.Text.StringBuilder(paramName);
                sb.Append(" ");
                sb.Append(dataType.ToUpper());
                sb.Append(FormatParameterLength(dataType, maxLength));

                schema[$"FUNCTION:{schemaName}.{funcName}"].Add(sb.ToString());
            }

            // Compares against the label built by the CASE in funcQuery, so the two strings must
            // stay the same.
            if (funcType == "SCALAR")
            {
                // Fetches the parameter_id 0 row, whose type is the scalar function's return type.
                var returnQuery = @"
                        SELECT TYPE_NAME(ret.user_type_id) AS ReturnType
                        FROM sys.objects o
                        JOIN sys.parameters ret ON o.object_id = ret.object_id AND ret.parameter_id = 0
                        WHERE o.name = @FuncName AND SCHEMA_NAME(o.schema_id) = @SchemaName";

                var returnCommand = new SqlCommand(returnQuery, connection);
                returnCommand.Parameters.AddWithValue("@FuncName", funcName);
                returnCommand.Parameters.AddWithValue("@SchemaName", schemaName);

                // The as string cast turns a missing row (null) or DBNull into null. In that case
                // no RETURNS line is added.
                var returnType = await returnCommand.ExecuteScalarAsync() as string;
                if (!string.IsNullOrEmpty(returnType))
                {
                    schema[$"FUNCTION:{schemaName}.{funcName}"].Add($"RETURNS {returnType.ToUpper()}");
                }
            }
        }
    }

    private static string FormatParameterLength(string dataType, short maxLength)
    {
        if (maxLength <= 0 || maxLength >= 8000) return string.Empty;
        switch (dataType.ToLowerInvariant())
        {
            case "nchar":
            case "nvarchar":
                return $"({maxLength / 2})";
            case "char":
            case "varchar":
            case "binary":
            case "varbinary":
                return $"({maxLength})";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Runs any SQL text as given, without parameters, and loads every row into memory. A statement
    /// that returns no result set gives FieldCount 0, so both lists come back empty.
    /// </summary>
    public async Task<(List<string> Columns, List<Dictionary<string, object?>> Rows)> ExecuteQueryAsync(string connectionString, string sql)
    {
        using var connection = new SqlConnection(connectionString);
        return await DatabaseProviderCommon.ExecuteQueryAsync(connection, sql);
    }

    /// <summary>
    /// Returns the rows-affected count from ExecuteNonQueryAsync, which is -1 for statements that
    /// report no count.
    /// </summary>
    public async Task<int> ExecuteNonQueryAsync(string connectionString, string sql)
    {
        using var connection = new SqlConnection(connectionString);
        return await DatabaseProviderCommon.ExecuteNonQueryAsync(connection, sql);
    }

    /// <summary>
    /// Returns fixed dialect guidance as one text block. Its numbered lines are inside a verbatim
    /// string, so line breaks and indentation are kept exactly.
    /// </summary>
    public string GetSqlSyntaxRules()
    {
        return @"T-SQL (Microsoft SQL Server) Syntax Rules:
1. Use square brackets [TableName] for identifiers with special characters or reserved words
2. Use TOP N instead of LIMIT N for limiting rows (e.g., SELECT TOP 10 * FROM Table)
3. String concatenation uses + operator (e.g., FirstName + ' ' + LastName)
4. Use GETDATE() for current date/time, DATEADD/DATEDIFF for date arithmetic
5. Use ISNULL() or COALESCE() for null handling
6. Boolean values are represented as 1/0 (BIT type)
7. Use IDENTITY for auto-increment columns
8. String literals use single quotes 'text'
9. Use OFFSET/FETCH for pagination (e.g., OFFSET 10 ROWS FETCH NEXT 10 ROWS ONLY)
10. Common table expressions use WITH clause
11. Use EXEC or EXECUTE to call stored procedures
12. Table variables declared with DECLARE @TableVar TABLE (...)";
    }

    /// <summary>
    /// Brackets are the default identifier quotes for this dialect, for example "[Order Details]".
    /// </summary>
    public (string StartQuote, string EndQuote) GetIdentifierQuotes()
    {
        return ("[", "]");
    }
}
