// Stand-ins of the maker's cloud services behind the AI image tools, which can't be had:
// - GCPGlobalCache, the blob store the program uploads inputs to: PUT/GET /gcpcache/{key}, kept in
//   memory until the expiry the uploader gives.
// - the image generation service (POST /api/AIImage/Generate, {Prompt, SessionId, AspectRatio?,
//   Quality?, Style?} → image/png): draws a gradient whose colours come from the prompt's words (a
//   colour name gives its colour, any other word a hue of its own), blends in the reference image
//   uploaded under the session when there is one, and applies the style.
// - the PhotoOps editing service (POST /api/PhotoOps/Generate, {Prompt, SessionId}): applies the
//   edits the prompt names (grayscale, sepia, blur, sharpen, rotate, flip, mirror, brighten, darken,
//   invert, pixelate, contrast) to each image uploaded under the session. One image comes back as
//   image/png, several as JSON with base64 files, and as a zip when the prompt asks for a zip;
//   GET /api/PhotoOps/GetImages?sessionId= lists a session's outputs by cache key.
// - the prompt enhancer on the chat service: answers the photo generator's request with the prompt
//   tidied (spaces collapsed, repeated words dropped, first letter capitalised).
// Every service route wants a bearer token (any), as the real ones want the signed-in user's.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace ServiceStandIns;

/// <summary>The blobs uploaded through GCPGlobalCache.</summary>
public static class BlobStore
{
    record Blob(byte[] Bytes, DateTime Stored, DateTime Expires);

    static readonly ConcurrentDictionary<string, Blob> blobs = new();

    public static void Set(string key, byte[] bytes, TimeSpan expiry) => blobs[key] = new Blob(bytes, DateTime.UtcNow, DateTime.UtcNow + expiry);

    public static byte[]? Get(string key) => blobs.TryGetValue(key, out var b) && b.Expires > DateTime.UtcNow ? b.Bytes : null;

    /// <summary>The live blobs whose key contains the text, oldest first.</summary>
    public static List<(string Key, byte[] Bytes)> Find(string keyPart) => blobs
        .Where(kv => kv.Key.Contains(keyPart, StringComparison.Ordinal) && kv.Value.Expires > DateTime.UtcNow)
        .OrderBy(kv => kv.Value.Stored).Select(kv => (kv.Key, kv.Value.Bytes)).ToList();
}

public class GCPGlobalCacheStandIn : IStandIn
{
    public void Map(WebApplication app)
    {
        app.MapPut("/gcpcache/{key}", async (string key, long? expirySeconds, HttpRequest http) =>
        {
            using var buffer = new MemoryStream();
            await http.Body.CopyToAsync(buffer);
            BlobStore.Set(key, buffer.ToArray(), TimeSpan.FromSeconds(expirySeconds ?? 86400));
            return Results.Ok();
        });
        app.MapGet("/gcpcache/{key}", (string key) =>
            BlobStore.Get(key) is { } bytes ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());
    }
}

public class AIImageStandIn : IStandIn
{
    static readonly JsonSerializerOptions json = new() { PropertyNameCaseInsensitive = true };

    record GenerateRequest(string? Prompt, string? SessionId, string? AspectRatio, int? Quality, string? Style);

    record PhotoOpsRequest(string? Prompt, string? SessionId);

    public static bool HasBearer(HttpRequest http)
    {
        var header = http.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && header.Length > "Bearer ".Length;
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/api/AIImage/Generate", async (HttpRequest http) =>
        {
            if (!HasBearer(http)) return Results.Text("A bearer token is required", statusCode: 401);
            var request = await JsonSerializer.DeserializeAsync<GenerateRequest>(http.Body, json);
            if (string.IsNullOrWhiteSpace(request?.Prompt)) return Results.Text("Prompt is required", statusCode: 400);

            var reference = BlobStore.Find($"_FILE_{request.SessionId}_").LastOrDefault().Bytes;
            using var image = Generate(request.Prompt, request.AspectRatio, request.Quality, request.Style, reference);
            return Results.Bytes(ToPng(image), "image/png");
        });

