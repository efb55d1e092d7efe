using CliWrap;

namespace WhisperUI;

public static partial class CLIToolBox
{
    /// <summary>
    /// Converts the audio of a media file to a 16-bit PCM WAV with ffmpeg, optionally only the
    /// stretch from beginTrim to endTrim (ffmpeg times, e.g. 00:00:20). Returns the output path,
    /// or null when ffmpeg fails.
    /// </summary>
    public static async Task<string> ConverToPCMAsync(string input, string output, string beginTrim = null, string endTrim = null, Action<string> log = null)
    {
        var args = new List<string> { "-hide_banner", "-nostdin", "-y", "-i", input };
        if (beginTrim.IsNotEmptyItems()) args.AddRange(new[] { "-ss", beginTrim });
        if (endTrim.IsNotEmptyItems()) args.AddRange(new[] { "-to", endTrim });
        args.AddRange(new[] { "-vn", "-acodec", "pcm_s16le", output });
        var result = await Cli.Wrap(NativeResource.FFmpegExecutable).WithArguments(args)
            .WithStandardErrorPipe(PipeTarget.ToDelegate(line => log?.Invoke(line)))
            .WithValidation(CommandResultValidation.None).ExecuteAsync();
        return result.ExitCode == 0 && File.Exists(output) ? output : null;
    }
}
