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