        app.MapPost("/api/PhotoOps/Generate", async (HttpRequest http) =>
        {
            if (!HasBearer(http)) return Results.Text("A bearer token is required", statusCode: 401);
            var request = await JsonSerializer.DeserializeAsync<PhotoOpsRequest>(http.Body, json);
            var inputs = BlobStore.Find($"PhotoOps_FILE_{request?.SessionId}_");
            if (inputs.Count == 0) return Results.Text("No input images were uploaded for this session", statusCode: 400);
            var edits = ParseEdits(request!.Prompt ?? string.Empty);
            if (edits.Count == 0)
                return Results.Text("The PhotoOps stand-in applies only grayscale, sepia, blur, sharpen, rotate, flip, mirror, brighten, darken, invert, pixelate and contrast; none is named in: " + request.Prompt, statusCode: 422);

            var outputs = new List<(string Name, byte[] Bytes)>();
            foreach (var (_, bytes) in inputs)
            {
                using var image = Image.Load<Rgba32>(bytes);
                image.Mutate(c => { foreach (var edit in edits) edit(c); });
                outputs.Add(($"edited_{outputs.Count + 1}.png", ToPng(image)));
            }
            for (var i = 0; i < outputs.Count; i++)
                BlobStore.Set($"PHOTOOPS_OUTPUT_{request.SessionId}_{i + 1}", outputs[i].Bytes, TimeSpan.FromDays(1));

            if (Regex.IsMatch(request.Prompt!, @"\bzip\b", RegexOptions.IgnoreCase))
            {
                using var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    foreach (var (name, bytes) in outputs)
                    {
                        using var entry = archive.CreateEntry(name).Open();
                        entry.Write(bytes);
                    }
                return Results.File(zip.ToArray(), "application/zip", $"photoops_{request.SessionId}.zip");
            }
            if (outputs.Count == 1)
                return Results.File(outputs[0].Bytes, "image/png", outputs[0].Name);
            return Results.Json(new
            {
                sessionId = request.SessionId,
                status = "completed",
                outputCount = outputs.Count,
                fileCount = outputs.Count,
                files = outputs.Select(o => new { fileName = o.Name, size = o.Bytes.Length, contentType = "image/png", base64Content = Convert.ToBase64String(o.Bytes) })
            });
        });

