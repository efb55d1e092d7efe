/*
 * Turns an HTML fragment into plain text with HtmlAgilityPack, keeping its line structure and
 * collapsing runs of blank lines.
 */
using HtmlAgilityPack;

namespace WhisperUI;

public static class HtmlExtensions
{
    /// <summary>The text of an HTML fragment: tags, scripts and styles dropped, entities decoded.</summary>
    public static string StripHtml(string html)
    {
        if (string.IsNullOrEmpty(html)) return html ?? string.Empty;
        var doc = new HtmlDocument();
        doc.LoadHtml(html);
        // SelectNodes returns null when nothing matches, hence the empty fallbacks.
        foreach (var node in doc.DocumentNode.SelectNodes("//script|//style") ?? Enumerable.Empty<HtmlNode>())
            node.Remove();
        // A newline before each block or break element keeps its text on its own line, since
        // InnerText joins text nodes with no separator.
        foreach (var node in doc.DocumentNode.SelectNodes("//br|//p|//div|//tr|//li|//h1|//h2|//h3") ?? Enumerable.Empty<HtmlNode>())
            node.ParentNode.InsertBefore(doc.CreateTextNode("\n"), node);
        var text = HtmlEntity.DeEntitize(doc.DocumentNode.InnerText);
        var lines = text.Replace("\r", "").Split('\n').Select(l => l.Trim());
        // Three or more newlines become two, so "a\n\n\n\nb" gives "a\n\nb".
        return System.Text.RegularExpressions.Regex.Replace(string.Join("\n", lines), "\n{3,}", "\n\n").Trim();
    }
}
