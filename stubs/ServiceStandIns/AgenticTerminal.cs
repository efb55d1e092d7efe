// Stand-in of the terminal agent API (AgenticTerminalHttpStartServer): POST /api/terminal/instances
// gives an instanceId; POST .../{id}/ask {message} turns the message into a shell command by rules
// ("list files in X" → ls -la X, "run CMD" or "$ CMD" → CMD), runs it with /bin/sh and answers with
// a thinking message (the command) and a message with its output; GET .../{id}/messages lists all.
// A message no rule covers gets a plain answer saying it's a stand-in.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class AgenticTerminalStandIn : IStandIn
{
    record TerminalMessage(string id, bool isThinking, string message);

    readonly ConcurrentDictionary<string, List<TerminalMessage>> instances = new();

    public void Map(WebApplication app)
    {
        app.MapPost("/api/terminal/instances", () =>
        {
            var id = Guid.NewGuid().ToString("N");
            instances[id] = new List<TerminalMessage>();
            return Results.Json(new { instanceId = id });
        });
        app.MapGet("/api/terminal/instances/{id}/messages", (string id) =>
        {
            if (!instances.TryGetValue(id, out var messages)) return Results.NotFound();
            lock (messages) return Results.Json(messages.ToArray());
        });
        app.MapPost("/api/terminal/instances/{id}/ask", async (string id, HttpRequest http) =>
        {
            if (!instances.TryGetValue(id, out var messages)) return Results.NotFound();
            var body = JsonNode.Parse(await new StreamReader(http.Body).ReadToEndAsync());
            var text = body?["message"]?.GetValue<string>()?.Trim() ?? string.Empty;
            var added = new List<TerminalMessage>();
            var command = ToCommand(text);
            if (command == null)
                added.Add(new(Guid.NewGuid().ToString("N"), false,
                    $"I am a stand-in of the terminal agent: none of my rules turns \"{text}\" into a shell command."));
            else
            {
                added.Add(new(Guid.NewGuid().ToString("N"), true, "$ " + command));
                added.Add(new(Guid.NewGuid().ToString("N"), false, await RunAsync(command)));
            }
            lock (messages) messages.AddRange(added);
            return Results.Json(new { messages = added });
        });
    }

    static string? ToCommand(string text)
    {
        var literal = Regex.Match(text, @"^(?:\$\s*|run\s+)(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (literal.Success) return literal.Groups[1].Value.Trim();
        var lower = text.ToLowerInvariant();
        var path = Regex.Match(text, @"(?:in|of|at|from|under)\s+(""[^""]+""|'[^']+'|\S+)\s*$");
        var target = path.Success ? Quote(path.Groups[1].Value.Trim('"', '\'', '?')) : null;
        if (Regex.IsMatch(lower, @"\b(count|how many)\b.*\bfiles?\b")) return $"find {target ?? "."} -maxdepth 1 -type f | wc -l";
        if (Regex.IsMatch(lower, @"\b(list|show)\b.*\b(files?|folders?|directory|contents?)\b") && !lower.Contains("content of")) return "ls -la" + (target == null ? "" : " " + target);
        if (Regex.IsMatch(lower, @"\b(read|show|print)\b.*\bcontent of\b") && target != null) return "cat " + target;
        if (Regex.IsMatch(lower, @"\b(disk|space)\b")) return "df -h" + (target == null ? "" : " " + target);
        if (Regex.IsMatch(lower, @"\b(current|working) (directory|folder)\b|\bwhere am i\b")) return "pwd";
        if (Regex.IsMatch(lower, @"\b(date|time)\b")) return "date";
        if (Regex.IsMatch(lower, @"\bprocess(es)?\b")) return "ps aux | head -15";
        if (Regex.IsMatch(lower, @"\b(who am i|user ?name)\b")) return "whoami";
        return null;
    }

    static string Quote(string value) => "'" + value.Replace("'", "'\\''") + "'";

    static async Task<string> RunAsync(string command)
    {
        var start = new ProcessStartInfo("/bin/sh") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add("-c");
        start.ArgumentList.Add(command);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        var text = ((await output) + (await errors)).TrimEnd();
        if (process.ExitCode != 0) text = $"exit code {process.ExitCode}\n{text}".TrimEnd();
        return text.Length == 0 ? "(no output)" : text;
    }
}
