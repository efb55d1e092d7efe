// Stand-in for the text correction service the voice-typing page posts to
// (/api/SystemPrompt/Chat: input "The sentence for you to fix is: [text]", a system prompt, a
// model and an output format). It corrects the bracketed text by rules — spacing collapsed,
// no space before punctuation and one after it, each sentence capitalised, a lone "i" made
// "I", a final period where the text has no closing punctuation — and answers in the
// service's shape: {"result": "<JSON string {\"result\": corrected}>"}.
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class TextCorrectionStandIn : IStandIn
{
    public void Map(WebApplication app) =>
        app.MapPost("/api/SystemPrompt/Chat", async (HttpRequest request) =>
        {
            var body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
            var input = body.TryGetProperty("input", out var i) ? i.GetString() ?? string.Empty : string.Empty;
            int open = input.IndexOf('['), close = input.LastIndexOf(']');
            var text = open >= 0 && close > open ? input[(open + 1)..close] : input;
            return Results.Json(new { result = JsonSerializer.Serialize(new { result = Correct(text) }) });
        });

    public static string Correct(string text)
    {
        var s = Regex.Replace(text.Trim(), @"\s+", " ");
        s = Regex.Replace(s, @"\s+([,.!?;:])", "$1");
        s = Regex.Replace(s, @"([,!?;:]|\.(?!\d))(?=[^\s,.!?;:""')\]])", "$1 ");
        s = Regex.Replace(s, @"\bi\b", "I");
        s = Regex.Replace(s, @"(^|[.!?]\s+)(\p{Ll})", m => m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant());
        if (s.Length > 0 && !".!?".Contains(s[^1])) s += ".";
        return s;
    }
}
