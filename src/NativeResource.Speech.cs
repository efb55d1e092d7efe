namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>The faster-whisper-xxl command line beside the program.</summary>
    public static string fasterwhisperexe => FindTool("faster-whisper-xxl");

    /// <summary>The piper command line beside the program.</summary>
    public static string piperexe => FindTool("piper");

    /// <summary>The Piper voice the program ships with (beside it, under piper-voices).</summary>
    public static string pipervoice => Path.Combine(appxFolder, "piper-voices", "en_GB-alan-medium.onnx");

    /// <summary>The sample voice speech is cloned from when no voice is chosen.</summary>
    public static string ttssamplebella => Path.Combine(appxFolder, "ttssamples", "bella.wav");

    /// <summary>The whisper.cpp model voice typing transcribes with.</summary>
    public static string whispercppmodel => Path.Combine(appxFolder, "ggml-base.en.bin");
}
