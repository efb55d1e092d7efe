/*
 * Pieces the providers share: running SQL text as given over an open ADO.NET connection (all
 * four); for the PostgreSQL, MySQL and SQLite providers, running catalog queries with their values
 * as parameters and writing one column as a line of the schema text, in the MSSQL provider's
 * format ("Name VARCHAR(50) PRIMARY KEY NOT NULL DEFAULT x [FK -> schema.table.column]").
 */
using System.Data.Common;

namespace WhisperUI.Services.DatabaseProviders;

internal static class DatabaseProviderCommon
{
    /// <summary>Runs the SQL as given and loads every row; a statement without a result set gives two empty lists.</summary>
    public static async Task<(List<string> Columns, List<Dictionary<string, object?>> Rows)> ExecuteQueryAsync(DbConnection connection, string sql)
    {
        var columns = new List<string>();
        var rows = new List<Dictionary<string, object?>>();

        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await using var reader = await command.ExecuteReaderAsync();

        for (int i = 0; i < reader.FieldCount; i++)
        {
            // Column names are captured before any rows are read, so a query that returns no rows
            // still reports its columns.
            columns.Add(reader.GetName(i));
        }

        while (await reader.ReadAsync())
        {
            var row = new Dictionary<string, object?>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // SQL NULL arrives as DBNull.Value, not null. When two columns share a name, the
                // later column's value overwrites the earlier one in the row, while columns keeps
                // both names.
                row[columns[i]] = reader.GetValue(i);
            }
            rows.Add(row);
        }

        return (columns, rows);
    }

    public static async Task<int> ExecuteNonQueryAsync(DbConnection connection, string sql)
    {
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        return await command.ExecuteNonQueryAsync();
    }

    public static async Task<bool> TestConnectionAsync(DbConnection connection)
    {
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT 1";
        await command.ExecuteScalarAsync();
        return true;
    }

    /// <summary>Runs a catalog query on an open connection, its values passed as the named parameters, and returns its rows as arrays.</summary>
    public static async Task<List<object?[]>> QueryAsync(DbConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        var rows = new List<object?[]>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            var values = new object?[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(values);
        }
        return rows;
    }

    public static string? Text(object? value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

    public static long? Number(object? value) => value == null ? null : Convert.ToInt64(value, CultureInfo.InvariantCulture);

    /// <summary>One column line: the size for sized types, precision and scale when the scale is above zero, then the flags.</summary>
    public static string ColumnDefinition(string name, string dataType, long? maxLength, long? precision, long? scale,
        bool notNull, string? defaultValue, bool isPrimaryKey, string? foreignKeyRef)
    {
        var sb = new System.Text.StringBuilder(name);
        sb.Append(' ');
        sb.Append(dataType.ToUpperInvariant());
        if (maxLength is > 0 and < int.MaxValue)
        {
            sb.Append($"({maxLength})");
        }
        else if (precision.HasValue && scale is > 0)
        {
            sb.Append($"({precision},{scale})");
        }
        if (isPrimaryKey) sb.Append(" PRIMARY KEY");
        if (notNull) sb.Append(" NOT NULL");
        if (!string.IsNullOrEmpty(defaultValue)) sb.Append($" DEFAULT {defaultValue}");
        if (!string.IsNullOrEmpty(foreignKeyRef)) sb.Append($" [{foreignKeyRef}]");
        return sb.ToString();
    }
}
