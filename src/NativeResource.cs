namespace WhisperUI;

/// <summary>Where the program finds the files and tools it ships with or uses.</summary>
public static partial class NativeResource
{
    /// <summary>The program's own folder.</summary>
    public static string appxFolder => AppContext.BaseDirectory;

    /// <summary>ffmpeg: the one beside the program when there is one, else the system's.</summary>
    public static string FFmpegExecutable => FindTool("ffmpeg");

    /// <summary>The tool beside the program (name, or name.exe), else the name for the PATH to resolve.</summary>
    public static string FindTool(string name)
    {
        foreach (var file in new[] { name, name + ".exe" })
        {
            var path = Path.Combine(appxFolder, file);
            if (File.Exists(path)) return path;
        }
        return name;
    }
}
