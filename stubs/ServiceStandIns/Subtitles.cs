// Stands in for the OpenSubtitles REST search that the subtitle hub (Subtle.Model) calls:
//   GET /search/{moviebytesize-N/}{moviehash-H/}{query-Q/}sublanguageid-L → JSON array of results
//   GET /subtitles/download/{file}                                          → the file, gzip-compressed
// over the .srt files of the folder named by the environment variable STANDIN_SUBTITLES (read at
// each request). A file is named <release>.<iso639-2>.srt; it matches when its language is the one
// asked (or "all") and every word of the query appears in its release name.
using System.IO.Compression;

namespace ServiceStandIns;

public class SubtitleSearchStandIn : IStandIn
{
    public void Map(WebApplication app)
    {
        app.MapGet("/search/{**criteria}", (HttpRequest http, string criteria) =>
        {
            var fields = criteria.Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split('-', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            var language = fields.GetValueOrDefault("sublanguageid", "all");
            var words = fields.GetValueOrDefault("query", string.Empty)
                .Split(new[] { ' ', '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            var baseUrl = $"{http.Scheme}://{http.Host}";
            var results = SubtitleFiles()
                .Select(file => (file, name: Path.GetFileNameWithoutExtension(file)))
                .Select(f => (f.file, release: Path.GetFileNameWithoutExtension(f.name), lang: Path.GetExtension(f.name).TrimStart('.')))
                .Where(f => (language == "all" || language.Split(',').Contains(f.lang))
                            && words.All(w => f.release.Contains(w, StringComparison.OrdinalIgnoreCase)))
                .Select((f, i) => new
                {
                    IDSubtitleFile = (i + 1).ToString(),
                    SubFileName = Path.GetFileName(f.file),
                    SubFormat = "srt",
                    SubDownloadsCnt = new FileInfo(f.file).Length.ToString(),
                    UserNickName = "stand-in",
                    SubLanguageID = f.lang,
                    LanguageName = f.lang,
                    MovieReleaseName = f.release,
                    MatchedBy = "fulltext",
                    SubDownloadLink = $"{baseUrl}/subtitles/download/{Uri.EscapeDataString(Path.GetFileName(f.file))}",
                })
                .ToList();
            return Results.Json(results);
        });

        app.MapGet("/subtitles/download/{file}", (string file) =>
        {
            var path = SubtitleFiles().FirstOrDefault(f => Path.GetFileName(f) == file);
            if (path == null) return Results.NotFound();
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionLevel.Fastest, leaveOpen: true))
                gzip.Write(File.ReadAllBytes(path));
            return Results.Bytes(compressed.ToArray(), "application/x-gzip");
        });
    }

    static IEnumerable<string> SubtitleFiles()
    {
        var folder = Environment.GetEnvironmentVariable("STANDIN_SUBTITLES");
        return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.srt").Order() : [];
    }
}
