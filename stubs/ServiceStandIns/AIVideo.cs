// Stand-in of the maker's video service behind the AI video frame-rate enhancer, which can't be
// had: POST /api/AIVideo/Generate?app=enhanceframerate with {sessionId, options:
// "targetFPS=N;quality=fast|balanced|high"} takes the video uploaded through GCPGlobalCache under
// the session and gives it the target frame rate with ffmpeg (fast: the fps filter, which repeats
// or drops frames; balanced: minterpolate blending neighbouring frames; high: minterpolate with
// motion compensation), answering video/mp4. Wants a bearer token (any).
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class AIVideoStandIn : IStandIn
{
    record EnhanceRequest(string? SessionId, string? Options);

    public void Map(WebApplication app)
    {
        app.MapPost("/api/AIVideo/Generate", async (string? app, HttpRequest http) =>
        {
            if (!AIImageStandIn.HasBearer(http)) return Results.Text("A bearer token is required", statusCode: 401);
            if (app != "enhanceframerate") return Results.Text($"The stand-in has no app '{app}'", statusCode: 400);
            var request = await JsonSerializer.DeserializeAsync<EnhanceRequest>(http.Body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var video = BlobStore.Find($"AIVideoEnhanceFrameRate_FILE_{request?.SessionId}_").LastOrDefault().Bytes;
            if (video == null) return Results.Text("No video was uploaded for this session", statusCode: 400);

            var options = Regex.Matches(request!.Options ?? string.Empty, @"(\w+)=(\w+)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            if (!int.TryParse(options.GetValueOrDefault("targetFPS"), out var fps) || fps <= 0)
                return Results.Text("options need targetFPS=<frames per second>", statusCode: 400);
            var filter = options.GetValueOrDefault("quality") switch
            {
                "fast" => $"fps={fps}",
                "high" => $"minterpolate=fps={fps}:mi_mode=mci:mc_mode=aobmc:vsbmc=1",
                _ => $"minterpolate=fps={fps}:mi_mode=blend",
            };

            var dir = Directory.CreateTempSubdirectory("aivideo-");
            try
            {
                var input = Path.Combine(dir.FullName, "input");
                var output = Path.Combine(dir.FullName, "output.mp4");
                await File.WriteAllBytesAsync(input, video);
                var (code, errors) = await RunFfmpegAsync("-y", "-i", input, "-vf", filter, "-c:v", "libx264", "-preset", "veryfast", "-pix_fmt", "yuv420p", "-c:a", "aac", output);
                if (code != 0) return Results.Text("ffmpeg failed: " + errors[^Math.Min(errors.Length, 2000)..], statusCode: 500);
                return Results.Bytes(await File.ReadAllBytesAsync(output), "video/mp4");
            }
            finally
            {
                dir.Delete(true);
            }
        });
    }

    static async Task<(int Code, string Errors)> RunFfmpegAsync(params string[] args)
    {
        var start = new ProcessStartInfo(File.Exists("/usr/bin/ffmpeg") ? "/usr/bin/ffmpeg" : "ffmpeg") { RedirectStandardError = true, RedirectStandardOutput = true };
        foreach (var a in args) start.ArgumentList.Add(a);
        using var process = Process.Start(start)!;
        var errors = process.StandardError.ReadToEndAsync();
        await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        return (process.ExitCode, await errors);
    }
}
