namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>The faster-whisper-xxl command line beside the program.</summary>
    public static string fasterwhisperexe => FindTool("faster-whisper-xxl");
}