        app.MapGet("/api/PhotoOps/GetImages", (string? sessionId, HttpRequest http) =>
        {
            if (!HasBearer(http)) return Results.Text("A bearer token is required", statusCode: 401);
            var outputs = BlobStore.Find($"PHOTOOPS_OUTPUT_{sessionId}_");
            return Results.Json(new
            {
                sessionId,
                status = "completed",
                outputCount = outputs.Count,
                fileCount = outputs.Count,
                files = outputs.Select((o, i) => new { fileName = $"edited_{i + 1}.png", cacheKey = o.Key, size = o.Bytes.Length, contentType = "image/png" })
            });
        });
    }

    static byte[] ToPng(Image image)
    {
        using var stream = new MemoryStream();
        image.SaveAsPng(stream);
        return stream.ToArray();
    }

    /// <summary>The colour a word stands for: its colour when it names one, otherwise a hue of its own.</summary>
    public static Rgba32 ColorOfWord(string word)
    {
        if (Color.TryParse(word, out var named)) return named.ToPixel<Rgba32>();
        var hash = word.Aggregate(17u, (h, c) => h * 31 + c);
        return HsvToRgb(hash % 360, 0.65f, 0.9f);
    }

    static Rgba32 HsvToRgb(float hue, float saturation, float value)
    {
        var c = value * saturation;
        var x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
        var m = value - c;
        var (r, g, b) = hue switch { < 60 => (c, x, 0f), < 120 => (x, c, 0f), < 180 => (0f, c, x), < 240 => (0f, x, c), < 300 => (x, 0f, c), _ => (c, 0f, x) };
        return new Rgba32(r + m, g + m, b + m);
    }

    public static Image<Rgba32> Generate(string prompt, string? aspectRatio, int? quality, string? style, byte[]? reference)
    {
        var longSide = 256 + (int)(7.68 * Math.Clamp(quality ?? 33, 0, 100));
        var (w, h) = aspectRatio switch { "16:9" => (longSide, longSide * 9 / 16), "9:16" => (longSide * 9 / 16, longSide), _ => (longSide, longSide) };

        var words = Regex.Matches(prompt.ToLowerInvariant(), "[a-z]+").Select(m => m.Value).Where(v => v.Length > 2).ToList();
        var stops = (words.Count > 0 ? words : ["image"]).Select(ColorOfWord).ToList();
        if (stops.Count == 1) stops.Add(new Rgba32(stops[0].R / 2, stops[0].G / 2, stops[0].B / 2));

        var image = new Image<Rgba32>(w, h);
        image.ProcessPixelRows(rows =>
        {
            for (var y = 0; y < h; y++)
            {
                var row = rows.GetRowSpan(y);
                for (var x = 0; x < w; x++)
                {
                    var t = (x / (float)w + y / (float)h) / 2 * (stops.Count - 1);
                    var i = Math.Min((int)t, stops.Count - 2);
                    row[x] = Mix(stops[i], stops[i + 1], t - i);
                }
            }
        });

        if (reference != null)
        {
            using var picture = Image.Load<Rgba32>(reference);
            picture.Mutate(c => c.Resize(new ResizeOptions { Size = new Size(w, h), Mode = ResizeMode.Crop }));
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                    image[x, y] = Mix(picture[x, y], image[x, y], 0.35f);
        }

        image.Mutate(c => ApplyStyle(c, style));
        return image;
    }

    static Rgba32 Mix(Rgba32 a, Rgba32 b, float t) => new(
        (byte)(a.R + (b.R - a.R) * t), (byte)(a.G + (b.G - a.G) * t), (byte)(a.B + (b.B - a.B) * t), 255);

    static void ApplyStyle(IImageProcessingContext c, string? style)
    {
        switch (style)
        {
            case "anime": c.Saturate(1.6f).Contrast(1.2f); break;
            case "watercolor": c.GaussianBlur(2).Saturate(0.8f); break;
            case "oilpainting": c.OilPaint(); break;
            case "sketch": c.Grayscale().DetectEdges().Invert(); break;
            case "vintage": c.Sepia().Vignette(); break;
            case "neon": c.Saturate(2f).Contrast(1.5f); break;
            case "pixelart": c.Pixelate(8); break;
        }
    }

    /// <summary>The edits the prompt names, in the order it names them.</summary>
    public static List<Action<IImageProcessingContext>> ParseEdits(string prompt)
    {
        var text = prompt.ToLowerInvariant();
        var number = Regex.Match(text, @"\d+(\.\d+)?");
        float? amount = number.Success ? float.Parse(number.Value, System.Globalization.CultureInfo.InvariantCulture) : null;
        var found = new List<(int At, Action<IImageProcessingContext> Edit)>();
        void When(string pattern, Action<IImageProcessingContext> edit)
        {
            var m = Regex.Match(text, pattern);
            if (m.Success) found.Add((m.Index, edit));
        }
        When(@"gr[ae]yscale|black and white|monochrome", c => c.Grayscale());
        When(@"sepia", c => c.Sepia());
        When(@"blur", c => c.GaussianBlur(amount ?? 5));
        When(@"sharpen", c => c.GaussianSharpen());
        When(@"rotate", c => c.Rotate((amount ?? 90) * (Regex.IsMatch(text, @"\bleft\b|counter") ? -1 : 1)));
        When(@"flip\w* vertical|upside down", c => c.Flip(FlipMode.Vertical));
        When(@"mirror|flip(?!\w* vertical)", c => c.Flip(FlipMode.Horizontal));
        When(@"brighte|brighter|lighter", c => c.Brightness(1.4f));
        When(@"darken|darker", c => c.Brightness(0.6f));
        When(@"invert|negative", c => c.Invert());
        When(@"pixelate", c => c.Pixelate((int)(amount ?? 8)));
        When(@"contrast", c => c.Contrast(1.5f));
        return found.OrderBy(f => f.At).Select(f => f.Edit).ToList();
    }
}

/// <summary>The photo generator's prompt enhancer: the prompt tidied.</summary>
public class EnhancePromptResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        if (!request.System.StartsWith("You improve prompts for an image generator", StringComparison.Ordinal)) return null;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var words = request.LastUser.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
            .Where(w => seen.Add(w.Trim(',', '.', ';', '!'))).ToList();
        var text = string.Join(" ", words);
        return text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];
    }
}
