/*
 * Tests the media pages on real clips that TestClips writes with ffmpeg into a new temp folder per
 * test and reads back through CLIToolBox. MediaInfoPageViewModel is opened on a clip and checked
 * for sections, tracks, subtitles, saving and closing. FastVideoCutPageViewModel cuts at chosen in
 * and out points. The two AI pages ask the server that MediaStandIns starts once for an ffmpeg
 * command, run it and probe the output. Work that runs in the background is followed by polling
 * with TestClips.WaitFor until a busy flag clears.
 */
using System.Diagnostics;
using System.Globalization;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>Short clips made with ffmpeg for one test, in a folder of their own.</summary>
static class TestClips
{
    /// <summary>
    /// A GUID in the folder name gives each test its own folder, so fixed names such as clip.mp4
    /// never collide between tests.
    /// </summary>
    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "media-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A 320x240 25 fps test picture with a sine tone, keyframe every second, no B-frames.</summary>
    public static string Write(string dir, string name = "clip.mp4", int seconds = 3)
    {
        var path = Path.Combine(dir, name);
        var info = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
        // At 25 fps, -g 25 gives keyframes at 0, 1 and 2 s in a 3-second clip. The cut tests rely
        // on this for the "3 keyframes" text and for snapping to 0:01.0.
        foreach (var a in new[] { "-v", "error", "-y", "-f", "lavfi", "-i", $"testsrc=duration={seconds}:size=320x240:rate=25",
                     "-f", "lavfi", "-i", $"sine=duration={seconds}", "-c:v", "libx264", "-g", "25", "-bf", "0", "-c:a", "aac",
                     "-metadata", "title=Test clip", "-shortest", path })
            info.ArgumentList.Add(a);
        using var p = Process.Start(info)!;
        // Standard error is read to the end before WaitForExit, so a full pipe can't stall ffmpeg.
        // A non-zero exit code fails the test at once.
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return path;
    }

    /// <summary>Duration (s) of the video stream (else of the file) and codec types of the streams, read with ffprobe.</summary>
    public static (double duration, string[] streams) Probe(string path)
    {
        var item = CLIToolBox.OpenMediaInfoFileAsync(path).GetAwaiter().GetResult();
        Assert.NotNull(item);
        // The duration string is parsed with the invariant culture, so the decimal point reads the
        // same in any locale. A file with no video stream, such as an mp3, falls back to the whole
        // file's duration.
        var duration = item.VideoStream?["duration"] is { } d ? double.Parse((string)d!, CultureInfo.InvariantCulture) : item.GetDuration()!.Value.TotalSeconds;
        return (duration, item.Streams.Select(s => (string)s["codec_type"]!).ToArray());
    }

    /// <summary>
    /// Blocks the calling thread, checking every 20 ms, and throws TimeoutException once the
    /// deadline passes.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int seconds = 60)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException();
            Thread.Sleep(20);
        }
    }
}

public class MediaInfoTests
{
    [Fact]
    public async Task ClipShowsItsSectionsTracksSubtitlesAndSavesItsInfo()
    {
        var dir = TestClips.NewFolder();
        var clip = TestClips.Write(dir);
        File.WriteAllText(Path.Combine(dir, "clip.en.srt"), "1\n00:00:00,000 --> 00:00:01,000\nHello\n");
        var vm = new MediaInfoPageViewModel();

        // The clip.en.srt written beside the clip is expected to be picked up as the clip's one
        // subtitle.
        await vm.OpenAsync(clip);

        var item = vm.SelectedItem;
        Assert.NotNull(item);
        Assert.Equal(new[] { "Format", "Stream #0 (video)", "Stream #1 (audio)" }, item.Sections.Select(s => s.Name));
        Assert.Contains(new KeyValuePair<string, string>("title", "Test clip"), item.Sections[0].Tags);
        Assert.Contains(new KeyValuePair<string, string>("width", "320"), item.Sections[1].Properties);
        Assert.Contains(new KeyValuePair<string, string>("default", "1"), item.Sections[1].Disposition);
        Assert.Equal((320, 240), item.GetWidthHeight());
        Assert.InRange(item.GetDuration()!.Value.TotalSeconds, 2.9, 3.1);
        Assert.Equal("Test clip", vm.Title);
        // A video stream's name joins index, codec and size. The audio name joins index, kind,
        // codec and a bracketed language, here und, the ISO 639-2 code for undetermined.
        Assert.Equal("#0 h264 320x240", Assert.Single(vm.MediaStreams).Name);
        Assert.Equal("#1 audio aac [und]", Assert.Single(vm.MediaInfoTracks).Name);
        Assert.Equal("clip.en.srt", Assert.Single(vm.Subtitles).Name);
        Assert.True(File.Exists(vm.ThumbnailUrl));

        vm.SaveCommand.Execute(null);
        // SaveCommand finishes in the background, so SavedInfoPath is polled. The raw Info is
        // written beside the clip as clip.mp4.mediainfo.json.
        TestClips.WaitFor(() => vm.SavedInfoPath != null);
        Assert.Equal(item.Info, File.ReadAllText(clip + ".mediainfo.json"));

        vm.CloseCommand.Execute(null);
        Assert.Null(vm.SelectedItem);
        Assert.Empty(vm.MediaStreams);
    }

