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

    /// <summary>
    /// Speaks the text with Piper and the voice file, as the speaker id when one is given, into a
    /// new WAV in the temp folder. Returns its path, or null when Piper fails.
    /// </summary>
    public static async Task<string> SpeakWithPiperAsync(string text, string voice, string speakerId = null, CancellationToken token = default)
    {
        var output = Path.Combine(Path.GetTempPath(), $"piper-{Guid.NewGuid():N}.wav");
        var args = new List<string> { "--model", voice ?? string.Empty, "--output_file", output };
        if (speakerId.IsNotEmptyItems()) args.AddRange(new[] { "--speaker", speakerId });
        var result = await Cli.Wrap(NativeResource.piperexe).WithArguments(args)
            .WithStandardInputPipe(PipeSource.FromString(text))
            .WithStandardErrorPipe(PipeTarget.ToDelegate(line => SxDebugLog.Log("Piper", line)))
            .WithValidation(CommandResultValidation.None).ExecuteAsync(token);
        return result.ExitCode == 0 && File.Exists(output) ? output : null;
    }
}
