// Stand-in for the chat model's answer to the AI SQL query builder: a rule-based translation of
// the plain-language request over the schema text the service sends (its CREATE TABLE and view
// lines), answered inside a ```sql fence as a model would. It reads: the table named (or its
// singular), "count"/"how many"/"number of", columns named before the table, "where/whose/with
// <column> is <value>", "first/top N", "ordered/sorted by <column> [descending]". Requests it can't
// translate get a plain answer that says it is a stand-in.
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class SqlQueryResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        var system = request.System;
        if (!system.Contains("You are an expert SQL query generator for")) return null;

        var ask = Regex.Match(request.LastUser, @"Generate a (.+?) SQL query for: (.*)", RegexOptions.Singleline);
        var (queryType, text) = (ask.Groups[1].Value, ask.Groups[2].Value.Split('\n')[0].Trim());
        if (queryType != "SELECT")
            return $"I am a stand-in of the chat model and translate only SELECT requests, not {queryType}: {text}";

        var tSql = system.Contains("(T-SQL)");
        var quotes = Regex.Match(system, @"8\. Use (\S+?)identifier(\S+?) syntax");
        var (open, close) = (quotes.Groups[1].Value, quotes.Groups[2].Value);
        var tables = ReadTables(system, open, close);

        var lower = text.ToLowerInvariant();
        var words = Regex.Matches(lower, @"[\p{L}\p{N}_]+").Select(m => m.Value).ToList();
        var match = tables
            .Select(t => (Table: t, At: words.FindIndex(w => w == t.Short || w == t.Short.TrimEnd('s') || w + "s" == t.Short)))
            .Where(m => m.At >= 0)
            .OrderBy(m => m.At)
            .FirstOrDefault();
        if (match.Table == null)
            return $"I am a stand-in of the chat model and found no table of the schema in: {text}";
        var (table, at) = match;

        string Quote(string name) => Regex.IsMatch(name, "^[a-z_][a-z0-9_]*$") ? name : open + name + close;
        var from = string.Join(".", table.Name.Split('.').Select(Quote));

        var where = Regex.Match(lower, @"\b(?:where|whose|with)\s+([\p{L}\p{N}_]+)\s+(?:is|=|equals|of)\s+(.+?)(?=\s+(?:ordered|sorted|order)\b|$)");
        var condition = "";
        if (where.Success && table.Columns.Contains(where.Groups[1].Value))
        {
            var raw = text.Substring(where.Groups[2].Index, where.Groups[2].Length).Trim().Trim('\'', '"');
            var value = Regex.IsMatch(raw, @"^-?\d+(\.\d+)?$") ? raw : "'" + raw.Replace("'", "''") + "'";
            condition = $" WHERE {Quote(where.Groups[1].Value)} = {value}";
        }

        var order = Regex.Match(lower, @"\b(?:ordered|sorted|order)\s+by\s+([\p{L}\p{N}_]+)(\s+desc)?");
        var orderBy = order.Success && table.Columns.Contains(order.Groups[1].Value)
            ? $" ORDER BY {Quote(order.Groups[1].Value)}{(order.Groups[2].Success ? " DESC" : "")}" : "";

        var limit = Regex.Match(lower, @"\b(?:first|top)\s+(\d+)");
        string sql;
        if (Regex.IsMatch(lower, @"\b(count|how many|number of)\b"))
        {
            sql = $"SELECT COUNT(*) AS count FROM {from}{condition}";
        }
        else
        {
            var named = words.Take(at).Where(w => table.Columns.Contains(w) && w != where.Groups[1].Value).Distinct().ToList();
            var columns = named.Count > 0 ? string.Join(", ", named.Select(Quote)) : "*";
            var top = limit.Success && tSql ? $"TOP {limit.Groups[1].Value} " : "";
            sql = $"SELECT {top}{columns} FROM {from}{condition}{orderBy}";
            if (limit.Success && !tSql) sql += $" LIMIT {limit.Groups[1].Value}";
        }
        return $"```sql\n{sql};\n```";
    }

    record Table(string Name, string Short, HashSet<string> Columns);

    /// <summary>Tables and views of the schema text: "CREATE TABLE q name q (" + column lines, "-- View: q name q" + "--     column" lines.</summary>
    static List<Table> ReadTables(string system, string open, string close)
    {
        var tables = new List<Table>();
        Table? current = null;
        foreach (var raw in system.Split('\n'))
        {
            var line = raw.Trim();
            var head = Regex.Match(line, @"^(?:CREATE TABLE |-- View: )(.+?)(?: \()?$");
            if (head.Success && (line.StartsWith("CREATE TABLE ") || line.StartsWith("-- View: ")))
            {
                var name = head.Groups[1].Value;
                name = name.Replace(close + "." + open, ".");
                if (name.StartsWith(open) && name.EndsWith(close)) name = name[open.Length..^close.Length];
                current = new Table(name, name.Split('.').Last().ToLowerInvariant(), new HashSet<string>());
                tables.Add(current);
            }
            else if (current != null && (line == ");" || line.Length == 0))
            {
                current = null;
            }
            else if (current != null && line != "-- Columns:")
            {
                var column = line.TrimStart('-', ' ').Split(' ')[0];
                if (column.Length > 0) current.Columns.Add(column.ToLowerInvariant());
            }
        }
        return tables;
    }
}
