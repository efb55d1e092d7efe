// Stand-in of the chat service for the AI PowerShell page: turns a plain-language request into a
// PowerShell command by rules (list files → Get-ChildItem, ...), answered in a ```powershell block.
// A request no rule covers gets a plain answer saying so.
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class PowerShellChatResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        if (!request.System.Contains("PowerShell command generator")) return null;
        // The page sends the request followed by its instruction: the request is the first paragraph.
        var text = request.LastUser.Split("\n\n")[0].Trim();
        var command = ToCommand(text);
        return command == null
            ? $"I am a stand-in of the chat service: none of my rules turns \"{text}\" into a PowerShell command."
            : "```powershell\n" + command + "\n```";
    }

    /// <summary>
    /// Rules are tried in a fixed order and the first match wins, so "count files in docs" gives
    /// (Get-ChildItem -LiteralPath 'docs' -File).Count rather than a listing. Only a path that ends
    /// the request is read as the target.
    /// </summary>
    static string? ToCommand(string text)
    {
        var lower = text.ToLowerInvariant();
        var path = Regex.Match(text, @"(?:in|of|at|from|under|named|called)\s+(""[^""]+""|'[^']+'|\S+)\s*$");
        var target = path.Success ? Quote(path.Groups[1].Value.Trim('"', '\'', '.', '?')) : null;
        var where = target == null ? string.Empty : " -LiteralPath " + target;

        if (Regex.IsMatch(lower, @"\b(count|how many)\b.*\bfiles?\b")) return $"(Get-ChildItem{where} -File).Count";
        if (Regex.IsMatch(lower, @"\b(list|show|get|display)\b.*\b(files?|folders?|directory|directories|contents?)\b") && !lower.Contains("content of"))
            return "Get-ChildItem" + where;
        if (Regex.IsMatch(lower, @"\b(read|show|print|display|get)\b.*\bcontent of\b") && target != null) return "Get-Content -LiteralPath " + target;
        if (Regex.IsMatch(lower, @"\b(create|make|new)\b.*\b(folder|directory)\b") && target != null) return "New-Item -ItemType Directory -Path " + target;
        if (Regex.IsMatch(lower, @"\b(create|make|new)\b.*\bfile\b") && target != null) return "New-Item -ItemType File -Path " + target;
        if (Regex.IsMatch(lower, @"\b(delete|remove)\b") && target != null) return "Remove-Item -LiteralPath " + target;
        if (Regex.IsMatch(lower, @"\b(current|working) (directory|folder)\b|\bwhere am i\b")) return "Get-Location";
        if (Regex.IsMatch(lower, @"\b(date|time)\b")) return "Get-Date";
        if (Regex.IsMatch(lower, @"\bprocess(es)?\b")) return "Get-Process | Sort-Object CPU -Descending | Select-Object -First 10";
        if (Regex.IsMatch(lower, @"\b(disk|drive)s?\b")) return "Get-PSDrive -PSProvider FileSystem";
        if (Regex.IsMatch(lower, @"\benvironment variables?\b")) return "Get-ChildItem Env:";
        if (Regex.IsMatch(lower, @"\b(computer|host|machine) ?name\b")) return "[System.Net.Dns]::GetHostName()";
        var say = Regex.Match(text, @"^(?:say|echo|print|write)\s+(.+)$", RegexOptions.IgnoreCase);
        if (say.Success) return "Write-Output " + Quote(say.Groups[1].Value);
        return null;
    }

    static string Quote(string value) => "'" + value.Replace("'", "''") + "'";
}