    [Theory]
    [InlineData("missing.mp4", "File not found: ")]
    [InlineData("notes.mp4", "Not a media file: ")]
    public async Task FileThatIsMissingOrNotMediaGivesNoInfo(string name, string message)
    {
        // The folder holds a text file named notes.mp4, so one setup covers both a missing path
        // and a file with a media extension that isn't media. OpenMediaInfoFileAsync returns null
        // for both.
        var dir = TestClips.NewFolder();
        File.WriteAllText(Path.Combine(dir, "notes.mp4"), "just text");
        var path = Path.Combine(dir, name);
        var vm = new MediaInfoPageViewModel();

        await vm.OpenAsync(path);

        Assert.Null(vm.SelectedItem);
        Assert.Equal(message + path, vm.ErrorMessage);
        Assert.Null(await CLIToolBox.OpenMediaInfoFileAsync(path));
    }

    [Fact]
    public void AlwaysOnTopGoesToTheWindowAndTheSetting()
    {
        bool? window = null;
        // The callbacks are static and shared by all instances, so they are pointed at a local
        // variable here and reset to null in finally.
        MediaInfoPageViewModel.AlwaysOnTopSetCallback = v => window = v;
        MediaInfoPageViewModel.AlwaysOnTopGetCallback = () => window ?? false;
        try
        {
            var vm = new MediaInfoPageViewModel { AlwaysOnTop = true };
            Assert.True(window);
            Assert.True(vm.AlwaysOnTop);
            Assert.True(AppGlobalSettings.WindowAlwaysOnTop);
        }
        finally
        {
            MediaInfoPageViewModel.AlwaysOnTopSetCallback = null;
            MediaInfoPageViewModel.AlwaysOnTopGetCallback = null;
        }
    }
}

public class FastVideoCutTests
{
    /// <summary>
    /// Writes a clip of the given length into a fresh folder and loads it. The path is handed back
    /// through out so tests can find the output written beside it.
    /// </summary>
    static FastVideoCutPageViewModel Loaded(out string clip, int seconds = 3)
    {
        clip = TestClips.Write(TestClips.NewFolder(), "clip.mp4", seconds);
        var vm = new FastVideoCutPageViewModel();
        vm.LoadFile(clip);
        return vm;
    }

    /// <summary>
    /// CutCommand runs in the background, so IsRunning is polled until the cut has ended.
    /// </summary>
    static void Cut(FastVideoCutPageViewModel vm)
    {
        vm.CutCommand.Execute(null);
        TestClips.WaitFor(() => !vm.IsRunning);
    }

    [Fact]
    public void ThreeSecondClipIsCutToOneSecondBesideTheOriginal()
    {
        var vm = Loaded(out var clip);
        // 3 s at 25 fps with one keyframe per second gives the 3 keyframes in the info text.
        Assert.Equal(3000, vm.DurationMs);
        Assert.Equal("h264 320x240 25.00fps + aac • 0:03.0 • 3 keyframes", vm.MediaInfoText);

        vm.OutMs = 2000;
        // 1000 ms falls exactly on a keyframe, so SnapText stays empty and the cut lasts 1 s.
        vm.InMs = 1000;
        Assert.Equal("Cut: 0:01.0 → 0:02.0 (length 0:01.0)", vm.CutRangeText);
        Assert.Equal("", vm.SnapText);
        Cut(vm);

        // The cut is written beside the source as clip_cut.mp4.
        var output = Path.Combine(Path.GetDirectoryName(clip)!, "clip_cut.mp4");
        Assert.Equal(output, vm.LastOutputPath);
        Assert.StartsWith("Done: clip_cut.mp4 (", vm.StatusText);
        Assert.Equal(100, vm.ProgressPercent);
        var (duration, streams) = TestClips.Probe(output);
        Assert.InRange(duration, 0.95, 1.05);
        Assert.Equal(new[] { "video", "audio" }, streams);
    }

