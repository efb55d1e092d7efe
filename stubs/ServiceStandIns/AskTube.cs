// Stand-in for the chat model's answer to AskTube's YouTube video Q&A. The service sends only the
// video's URL, expecting the model to fetch it with yt-dlp: it takes the video's English subtitles
// or automatic captions with Debian's yt-dlp, and answers from their lines and from the text that
// came with the question: the earlier turns and any text attachment (the conversation history).
// It gives the sentences that share the most words with the question, or, when none share any,
// a plain answer that says it is a stand-in.
using System.Diagnostics;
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
            .Concat(request.Messages.SelectMany(m => m.DataUrls).Select(TextOf).OfType<string>())
            .Append(Captions(url));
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
            return $"I am a stand-in of the chat model: nothing in the subtitles of {url} or sent with the question \"{question}\" answers it.";
        return string.Join(" ", best.Where(b => b.Shared == best[0].Shared).Select(b => b.Sentence));
    }

    static HashSet<string> Words(string text) =>
        Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}]+").Select(m => m.Value).Where(w => !StopWords.Contains(w)).ToHashSet();

    /// <summary>The text lines of the video's subtitles or automatic captions as yt-dlp gets them ("" when none).</summary>
    static string Captions(string url)
    {
        var dir = Directory.CreateTempSubdirectory("asktube-").FullName;
        try
        {
            var start = new ProcessStartInfo("yt-dlp") { RedirectStandardError = true };
            foreach (var a in new[] { "--quiet", "--skip-download", "--write-subs", "--write-auto-subs", "--sub-langs", "en.*", "--sub-format", "vtt/srt/best", "-o", Path.Combine(dir, "video"), url })
                start.ArgumentList.Add(a);
            using (var p = Process.Start(start)!) { p.StandardError.ReadToEnd(); p.WaitForExit(); }
            return string.Join("\n", Directory.GetFiles(dir).SelectMany(File.ReadAllLines)
                .Where(l => !l.Contains("-->") && !Regex.IsMatch(l, @"^(WEBVTT|Kind:|Language:|\d+\s*$)"))
                .Select(l => Regex.Replace(l, "<[^>]*>", "")));
        }
        finally { Directory.Delete(dir, true); }
    }

    static string? TextOf(string dataUrl)
    {
        if (!dataUrl.StartsWith("data:text/")) return null;
        return Encoding.UTF8.GetString(Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(";base64,") + 8)..]));
    }
}
