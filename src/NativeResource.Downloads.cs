namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>yt-dlp: the one beside the program when there is one, else the system's.</summary>
    public static string YtDlpExecutable => FindTool("yt-dlp");
}