    [Fact]
    public void InPointBetweenKeyframesStartsAtTheKeyframeBeforeAndASecondCutGetsANewName()
    {
        var vm = Loaded(out var clip);
        vm.OutMs = 2500;
        // 1500 ms lies between the keyframes at 1000 and 2000, so the cut starts at 1000 and runs
        // to 2500, about 1.5 s. The second cut finds clip_cut.mp4 taken and writes clip_cut2.mp4.
        vm.InMs = 1500;
        Assert.Equal("Cut will start at keyframe 0:01.0", vm.SnapText);
        Cut(vm);
        Cut(vm);

        var dir = Path.GetDirectoryName(clip)!;
        Assert.Equal(Path.Combine(dir, "clip_cut2.mp4"), vm.LastOutputPath);
        Assert.InRange(TestClips.Probe(Path.Combine(dir, "clip_cut.mp4")).duration, 1.45, 1.55);
    }

    [Fact]
    public void OutPointPastTheEndIsHeldAtTheEndAndTheCutRunsToTheEnd()
    {
        var vm = Loaded(out _);
        // The out point is held at the 3000 ms duration, so an in point of 2000 gives a 1 s cut.
        vm.OutMs = 9000;
        Assert.Equal(3000, vm.OutMs);
        vm.InMs = 2000;
        Cut(vm);

        Assert.InRange(TestClips.Probe(vm.LastOutputPath).duration, 0.95, 1.05);
    }

    [Fact]
    public void MissingFileIsNotLoaded()
    {
        var vm = new FastVideoCutPageViewModel();
        vm.LoadFile(Path.Combine(TestClips.NewFolder(), "missing.mp4"));

        Assert.False(vm.HasVideo);
        Assert.Equal("Error: No such file or directory", vm.StatusText);
    }

    [Fact]
    public void CutOfAFileThatIsGoneOrNoLongerMediaFails()
    {
        var vm = Loaded(out var clip);
        File.Delete(clip);
        // Status and IsRunning are checked straight after Execute without waiting, because a
        // deleted file makes the cut fail before it starts.
        vm.CutCommand.Execute(null);
        Assert.Equal("Error: start -2", vm.StatusText);
        Assert.False(vm.IsRunning);

        File.WriteAllText(clip, "not a video any more");
        // A text file under the same name gets past that first check but fails during the run, and
        // LastOutputPath stays empty.
        Cut(vm);
        Assert.StartsWith("Error: ", vm.StatusText);
        Assert.Equal("", vm.LastOutputPath);
    }
}

/// <summary>The service stand-ins, started once for the run; the chat service setting points at them.</summary>
static class MediaStandIns
{
    /// <summary>
    /// A Lazy around the Task starts the server on first use only, and every later caller awaits
    /// the same address. All AI tests in the run therefore share one server, which is not stopped
    /// here.
    /// </summary>
    static readonly Lazy<Task<string>> address = new(async () => ServiceStandIns.StandInServer.Address(await ServiceStandIns.StandInServer.StartAsync()));

    public static async Task UseAsync() => AppGlobalSettings.ChatbotServiceUrl = await address.Value;
}

public class AIFFmpegTests
{
    /// <summary>
    /// The chatbot URL is pointed at the shared server before the view model is built with a new
    /// ChatbotService, and then the file is opened.
    /// </summary>
    static async Task<AIFFmpegPageViewModel> OpenedAsync(string clip)
    {
        await MediaStandIns.UseAsync();
        var vm = new AIFFmpegPageViewModel(new Services.ChatbotService());
        await vm.OpenFileAsync(clip);
        return vm;
    }

