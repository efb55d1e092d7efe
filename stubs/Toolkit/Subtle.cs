// Stand-in for Subtle.Model, the subtitle-service client (OpenSubtitles), which can't be had:
// the languages it offers, the movie hash, and a client of the service's REST search
// (GET {service}/search/moviebytesize-N/moviehash-H/query-Q/sublanguageid-L → JSON array of
// results; each result's SubDownloadLink is a gzip-compressed subtitle file).
using System.IO.Compression;
using System.Net.Http;
using Newtonsoft.Json;
using Subtle.Model.Requests;
using Subtle.Model.Responses;

namespace Subtle.Model
{
    public static class OSDbConfig
    {
        public static IReadOnlyList<Language> Languages { get; } = new[]
        {
            ("ara", "ar", "Arabic"), ("chi", "zh", "Chinese (simplified)"), ("cze", "cs", "Czech"), ("dan", "da", "Danish"),
            ("dut", "nl", "Dutch"), ("eng", "en", "English"), ("fin", "fi", "Finnish"), ("fre", "fr", "French"),
            ("ger", "de", "German"), ("gre", "el", "Greek"), ("heb", "he", "Hebrew"), ("hin", "hi", "Hindi"),
            ("hun", "hu", "Hungarian"), ("ind", "id", "Indonesian"), ("ita", "it", "Italian"), ("jpn", "ja", "Japanese"),
            ("kor", "ko", "Korean"), ("nor", "no", "Norwegian"), ("pol", "pl", "Polish"), ("por", "pt", "Portuguese"),
            ("pob", "pb", "Portuguese (BR)"), ("rum", "ro", "Romanian"), ("rus", "ru", "Russian"), ("spa", "es", "Spanish"),
            ("swe", "sv", "Swedish"), ("tha", "th", "Thai"), ("tur", "tr", "Turkish"), ("ukr", "uk", "Ukrainian"),
            ("vie", "vi", "Vietnamese"),
        }.Select(l => new Language { Iso6392 = l.Item1, Iso6391 = l.Item2, Name = l.Item3 }).ToList();
    }

    /// <summary>The OpenSubtitles movie hash: file size plus the 64-bit words of its first and last 64 KiB.</summary>
    public static class MovieHasher
    {
        public static string ComputeHash(string path)
        {
            const int chunk = 64 * 1024;
            using var stream = File.OpenRead(path);
            ulong hash = (ulong)stream.Length;
            var buffer = new byte[chunk];
            foreach (var offset in new[] { 0L, Math.Max(0, stream.Length - chunk) })
            {
                stream.Position = offset;
                var read = stream.ReadAtLeast(buffer, chunk, throwOnEndOfStream: false);
                Array.Clear(buffer, read, chunk - read);
                for (var i = 0; i < chunk; i += 8) hash += BitConverter.ToUInt64(buffer, i);
            }
            return hash.ToString("x16");
        }
    }

    public class OSDbClient
    {
        static readonly HttpClient http = new();
        readonly string serviceUrl;

        public OSDbClient(string serviceUrl) => this.serviceUrl = serviceUrl.TrimEnd('/');

        public async Task<IList<SubtitleSearchResult>> SearchSubtitlesAsync(SearchSubtitlesRequest request, CancellationToken cancellationToken = default)
        {
            var segments = new List<string>();
            if (request.MovieByteSize > 0) segments.Add($"moviebytesize-{request.MovieByteSize}");
            if (!string.IsNullOrEmpty(request.MovieHash)) segments.Add($"moviehash-{request.MovieHash}");
            if (!string.IsNullOrEmpty(request.Query)) segments.Add($"query-{Uri.EscapeDataString(request.Query.ToLowerInvariant())}");
            if (!string.IsNullOrEmpty(request.SubLanguageId)) segments.Add($"sublanguageid-{request.SubLanguageId}");
            using var message = new HttpRequestMessage(HttpMethod.Get, $"{serviceUrl}/search/{string.Join("/", segments)}");
            message.Headers.TryAddWithoutValidation("X-User-Agent", "Subtle");
            using var response = await http.SendAsync(message, cancellationToken);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<List<SubtitleSearchResult>>(await response.Content.ReadAsStringAsync(cancellationToken)) ?? new();
        }

        /// <summary>Downloads the result's subtitle and writes it, uncompressed, to the path.</summary>
        public async Task DownloadSubtitleAsync(SubtitleSearchResult result, string path, CancellationToken cancellationToken = default)
        {
            using var response = await http.GetAsync(result.SubDownloadLink, cancellationToken);
            response.EnsureSuccessStatusCode();
            await using var gzip = new GZipStream(await response.Content.ReadAsStreamAsync(cancellationToken), CompressionMode.Decompress);
            await using var file = File.Create(path);
            await gzip.CopyToAsync(file, cancellationToken);
        }
    }
}

namespace Subtle.Model.Requests
{
    public class SearchSubtitlesRequest
    {
        public string? MovieHash { get; set; }
        public long MovieByteSize { get; set; }
        public string? Query { get; set; }
        public string? SubLanguageId { get; set; }
    }
}

namespace Subtle.Model.Responses
{
    public class Language
    {
        public string Iso6392 { get; set; } = string.Empty;
        public string Iso6391 { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        public override string ToString() => Name;
    }

    public class SubtitleSearchResult
    {
        public string? IDSubtitleFile { get; set; }
        public string? SubFileName { get; set; }
        public string? SubFormat { get; set; }
        public string? SubDownloadsCnt { get; set; }
        public string? UserNickName { get; set; }
        public string? LanguageName { get; set; }
        public string? SubLanguageID { get; set; }
        public string? MovieReleaseName { get; set; }
        public string? MatchedBy { get; set; }
        public string? SubDownloadLink { get; set; }
    }
}
