// Stand-in for the chat model's answer to AskTube's YouTube video Q&A. It can't open the video
// (the service sends only its URL, expecting the model to fetch it with yt-dlp), so it answers
// from the text that came with the question: the earlier turns and any text attachment (the
// conversation history). It gives the sentences that share the most words with the question,
// or, when none share any, a plain answer that says it is a stand-in.
using System.Text;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class AskTubeResponder : IChatResponder
{
    static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "a", "an", "the", "is", "are", "was", "were", "be", "do", "does", "did", "what", "when", "where", "who", "why",
        "how", "which", "of", "in", "on", "at", "to", "for", "and", "or", "it", "this", "that", "video", "about", "i", "you"
    };

    public string? Answer(ChatRequest request)
    {
        if (!request.System.StartsWith("You are a YouTube video analysis assistant")) return null;

        var last = request.Messages.Last(m => m.Role == "user");
        var url = Regex.Match(last.Text, @"YouTube URL: (\S+)").Groups[1].Value;
        var question = Regex.Match(last.Text, @"Question: (.+)").Groups[1].Value.Trim();

        var sent = request.Messages.Where(m => m != last && m.Role != "system").Select(m => m.Text)
            .Concat(request.Messages.SelectMany(m => m.DataUrls).Select(TextOf).OfType<string>());
        var sentences = sent
            .SelectMany(t => Regex.Split(t, @"(?<=[.!?])\s+|\n+"))
            .Select(s => Regex.Replace(s.Trim(), @"^(Question|user|assistant|system):\s*", ""))
            .Where(s => s.Length > 0 && !s.Contains("stand-in") && !s.Contains(question))
            .Distinct()
            .ToList();

        var asked = Words(question);
        var best = sentences
            .Select(s => (Sentence: s, Shared: Words(s).Count(asked.Contains)))
            .Where(s => s.Shared > 0)
            .OrderByDescending(s => s.Shared)
            .ToList();
        if (best.Count == 0)
            return $"I am a stand-in of the chat model: I can't open {url} here, and nothing sent with the question \"{question}\" answers it.";
        return string.Join(" ", best.Where(b => b.Shared == best[0].Shared).Select(b => b.Sentence));
    }

    static HashSet<string> Words(string text) =>
        Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Select(m => m.Value).Where(w => !StopWords.Contains(w)).ToHashSet();

    static string? TextOf(string dataUrl)
    {
        if (!dataUrl.StartsWith("data:text/")) return null;
        return Encoding.UTF8.GetString(Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(";base64,") + 8)..]));
    }
}
