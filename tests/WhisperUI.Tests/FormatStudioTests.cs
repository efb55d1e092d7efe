/*
 * Tests one conversion view model that acts as several studios (HEIC, HEVC, AAC, image conversion
 * and a general format converter), chosen through the global package family name. Each test builds
 * the view model with fresh settings, then applies its own settings, because resetting clears
 * earlier values. Inputs are made with ffmpeg, heif-enc or TestPhotos, and GenerateNowCommand
 * converts them while the test waits for IsBusy to clear. Results are inspected with ImageSharp
 * and ffprobe. Identity and settings are static, so the collection turns off parallel runs.
 */
using System.Diagnostics;
using WhisperUI.Apps.WhisperUI;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>The studio's identity and settings are global: these tests run alone.</summary>
[CollectionDefinition("Format studio", DisableParallelization = true)]
public class FormatStudioCollection { }

[Collection("Format studio")]
public class FormatStudioTests
{
    /// <summary>A view model for the given studio, settings reset, with the files listed as the picker lists them.</summary>
    static HeicConversionPageViewModel Studio(string identity, params string[] paths)
    {
        // The identity is set and settings are reset before the view model is built; any Set call
        // has to come after this, or ResetAll would wipe it.
        AppInfo.PackageFamilyName = identity;
        AppGlobalSettings.CurrentSettingsAccessor.ResetAll();
        var vm = new HeicConversionPageViewModel(new bosxixi.Toolkit14.NavigationService(), IOC.Container.GetInstance<bosxixi.Toolkit14.ICustomEvent>());
        // Every item shares the view model's token source, so cancelling vm.CancellationToken
        // reaches the item being converted, as the cancel test needs.
        vm.CancellationToken = new CancellationTokenSource();
        foreach (var p in paths) vm.SelectedItem.Add(new HeicFileItem { Path = p, CancellationToken = vm.CancellationToken });
        return vm;
    }

    static void Set(string key, string value) => AppGlobalSettings.CurrentSettingsAccessor.SetValue(key, value);

    static void ConvertAll(HeicConversionPageViewModel vm)
    {
        vm.GenerateNowCommand.Execute(null);
        TestPhotos.WaitFor(() => !vm.IsBusy);
    }

