namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>yt-dlp: the one beside the program when there is one, else the system's.</summary>
    public static string YtDlpExecutable => FindTool("yt-dlp");

    /// <summary>aria2c: the bundled aria2/aria2c.exe when there is one, else the system's.</summary>
    public static string Aria2cExecutable
    {
        get
        {
            var bundled = Path.Combine(appxFolder, "aria2", "aria2c.exe");
            return File.Exists(bundled) ? bundled : FindTool("aria2c");
        }
    }
}
