namespace WhisperUI;

/// <summary>Runs command-line tools (ffmpeg and the like) for the pages.</summary>
public static partial class CLIToolBox
{
}
