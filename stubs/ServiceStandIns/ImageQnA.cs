// Stand-in of the chat service for the image Q&A page: answers a question about the attached
// image from what can be computed from it: its size, its dominant colours, and its text (read
// with tesseract when it is installed). Anything else gets a plain answer saying it's a stand-in.
using System.Text.RegularExpressions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ServiceStandIns;

public class ImageQnAChatResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        if (!request.System.Contains("questions about the attached image")) return null;
        var question = request.LastUser.Split("\n\n")[0].Trim();
        var dataUrl = request.Messages.LastOrDefault(m => m.Role == "user")?.DataUrls.FirstOrDefault(u => u.StartsWith("data:image/"));
        if (dataUrl == null) return "I am a stand-in of the chat service and no image came with the question.";

        var bytes = Convert.FromBase64String(dataUrl[(dataUrl.IndexOf("base64,") + 7)..]);
        using var image = Image.Load<Rgba32>(bytes);
        var lower = question.ToLowerInvariant();
        var facts = new List<string>();
        if (Regex.IsMatch(lower, @"\b(size|dimensions?|big|large|wide|width|tall|height|resolution|pixels?)\b"))
            facts.Add($"The image is {image.Width} × {image.Height} pixels.");
        if (Regex.IsMatch(lower, @"\bcolou?rs?\b"))
            facts.Add("Its dominant colours are " + string.Join(", ", DominantColours(image)) + ".");
        if (Regex.IsMatch(lower, @"\b(text|written|say|says|read|words?)\b"))
        {
            var text = ReadText(bytes);
            facts.Add(text == null ? "I can't read text here: tesseract isn't installed."
                : text.Length == 0 ? "I find no text in it." : $"It reads: \"{text}\".");
        }
        if (facts.Count == 0)
            return $"I am a stand-in of the chat service and can only tell an image's size, colours and text. The image is {image.Width} × {image.Height} pixels, mostly {DominantColours(image).First()}.";
        return string.Join(" ", facts);
    }

    static readonly (string Name, byte R, byte G, byte B)[] Names =
    [
        ("black", 0, 0, 0), ("white", 255, 255, 255), ("gray", 128, 128, 128), ("red", 220, 30, 30),
        ("green", 40, 170, 60), ("blue", 40, 70, 220), ("yellow", 240, 220, 40), ("orange", 245, 140, 30),
        ("purple", 130, 50, 160), ("pink", 240, 150, 190), ("brown", 130, 80, 40), ("cyan", 40, 200, 220),
    ];

    /// <summary>The named colours covering the most pixels (up to three, each at least 5%), most first.</summary>
    static IEnumerable<string> DominantColours(Image<Rgba32> image)
    {
        var counts = new Dictionary<string, int>();
        for (var y = 0; y < image.Height; y++)
            for (var x = 0; x < image.Width; x++)
            {
                var p = image[x, y];
                var name = Names.MinBy(n => Sq(n.R - p.R) + Sq(n.G - p.G) + Sq(n.B - p.B)).Name;
                counts[name] = counts.GetValueOrDefault(name) + 1;
            }
        var total = image.Width * image.Height;
        var top = counts.OrderByDescending(c => c.Value).Take(3).Where(c => c.Value * 20 >= total).ToList();
        return top.Select(c => $"{c.Key} ({c.Value * 100 / total}%)");
    }

    static int Sq(int v) => v * v;

    /// <summary>The image's text by tesseract, or null when tesseract can't be run.</summary>
    static string? ReadText(byte[] bytes)
    {
        var file = Path.Combine(Path.GetTempPath(), "standin-ocr-" + Guid.NewGuid().ToString("N") + ".png");
        try
        {
            using (var image = Image.Load(bytes)) image.SaveAsPng(file);
            var start = new System.Diagnostics.ProcessStartInfo("tesseract") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { file, "stdout" }) start.ArgumentList.Add(arg);
            using var process = System.Diagnostics.Process.Start(start)!;
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return Regex.Replace(text, @"\s+", " ").Trim();
        }
        catch (System.ComponentModel.Win32Exception) { return null; }
        finally { File.Delete(file); }
    }
}
