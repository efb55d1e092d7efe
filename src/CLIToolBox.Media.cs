namespace WhisperUI;

public static partial class CLIToolBox
{
    /// <summary>The media file's info from ffprobe; null when ffprobe can't read it (no such file, not media).</summary>
    public static async Task<MediaInfoFileItem> OpenMediaInfoFileAsync(string path)
    {
        var (code, output, _) = await RunAsync(NativeResource.FindTool("ffprobe"),
            "-v", "error", "-print_format", "json", "-show_format", "-show_streams", path);
        if (code != 0 || string.IsNullOrWhiteSpace(output)) return null;
        return MediaInfoFileItem.FromFFprobeJson(path, output);
    }

    /// <summary>The first frame of the video as a PNG (width wide) in the temp folder; null when ffmpeg can't make it.</summary>
    public static async Task<string> MakeThumbnailAsync(string path, int width)
    {
        var thumbnail = Path.Combine(Path.GetTempPath(), $"thumbnail-{Guid.NewGuid():N}.png");
        var (code, _, _) = await RunAsync(NativeResource.FFmpegExecutable, "-v", "error", "-y", "-i", path, "-frames:v", "1", "-vf", $"scale={width}:-1", thumbnail);
        return code == 0 && File.Exists(thumbnail) ? thumbnail : null;
    }

    /// <summary>Runs the tool with the arguments; returns its exit code, output and error output.</summary>
    public static async Task<(int code, string output, string error)> RunAsync(string tool, params string[] arguments)
    {
        var info = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var a in arguments) info.ArgumentList.Add(a);
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return (process.ExitCode, await output, await error);
    }
}