    [Fact]
    public async Task RequestToConvertToMp3GivesAnMp3OfTheClip()
    {
        var clip = TestClips.Write(TestClips.NewFolder());
        var vm = await OpenedAsync(clip);
        Assert.Equal(new[] { "Format", "Stream #0 (video)", "Stream #1 (audio)" }, vm.SelectedItem.Sections.Select(s => s.Name));

        vm.UserPrompt = "Convert to mp3";
        await vm.GenerateCommandAsync();
        var output = Path.ChangeExtension(clip, null) + "_mp3.mp3";
        // The expected command quotes both paths and writes the output beside the clip as
        // clip_mp3.mp3.
        Assert.Equal($"ffmpeg -i \"{clip}\" -vn -c:a libmp3lame -q:a 2 \"{output}\"", vm.GeneratedCommand);
        Assert.Equal("This command will convert to MP3 and write clip_mp3.mp3.", vm.ConversionStatus);

        await vm.ExecuteCommandAsync();
        Assert.Equal(output, vm.OutputFilePath);
        Assert.Equal("Done: clip_mp3.mp3", vm.ConversionStatus);
        Assert.Equal(100, vm.ConversionProgress);
        var (duration, streams) = TestClips.Probe(output);
        Assert.Equal(new[] { "audio" }, streams);
        // With no video stream in the mp3, Probe reads the file's duration here.
        Assert.InRange(duration, 2.9, 3.2);
    }

    [Fact]
    public async Task TrimRequestKeepsTheAskedRange()
    {
        var clip = TestClips.Write(TestClips.NewFolder());
        var vm = await OpenedAsync(clip);
        // Trimming from 1 to 2 s leaves about 1 s, and scaling halves 320x240 to 160x120.
        vm.UserPrompt = "trim from 1 to 2 and scale to 160x120";
        await vm.GenerateCommandAsync();
        await vm.ExecuteCommandAsync();

        var item = await CLIToolBox.OpenMediaInfoFileAsync(vm.OutputFilePath);
        Assert.Equal((160, 120), item.GetWidthHeight());
        Assert.InRange(TestClips.Probe(vm.OutputFilePath).duration, 0.95, 1.05);
    }

    [Fact]
    public async Task MissingFileIsNotOpened()
    {
        var path = Path.Combine(TestClips.NewFolder(), "missing.mp4");
        var vm = await OpenedAsync(path);

        Assert.Null(vm.SelectedItem);
        Assert.Null(vm.ReferenceAudioPath);
        Assert.Equal("File not found: " + path, vm.ConversionStatus);
    }

    [Fact]
    public async Task AnswerWithoutACommandOrACommandThatFailsLeavesNoOutput()
    {
        var dir = TestClips.NewFolder();
        var vm = await OpenedAsync(TestClips.Write(dir));
        vm.UserPrompt = "write me a poem";
        await vm.GenerateCommandAsync();
        Assert.False(vm.IsCommandGenerated);
        Assert.StartsWith("No ffmpeg command in the answer: I am a stand-in", vm.ConversionStatus);

        var missing = Path.Combine(dir, "gone.mp4");
        // The command is set by hand, which skips the generation step.
        vm.GeneratedCommand = $"ffmpeg -i \"{missing}\" \"{Path.Combine(dir, "out.mp3")}\"";
        await vm.ExecuteCommandAsync();
        Assert.Null(vm.OutputFilePath);
        Assert.Equal($"ffmpeg failed (exit code 1): {missing}: No such file or directory", vm.ConversionStatus);

        vm.GeneratedCommand = $"rm \"{missing}\"";
        await vm.ExecuteCommandAsync();
        Assert.StartsWith("Only ffmpeg commands are run: ", vm.ConversionStatus);
    }

    [Theory]
    [InlineData("```json\n{\"command\": \"ffmpeg -i \\\"a b.mp4\\\" out.gif\", \"explanation\": \"GIF\"}\n```", "ffmpeg|-i|a b.mp4|out.gif", "GIF")]
    [InlineData("{\"explanation\": \"none\"}", null, "none")]
    [InlineData("Sorry, I can't.", null, "Sorry, I can't.")]
    public void AnswerIsReadFromItsJson(string answer, string? arguments, string explanation)
    {
        var (command, text) = AIFFmpegPageViewModel.ParseAnswer(answer);
        // The arguments are joined with "|" so the comparison shows where SplitCommandLine broke
        // the command: the quoted "a b.mp4" stays one argument, without its quotes.
        Assert.Equal(arguments, command == null ? null : string.Join("|", AIFFmpegPageViewModel.SplitCommandLine(command)));
        // The explanation is read from JSON, also inside a ```json fence. When the JSON has no
        // command, the command is null; text that isn't JSON comes back whole as the explanation.
        Assert.Equal(explanation, text);
    }
}