    /// <summary>
    /// Standard error is drained before waiting, and a non-zero exit fails the test.
    /// </summary>
    static void Run(string tool, params string[] args)
    {
        using var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardError = true, RedirectStandardOutput = true })!;
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    static string MakeClip(string dir, string name, int seconds = 2, string size = "64x48")
    {
        var path = Path.Combine(dir, name);
        // A lavfi test pattern and a 440 Hz tone of equal length are encoded as H.264 plus AAC, in
        // the container named by the file's extension.
        Run("ffmpeg", "-v", "error", "-f", "lavfi", "-i", $"testsrc=duration={seconds}:size={size}:rate=25", "-f", "lavfi", "-i", $"sine=frequency=440:duration={seconds}",
            "-c:v", "libx264", "-c:a", "aac", "-shortest", path);
        return path;
    }

    /// <summary>codec,width per stream, as ffprobe reports them.</summary>
    static string[] Streams(string path)
    {
        // csv=p=0 prints one line per stream without a section name, giving lines such as
        // "hevc,64" for video and "aac" for audio.
        using var p = Process.Start(new ProcessStartInfo("ffprobe", ["-v", "error", "-show_entries", "stream=codec_name,width", "-of", "csv=p=0", path]) { RedirectStandardOutput = true })!;
        var text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // Trimming and dropping empty entries removes the blank line after ffprobe's last line of
        // output.
        return text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    static string MakeHeic(string dir, string name)
    {
        // The PNG is encoded to HEIC and then deleted, so only the .heic file remains as input.
        var png = TestPhotos.Write(dir, "source.png", camera: false, gps: false, width: 64, height: 48);
        var heic = Path.Combine(dir, name);
        Run("heif-enc", png, "-o", heic);
        File.Delete(png);
        return heic;
    }

    [Fact]
    public void HeicPhotoIsDecodedToPngBesideIt()
    {
        var dir = TestPhotos.NewFolder();
        var heic = MakeHeic(dir, "IMG_0001.heic");
        var vm = Studio("HeicStudio", heic);

        ConvertAll(vm);

        var item = vm.SelectedItem[0];
        // The decoded image is written beside the input under the same name with a .png extension.
        Assert.Equal(Path.Combine(dir, "IMG_0001.png"), item.NewPath);
        var info = SixLabors.ImageSharp.Image.Identify(item.NewPath, out var format);
        Assert.Equal((64, 48, "PNG"), (info.Width, info.Height, format.Name));
        Assert.True(item.HasFile && item.Finished);
        Assert.Equal(100, item.ProgressValue);
    }

    [Fact]
    public void ImageIsConvertedToTheChosenFormatAndAgainUnderANumberedName()
    {
        var dir = TestPhotos.NewFolder();
        var png = TestPhotos.Write(dir, "pic.png", camera: false, gps: false, width: 80, height: 60);
        var vm = Studio("ImageConversionStudio", png);
        Set("ImageFormat", "webp");

        ConvertAll(vm);
        // A second run does not overwrite pic.webp: it writes pic.1.webp, and NewPath points to
        // the latest file.
        ConvertAll(vm);

        var (first, second) = (Path.Combine(dir, "pic.webp"), Path.Combine(dir, "pic.1.webp"));
        Assert.Equal(second, vm.SelectedItem[0].NewPath);
        foreach (var f in new[] { first, second })
        {
            var info = SixLabors.ImageSharp.Image.Identify(f, out var format);
            Assert.Equal((80, 60, "Webp"), (info.Width, info.Height, format.Name));
        }
    }

    [Fact]
    public void ImageQualityAndResolutionSettingsReachTheJpeg()
    {
        var dir = TestPhotos.NewFolder();
        var png = Path.Combine(dir, "noise.png");
        Run("ffmpeg", "-v", "error", "-f", "lavfi", "-i", "testsrc=size=320x240", "-frames:v", "1", png);
        var vm = Studio("ImageConversionStudio", png);
        Set("OutputImageQuality", "95");

        // The first run writes noise.jpg at quality 95 and full size; the second writes
        // noise.1.jpg at quality 10 and 160x120.
        ConvertAll(vm);
        Set("OutputImageQuality", "10");
        Set("OutputImageResolution", "160:120");
        ConvertAll(vm);

        var (best, small) = (Path.Combine(dir, "noise.jpg"), Path.Combine(dir, "noise.1.jpg"));
        Assert.Equal((320, "JPEG"), (SixLabors.ImageSharp.Image.Identify(best, out var f1).Width, f1.Name));
        Assert.Equal(160, SixLabors.ImageSharp.Image.Identify(small).Width);
        // The low-quality half-size copy has to be under a quarter of the high-quality file's
        // size.
        Assert.True(new FileInfo(small).Length * 4 < new FileInfo(best).Length);
    }

    [Fact]
    public void AudioIsExtractedFromAClipAsMp3WithItsDurationRead()
    {
        var dir = TestPhotos.NewFolder();
        var clip = MakeClip(dir, "talk.mp4");
        var vm = Studio("AacStudio", clip);

        ConvertAll(vm);

        var item = vm.SelectedItem[0];
        Assert.Equal(Path.Combine(dir, "talk.mp3"), item.NewPath);
        Assert.Equal(new[] { "mp3" }, Streams(item.NewPath!));
        // The duration read from the clip matches the two seconds MakeClip asked for.
        Assert.Equal(TimeSpan.FromSeconds(2), item.Duration);
        Assert.True(item.Finished);

        // Converted again, the audio goes under a numbered name beside the first.
        ConvertAll(vm);
        Assert.Equal(Path.Combine(dir, "talk.1.mp3"), item.NewPath);
        Assert.Equal(new[] { "mp3" }, Streams(item.NewPath!));
    }

    [Fact]
    public void AlacGoesIntoM4aAndAudioSettingsAreApplied()
    {
        var dir = TestPhotos.NewFolder();
        var clip = MakeClip(dir, "song.mkv");
        var vm = Studio("AacStudio", clip);
        Set("AudioFormat", "alac");
        // Settings are stored as strings, so booleans are given as "True".
        Set("ConvertToMono", "True");
        Set("AudioSamplingRate", "22050");

        ConvertAll(vm);

        var output = Path.Combine(dir, "song.m4a");
        Assert.Equal(output, vm.SelectedItem[0].NewPath);
        using var p = Process.Start(new ProcessStartInfo("ffprobe", ["-v", "error", "-show_entries", "stream=codec_name,channels,sample_rate", "-of", "csv=p=0", output]) { RedirectStandardOutput = true })!;
        // The expected line lists codec, sample rate and then channel count: ALAC, 22050 Hz, mono.
        Assert.Equal("alac,22050,1", p.StandardOutput.ReadToEnd().Trim());
    }

    [Fact]
    public void FormatConverterTranscodesVideoToHevcByDefaultAndScalesByWidth()
    {
        var dir = TestPhotos.NewFolder();
        var clip = MakeClip(dir, "movie.mp4", size: "128x96");
        var vm = Studio("AIFormatConverter", clip);
        Set("VideoResolution", "64:32");
        // With width-ratio scaling of the 128x96 clip, the output's width comes out as 64.
        Set("UpScaleToMode", "widthratio");

        ConvertAll(vm);

        var item = vm.SelectedItem[0];
        // By default the converter writes an .mkv with HEVC video and AAC audio.
        Assert.Equal(Path.Combine(dir, "movie.mkv"), item.NewPath);
        Assert.Equal(new[] { "hevc,64", "aac" }, Streams(item.NewPath!));
        Assert.Equal(100, item.ProgressValue);
    }

    [Fact]
    public void ConvertedFilesGoToTheOutputFolderWhenOneIsSet()
    {
        var dir = TestPhotos.NewFolder();
        var output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
        var heic = MakeHeic(dir, "beach.heic");
        var vm = Studio("HeicStudio", heic);
        Set("PreferFormat", "jpg");
        AppGlobalSettings.SaveLocationPath = output;
        // SaveFolder follows SaveLocationPath, and converted files go there instead of beside the
        // input.
        Assert.Equal(output, vm.SaveFolder);

        ConvertAll(vm);

        Assert.Equal(Path.Combine(output, "beach.jpg"), vm.SelectedItem[0].NewPath);
        Assert.Equal("JPEG", SixLabors.ImageSharp.Image.DetectFormat(vm.SelectedItem[0].NewPath).Name);
        Assert.False(File.Exists(Path.Combine(dir, "beach.jpg")));

        AppGlobalSettings.UseSaveLocation = false;
        // SaveFolder is null when the save location is switched off, and also when it is on but
        // the folder does not exist.
        Assert.Null(vm.SaveFolder);
        AppGlobalSettings.UseSaveLocation = true;
        AppGlobalSettings.SaveLocationPath = Path.Combine(dir, "missing");
        Assert.Null(vm.SaveFolder);
    }

    [Fact]
    public void FilesTheToolsCannotReadAreLeftUnfinishedWithTheErrorLogged()
    {
        var dir = TestPhotos.NewFolder();
        var text = Path.Combine(dir, "notes.mp4");
        File.WriteAllText(text, "not media");

        // A text file named .mp4 goes to the video studio, and a plain PNG to the HEIC studio,
        // which does not read it as HEIF.
        var video = Studio("HevcStudio", text);
        Set("VideoEncoder", "libx264");
        ConvertAll(video);
        var notPhoto = Studio("HeicStudio", TestPhotos.Write(dir, "plain.png", camera: false, gps: false));
        ConvertAll(notPhoto);

        foreach (var item in new[] { video.SelectedItem[0], notPhoto.SelectedItem[0] })
        {
            Assert.False(item.Finished);
            Assert.False(item.HasFile);
        }
        Assert.Contains(video.SelectedItem[0].Logs, l => l.Contains("Invalid data found"));
        Assert.Contains(notPhoto.SelectedItem[0].Logs, l => l.Contains("not an HEIF"));
        // Only the two inputs remain, so no partial output was left behind.
        Assert.Equal(new[] { "notes.mp4", "plain.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void CancellingStopsATranscodeUnderWay()
    {
        var dir = TestPhotos.NewFolder();
        // A 60-second 720p clip at the veryslow preset takes long enough that cancelling lands
        // mid-transcode.
        var clip = MakeClip(dir, "long.mp4", seconds: 60, size: "1280x720");
        var vm = Studio("HevcStudio", clip);
        Set("VideoEncoder", "libx264");
        Set("TranscodePreset", "veryslow");
        var item = vm.SelectedItem[0];

        var started = Stopwatch.StartNew();
        vm.GenerateNowCommand.Execute(null);
        // Once the reported position moves past zero, encoding is under way and progress should
        // sit strictly between start and finish.
        TestPhotos.WaitFor(() => item.Position > TimeSpan.Zero);
        Assert.InRange(item.ProgressValue, 0.1, 99);
        vm.CancellationToken!.Cancel();
        TestPhotos.WaitFor(() => !vm.IsBusy);

        // Finishing within 30 seconds shows the cancel stopped the encode instead of waiting for
        // it to end.
        Assert.True(started.Elapsed < TimeSpan.FromSeconds(30));
        // The logs need one entry exactly equal to "False" and one mentioning "cancel" in any
        // letter case.
        Assert.Contains("False", item.Logs);
        Assert.Contains(item.Logs, l => l.Contains("cancel", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void ShellMenuFollowsTheStudio()
    {
        // One shell is reused and reloaded after each identity change, so the menu is rebuilt from
        // the current studio.
        var shell = new HeicShellPageViewModel();

        AppInfo.PackageFamilyName = "HeicStudio";
        shell.LoadAsync().Wait();
        // Only the HEIC studio has a Home page; its menu and its frames hold both Home and
        // Convert.
        Assert.Equal(new[] { (("Home", typeof(HeicHomePage))), ("Convert", typeof(HeicConversionPage)) }, shell.MenuItems.Select(m => (m.Title, m.PageType!)));
        Assert.Equal(new[] { "Convert", "Home" }, shell.Frames.Keys.Order());

        foreach (var studio in new[] { "HevcStudio", "AacStudio", "ImageConversionStudio", "AIFormatConverter" })
        {
            AppInfo.PackageFamilyName = studio;
            shell.LoadAsync().Wait();
            Assert.Equal(new[] { "Convert" }, shell.MenuItems.Select(m => m.Title));
        }
    }
}
