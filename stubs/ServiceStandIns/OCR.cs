// Stand-in for the language list service (GET /api/Translator/GetLanguageNames) and for the chat
// model's answer to the AI OCR assistant: the attached image is read by Debian's tesseract
// (tesseract-ocr), in the language the system message names when tesseract has it.
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class LanguageNamesStandIn : IStandIn
{
    /// <summary>Code, English name, native name and tesseract's code of each language served.</summary>
    internal static readonly (string Code, string Name, string NativeName, string Tesseract)[] Languages =
    {
        ("en", "English", "English", "eng"),
        ("de", "German", "Deutsch", "deu"),
        ("fr", "French", "Français", "fra"),
        ("es", "Spanish", "Español", "spa"),
        ("it", "Italian", "Italiano", "ita"),
        ("pt", "Portuguese", "Português", "por"),
        ("ru", "Russian", "Русский", "rus"),
        ("ja", "Japanese", "日本語", "jpn"),
        ("ko", "Korean", "한국어", "kor"),
        ("zh-Hans", "Chinese Simplified", "中文 (简体)", "chi_sim"),
        ("zh-Hant", "Chinese Traditional", "繁體中文 (繁體)", "chi_tra"),
    };

    public void Map(WebApplication app) =>
        app.MapGet("/api/Translator/GetLanguageNames", () =>
            Results.Json(Languages.Select(l => new { code = l.Code, name = l.Name, nativeName = l.NativeName, dir = "ltr" })));
}

public class OcrResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        if (!request.System.StartsWith("You are AI OCR Assistant.")) return null;
        var dataUrl = request.Messages.LastOrDefault(m => m.Role == "user")?.DataUrls.LastOrDefault();
        if (dataUrl == null) return "I am a stand-in OCR assistant and received no image to read.";

        var named = Regex.Match(request.System, @"from the image in (.+)\.$").Groups[1].Value;
        var wanted = LanguageNamesStandIn.Languages.FirstOrDefault(l => l.Name == named).Tesseract;
        var language = wanted != null && Installed().Contains(wanted) ? wanted : "eng";

        var file = Path.Combine(Path.GetTempPath(), "ocr-standin-" + Guid.NewGuid().ToString("N"));
        try
        {
            File.WriteAllBytes(file, Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(";base64,") + 8)..]));
            var (code, output, error) = Run("tesseract", file, "stdout", "-l", language);
            return code == 0 ? output.Trim() : "The stand-in OCR (tesseract) could not read the image: " + error.Trim();
        }
        finally
        {
            File.Delete(file);
        }
    }

    static string[] Installed() => Run("tesseract", "--list-langs").Output.Split('\n').Select(l => l.Trim()).ToArray();

    static (int Code, string Output, string Error) Run(string tool, params string[] args)
    {
        var start = new System.Diagnostics.ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true };
        // One thread: tesseract's OpenMP threads spin and slow it down many times on a busy machine.
        start.Environment["OMP_THREAD_LIMIT"] = "1";
        foreach (var a in args) start.ArgumentList.Add(a);
        using var process = System.Diagnostics.Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }
}