public class AIMediaToolkitTests
{
    static async Task<AIMediaToolkitPageViewModel> NewAsync()
    {
        await MediaStandIns.UseAsync();
        return new AIMediaToolkitPageViewModel(new Services.ChatbotService());
    }

    [Fact]
    public async Task VideoIsDetectedAndAChatRequestForAGifGivesAGif()
    {
        var clip = TestClips.Write(TestClips.NewFolder());
        var vm = await NewAsync();

        await vm.OpenFileAsync(clip);
        Assert.True(vm.IsVideoFile);
        Assert.False(vm.IsAudioFile || vm.IsImageFile);
        Assert.Equal("Resolution: 320x240", vm.VideoResolution);
        Assert.Equal("Duration: 00:00:03.00", vm.VideoDuration);
        Assert.Equal("Codec: h264", vm.VideoCodec);
        Assert.Equal("Frame rate: 25 fps", vm.VideoFramerate);
        Assert.True(File.Exists(vm.VideoThumbnailPath));

        vm.UserPrompt = "Create a GIF from the video";
        await vm.GenerateCommandAsync();
        await vm.ExecuteCommandAsync();

        Assert.Equal(Path.ChangeExtension(clip, null) + "_gif.gif", vm.OutputFilePath);
        Assert.Equal("gif", (await CLIToolBox.OpenMediaInfoFileAsync(vm.OutputFilePath)).Format["format_name"]!.ToString());
        // The chat holds four messages in order: one headed System, the user's prompt with a null
        // header, the command headed by its explanation, and one headed Done.
        Assert.Equal(new[] { "System", null, "This command will convert to GIF and write clip_gif.gif.", "Done" }, vm.ChatMessages.Select(m => m.Header));
        Assert.True(vm.ChatMessages[1].IsUserMessage);
        Assert.True(vm.ChatMessages[2].IsCommandMessage);
        Assert.Equal(vm.GeneratedCommand, vm.ChatMessages[2].Content);
        Assert.Equal(100, vm.ConversionProgress);
        Assert.False(vm.IsConverting);
    }

    [Fact]
    public async Task AudioAndImageFilesAreDetectedWithTheirMetadata()
    {
        var dir = TestClips.NewFolder();
        var clip = TestClips.Write(dir);
        var vm = await NewAsync();
        vm.UserPrompt = "Convert to wav";
        // The wav and png are made by the page itself from the clip and then opened in turn. The
        // single sine input accounts for one channel at 44100 Hz.
        await vm.OpenFileAsync(clip);
        await vm.GenerateCommandAsync();
        await vm.ExecuteCommandAsync();
        var wav = vm.OutputFilePath;
        vm.UserPrompt = "Create a thumbnail image";
        await vm.GenerateCommandAsync();
        await vm.ExecuteCommandAsync();
        var png = vm.OutputFilePath;

        await vm.OpenFileAsync(wav);
        Assert.True(vm.IsAudioFile);
        Assert.Equal("Format: pcm_s16le", vm.AudioFormat);
        Assert.Equal("Sample rate: 44100 Hz", vm.AudioSampleRate);
        Assert.Equal("Channels: 1", vm.AudioChannels);

        await vm.OpenFileAsync(png);
        Assert.True(vm.IsImageFile);
        Assert.Equal("Resolution: 320x240", vm.ImageDimensions);
        Assert.Equal("Format: png", vm.ImageFormat);
    }

    [Fact]
    public async Task MissingFileAndFailedRunAreToldInTheChat()
    {
        var dir = TestClips.NewFolder();
        var vm = await NewAsync();
        var missing = Path.Combine(dir, "missing.mp4");
        // A missing file is reported as the chat's only message.
        await vm.OpenFileAsync(missing);
        Assert.False(vm.HasMediaFile);
        Assert.Equal("File not found: " + missing, Assert.Single(vm.ChatMessages).Content);

        await vm.OpenFileAsync(TestClips.Write(dir));
        vm.GeneratedCommand = $"ffmpeg -i \"{missing}\" \"{Path.Combine(dir, "out.mp3")}\"";
        await vm.ExecuteCommandAsync();
        var last = vm.ChatMessages.Last();
        Assert.Equal("Failed", last.Header);
        Assert.Equal($"ffmpeg failed (exit code 1): {missing}: No such file or directory", last.Content);

        // CloseCommand clears both the chat and the opened file.
        vm.CloseCommand.Execute(null);
        Assert.False(vm.HasChatMessages);
        Assert.False(vm.HasMediaFile);
    }
}
