// Stand-in for the chat model's answer to the AI desktop organizer: a plan that groups the
// files listed in the request ("  - name | .ext | size | ...") by extension into folders, in
// the JSON the organizer parses ({plan_summary, categories, operations}).
using System.Text.Json;

namespace ServiceStandIns;

public class OrganizerPlanResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        if (!request.System.Contains("desktop/folder organizer assistant")) return null;

        var files = request.LastUser.Split('\n')
            .Where(l => l.StartsWith("  - "))
            .Select(l => l[4..].Split(" | "))
            .Where(p => p.Length >= 2 && !p[0].StartsWith('.'))
            .Select(p => (Name: p[0], Folder: FolderFor(p[1].Trim())))
            .ToList();
        var groups = files.GroupBy(f => f.Folder).OrderBy(g => g.Key).ToList();

        var plan = new
        {
            plan_summary = $"Stand-in plan: {files.Count} files grouped by extension into {groups.Count} folders.",
            categories = groups.Select(g => new { folder_name = g.Key, description = $"Files of type {g.Key}", file_count = g.Count() }),
            operations = files.Select(f => new { source = f.Name, destination_folder = f.Folder, operation = "move", reason = $"{f.Folder} file" })
        };
        return "```json\n" + JsonSerializer.Serialize(plan, new JsonSerializerOptions { WriteIndented = true }) + "\n```";
    }

    static string FolderFor(string extension) =>
        extension.TrimStart('.') is { Length: > 0 } e ? e.ToUpperInvariant() + " files" : "No extension";
}
