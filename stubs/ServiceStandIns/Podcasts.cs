// Stands in for the podcast directory search (iTunes Search API shape):
//   GET /search?media=podcast&term=TEXT → { resultCount, results: [{ collectionName, artistName, feedUrl, artworkUrl600 }] }
// built from the RSS feed files it is given: the folder (or single .xml file) named by the
// environment variable STANDIN_PODCAST_FEEDS, read at each request. A feed matches when the term
// appears in its title, author, description or an episode title. The feeds themselves are served
// at GET /podcasts/feeds/{file}, which is the feedUrl each result gives.
using System.Xml.Linq;

namespace ServiceStandIns;

public class PodcastSearchStandIn : IStandIn
{
    static readonly XNamespace Itunes = "http://www.itunes.com/dtds/podcast-1.0.dtd";

    public void Map(WebApplication app)
    {
        app.MapGet("/search", (HttpRequest http, string? term) =>
        {
            var baseUrl = $"{http.Scheme}://{http.Host}";
            var results = FeedFiles()
                .Select(file => (file, rss: XDocument.Load(file).Root?.Element("channel")))
                .Where(f => f.rss != null && Matches(f.rss, term ?? string.Empty))
                .Select(f => new
                {
                    collectionName = f.rss!.Element("title")?.Value,
                    artistName = f.rss.Element(Itunes + "author")?.Value,
                    feedUrl = $"{baseUrl}/podcasts/feeds/{Uri.EscapeDataString(Path.GetFileName(f.file))}",
                    artworkUrl600 = f.rss.Element(Itunes + "image")?.Attribute("href")?.Value ?? f.rss.Element("image")?.Element("url")?.Value,
                })
                .ToList();
            return Results.Json(new { resultCount = results.Count, results });
        });

        app.MapGet("/podcasts/feeds/{file}", (string file) =>
        {
            var path = FeedFiles().FirstOrDefault(f => Path.GetFileName(f) == file);
            return path == null ? Results.NotFound() : Results.File(path, "application/rss+xml");
        });
    }

    static bool Matches(XElement channel, string term)
    {
        var texts = new[] { channel.Element("title")?.Value, channel.Element(Itunes + "author")?.Value, channel.Element("description")?.Value }
            .Concat(channel.Elements("item").Select(i => i.Element("title")?.Value));
        return texts.Any(t => t != null && t.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    static IEnumerable<string> FeedFiles()
    {
        var source = Environment.GetEnvironmentVariable("STANDIN_PODCAST_FEEDS");
        if (string.IsNullOrEmpty(source)) return [];
        if (File.Exists(source)) return [source];
        return Directory.Exists(source) ? Directory.GetFiles(source, "*.xml").Order() : [];
    }
}
