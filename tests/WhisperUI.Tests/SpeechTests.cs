/*
 * Runs the app's speech view models end to end against real audio made by command-line tools.
 * TestAudio makes WAVs with espeak-ng and sox in a new temp folder, runs each tool as a child
 * process, and measures results with sox stat and soxi. Each test class builds its view model from
 * the IOC container or directly, stubs UI hooks such as GetXamlRootCallback and RelativeProgress,
 * and fires a command. It then polls with WaitFor until the busy flags clear before checking
 * files, durations, RMS levels and log text. Several tests change static AppGlobalSettings or
 * AppInfo values and put them back in finally blocks.
 */
using System.Diagnostics;
using System.Globalization;
using Visibility = Microsoft.UI.Xaml.Visibility;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>Audio made for one test: espeak-ng speech, a tone in white noise; tools run and measured.</summary>
static class TestAudio
{
    /// <summary>
    /// The folder name carries a fresh GUID, so files from different calls do not collide; nothing
    /// here deletes the folder afterwards.
    /// </summary>
    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "speech-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>espeak-ng speaking the text into a WAV.</summary>
    public static string Speech(string dir, string text, string name = "speech.wav")
    {
        var path = Path.Combine(dir, name);
        // -s 130 sets the speaking rate in words per minute, and -w writes a WAV instead of
        // playing the speech; Run throws if espeak-ng exits non-zero.
        Run("espeak-ng", "-s", "130", "-w", path, text);
        return path;
    }

    /// <summary>3 s of white noise (amplitude 0.05) with a 440 Hz tone from 1 s to 2 s.</summary>
    public static string NoisyTone(string dir)
    {
        string noise = Path.Combine(dir, "noise.wav"), tone = Path.Combine(dir, "tone.wav"), mix = Path.Combine(dir, "noisy.wav");
        // The noise and tone files are both 16 kHz mono 16-bit, so sox -m can mix them sample by
        // sample.
        Run("sox", "-n", "-r", "16000", "-c", "1", "-b", "16", noise, "synth", "3", "whitenoise", "vol", "0.05");
        // pad 1 1 adds 1 s of silence before and after the 1 s tone, giving a 3 s file whose tone
        // spans 1 s to 2 s, the same length as the noise.
        Run("sox", "-n", "-r", "16000", "-c", "1", "-b", "16", tone, "synth", "1", "sine", "440", "vol", "0.5", "pad", "1", "1");
        Run("sox", "-m", noise, tone, mix);
        return mix;
    }

    /// <summary>RMS amplitude of a stretch of the file (sox stat).</summary>
    public static double Rms(string file, double start, double length)
    {
        // Invariant culture keeps the decimal point as '.' in every locale. "trim start length"
        // limits the measurement to that window, and stat prints its report on stderr, which Run
        // appends to the text it returns.
        var stat = Run("sox", file, "-n", "trim", start.ToString(CultureInfo.InvariantCulture), length.ToString(CultureInfo.InvariantCulture), "stat");
        // First throws if no line starts with this label; the run of spaces matches the aligned
        // columns in the stat report.
        var line = stat.Split('\n').First(l => l.StartsWith("RMS     amplitude"));
        return double.Parse(line.Split(':')[1].Trim(), CultureInfo.InvariantCulture);
    }

    /// <summary>Duration in seconds (soxi -D).</summary>
    public static double Duration(string file) => double.Parse(Run("soxi", "-D", file).Trim(), CultureInfo.InvariantCulture);

    /// <summary>Runs the tool and returns its stdout and stderr; throws when it fails.</summary>
    public static string Run(string tool, params string[] args)
    {
        // Redirecting the streams needs UseShellExecute off. ArgumentList passes each argument on
        // its own, so paths and spoken text containing spaces need no quoting.
        var psi = new ProcessStartInfo(tool) { RedirectStandardError = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        // stderr is read asynchronously while stdout is read to the end, so a tool that fills one
        // pipe cannot stall waiting for the other to be drained.
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // A non-zero exit throws with the tool's stderr as the message, so Rms and Duration fail
        // loudly on a file the tool cannot read.
        if (p.ExitCode != 0) throw new InvalidOperationException(tool + ": " + err.Result);
        // stderr is appended to stdout because sox stat writes its numbers there.
        return output + err.Result;
    }

    /// <summary>
    /// Polls every 20 ms and throws TimeoutException once the deadline, 60 s by default, has
    /// passed. The condition is tested before the clock, so it gets one last check after the
    /// deadline.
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

/// <summary>
/// Drives the audio cleaner view model on the generated noisy tone and on bad input, judging the
/// result by RMS levels.
/// </summary>
public class AIAudioCleanerTests
{
    /// <summary>
    /// Cleaning counts as finished once the progress indicator is collapsed, whether the run
    /// succeeded or failed.
    /// </summary>
    static void Clean(AIAudioCleanerPageViewModel vm)
    {
        vm.CleanAudioCommand.Execute(null);
        TestAudio.WaitFor(() => vm.ProgressVisibility == Visibility.Collapsed);
    }

    [Fact]
    public void NoisyToneIsCleanedIntoAWavWithAQuieterNoiseFloor()
    {
        var dir = TestAudio.NewFolder();
        var input = TestAudio.NoisyTone(dir);
        var vm = new AIAudioCleanerPageViewModel();

        vm.SetInputFile(input);
        Assert.True(vm.CanClean);
        Clean(vm);

        Assert.True(vm.HasOutput, vm.StatusText);
        Assert.Equal(Visibility.Visible, vm.OutputFileVisibility);
        Assert.Equal("cleaned_noisy.wav", vm.OutputFileName);
        // The cleaned file is looked up by name in the temp folder, so the view model must write
        // its output there.
        var output = Path.Combine(Path.GetTempPath(), vm.OutputFileName);
        // The window from 0.1 s to 0.7 s holds only noise and the one from 1.2 s to 1.8 s lies
        // inside the 1–2 s tone. The noise RMS must at least halve, while the tone must stay above
        // 0.1.
        Assert.True(TestAudio.Rms(output, 0.1, 0.6) < TestAudio.Rms(input, 0.1, 0.6) / 2, "noise floor not lowered");
        Assert.True(TestAudio.Rms(output, 1.2, 0.6) > 0.1, "tone lost");
    }

    [Fact]
    public void NoInputUnsupportedFileAndSavingWithoutOutputAreReported()
    {
        var vm = new AIAudioCleanerPageViewModel();
        // With no input set, cleaning only reports a status; saving before any successful clean
        // reports that there is nothing to save.
        Clean(vm);
        Assert.Equal("No input file selected.", vm.StatusText);

        vm.SaveOutputCommand.Execute(null);
        Assert.Equal("No output to save.", vm.StatusText);

        var text = Path.Combine(TestAudio.NewFolder(), "notes.txt");
        File.WriteAllText(text, "not audio");
        // A text file is accepted as input but fails in the engine. The "Error: " status, the lack
        // of output and CanClean staying true show the view model is ready for another try.
        vm.SetInputFile(text);
        Clean(vm);
        Assert.StartsWith("Error: ", vm.StatusText);
        Assert.False(vm.HasOutput);
        Assert.True(vm.CanClean);
    }
}

/// <summary>
/// Runs the faster-whisper page view model on generated speech, on a text file, and on a long noise
/// file that is cancelled mid-run.
/// </summary>
public class FasterWhisperTests
{
    /// <summary>
    /// The model name and the UseSaveLocation access-list entry are set before the view model is
    /// resolved from the container; input may be null to leave the queue empty.
    /// </summary>
    static FasterWhisperPageViewModel NewViewModel(string input)
    {
        AppGlobalSettings.FasterWhisperModelName = "large-v3";
        GlobalApp.AddUpdateFutureAccessList("UseSaveLocation", Windows.Storage.StorageFolder.GetFolderFromPathAsync(Path.GetTempPath()).AsTask().Result);
        var vm = IOC.Container.GetInstance<FasterWhisperPageViewModel>();
        vm.GetXamlRootCallback = () => null!;
        if (input != null) vm.InputFiles.Add(input);
        return vm;
    }

    /// <summary>
    /// Outputs are expected in a subfolder of the download location named after the input without
    /// its extension, such as weather-1a2b3c4d.
    /// </summary>
    static string OutputFolder(string input)
        => Path.Combine(AppGlobalSettings.GetDownloadLocationAsync().Result, Path.GetFileNameWithoutExtension(input));

    /// <summary>The log as the page shows it, read on the UI thread the log is written on.</summary>
    static string Messages(FasterWhisperPageViewModel vm)
    {
        string text = string.Empty;
        // ToArray runs inside the UI callback, so the collection is copied on the thread that
        // appends to it before the lines are joined.
        IOC.RunAtUI(() => text = string.Join("\n", vm.Messages.ToArray()));
        return text;
    }

    [Fact]
    public void SpeechIsTranscribedIntoEveryOutputFormat()
    {
        var dir = TestAudio.NewFolder();
        // The eight-character GUID suffix gives each run its own output folder, since that
        // folder's name comes from the input file name.
        var input = TestAudio.Speech(dir, "the weather is nice today", "weather-" + Guid.NewGuid().ToString("N")[..8] + ".wav");
        var vm = NewViewModel(input);

        vm.GenerateNowCommand.Execute(null);
        TestAudio.WaitFor(() => !vm.IsBusy);

        var folder = OutputFolder(input);
        var name = Path.GetFileNameWithoutExtension(input);
        // Each of the five formats must exist and contain the spoken word, and the log must show
        // the engine command with --output_format all and --task transcribe.
        foreach (var format in new[] { "txt", "srt", "vtt", "tsv", "json" })
        {
            var file = Path.Combine(folder, name + "." + format);
            Assert.True(File.Exists(file), format + " missing:\n" + Messages(vm));
            Assert.Contains("weather", File.ReadAllText(file));
        }
        Assert.Contains("--output_format all", Messages(vm));
        Assert.Contains("--task transcribe", Messages(vm));
        // The SRT must hold a "-->" cue timing arrow, and the VTT must start with its WEBVTT
        // header.
        Assert.Contains("-->", File.ReadAllText(Path.Combine(folder, name + ".srt")));
        Assert.StartsWith("WEBVTT", File.ReadAllText(Path.Combine(folder, name + ".vtt")));
        // Opening the output folder ends the run without an exception's stack trace in the log.
        Assert.DoesNotContain("   at ", Messages(vm));
    }

    [Fact]
    public void UnsupportedFileReportsTheEngineErrorAndMissingInputRunsNothing()
    {
        // With an empty queue, the command must finish without writing a single log line.
        var vm = NewViewModel(null!);
        vm.GenerateNowCommand.Execute(null);
        TestAudio.WaitFor(() => !vm.IsBusy);
        Assert.Empty(vm.Messages);

        var text = Path.Combine(TestAudio.NewFolder(), "notes-" + Guid.NewGuid().ToString("N")[..8] + ".txt");
        File.WriteAllText(text, "not audio");
        vm.InputFiles.Add(text);
        vm.GenerateNowCommand.Execute(null);
        TestAudio.WaitFor(() => !vm.IsBusy);
        // The engine's decode error must reach the log, and no transcript may be written for the
        // text file.
        Assert.Contains("Error: can't decode", Messages(vm));
        Assert.False(File.Exists(Path.Combine(OutputFolder(text), Path.GetFileNameWithoutExtension(text) + ".txt")));
    }

    [Fact]
    public void CancelStopsTheTranscription()
    {
        var dir = TestAudio.NewFolder();
        var input = Path.Combine(dir, "long-" + Guid.NewGuid().ToString("N")[..8] + ".wav");
        // 600 s of loud white noise keeps the engine busy long enough to cancel it mid-run.
        TestAudio.Run("sox", "-n", "-r", "16000", "-c", "1", "-b", "16", input, "synth", "600", "whitenoise", "vol", "0.3");
        var queued = TestAudio.Speech(dir, "the weather is nice today", "queued-" + Guid.NewGuid().ToString("N")[..8] + ".wav");
        var vm = NewViewModel(input);
        vm.InputFiles.Add(queued);

        vm.GenerateNowCommand.Execute(null);
        // Waiting for the first log line and then 300 ms more lets the run get under way before
        // Cancel is sent.
        TestAudio.WaitFor(() => vm.Messages.Count > 0);
        Thread.Sleep(300);
        vm.CancelCommand.Execute(null);
        // A second log line, awaited for up to 30 s, is the one that must mention the
        // cancellation.
        TestAudio.WaitFor(() => vm.Messages.Count > 1, 30);

        Assert.True(Messages(vm).Contains("cancel", StringComparison.OrdinalIgnoreCase), Messages(vm));
        Assert.False(File.Exists(Path.Combine(OutputFolder(input), Path.GetFileNameWithoutExtension(input) + ".txt")));
        // The file still queued is not started either.
        Thread.Sleep(3000);
        Assert.DoesNotContain(queued, Messages(vm));
    }
}

/// <summary>
/// Converts one espeak-ng clip toward a higher-pitched reference voice, and checks PCM conversion
/// with trimming.
/// </summary>
public class VoiceCloneTests
{
    /// <summary>
    /// A progress bar whose members do nothing, so the view model can start and stop progress
    /// without any UI.
    /// </summary>
    sealed class Progress : IRelativeProgressBar
    {
        public TimeSpan? MinDuration { get; set; }
        public void Start() { }
        public void Stop() { }
        public void Cancel() { }
    }

    static WhisperUI.Apps.ChatGPT.VoiceClonePageViewModel NewViewModel()
    {
        var vm = IOC.Container.GetInstance<WhisperUI.Apps.ChatGPT.VoiceClonePageViewModel>();
        vm.GetXamlRootCallback = () => null!;
        vm.RelativeProgress = new Progress();
        return vm;
    }

    static void Generate(WhisperUI.Apps.ChatGPT.VoiceClonePageViewModel vm)
    {
        vm.GenerateNowCommand.Execute(null);
        TestAudio.WaitFor(() => !vm.IsBusy);
    }

    [Fact]
    public void SpeechIsConvertedTowardTheReferenceVoice()
    {
        var dir = TestAudio.NewFolder();
        var vm = NewViewModel();
        vm.OriginalAudioPath = TestAudio.Speech(dir, "the weather is nice today");
        var reference = Path.Combine(dir, "reference.wav");
        // -p 95 sets a high espeak-ng pitch (range 0–99), so the reference voice differs from the
        // default voice being converted.
        TestAudio.Run("espeak-ng", "-p", "95", "-w", reference, "this is the voice to clone");
        vm.ReferenceAudioPath = reference;

        Generate(vm);

        Assert.NotNull(vm.OutputReferenceAudioPath);
        Assert.True(File.Exists(vm.OutputReferenceAudioPath));
        // Conversion must keep the timing, with the output within 0.3 s of the original, yet the
        // bytes must differ, so a plain copy fails.
        Assert.InRange(TestAudio.Duration(vm.OutputReferenceAudioPath), TestAudio.Duration(vm.OriginalAudioPath) - 0.3, TestAudio.Duration(vm.OriginalAudioPath) + 0.3);
        Assert.NotEqual(File.ReadAllBytes(vm.OriginalAudioPath), File.ReadAllBytes(vm.OutputReferenceAudioPath));
    }

    [Fact]
    public void MissingOrUnsupportedOriginalGivesNoOutput()
    {
        var dir = TestAudio.NewFolder();
        var vm = NewViewModel();
        // With no original set, generating must leave no output path.
        Generate(vm);
        Assert.Null(vm.OutputReferenceAudioPath);

        vm.OriginalAudioPath = Path.Combine(dir, "notes.txt");
        File.WriteAllText(vm.OriginalAudioPath, "not audio");
        Generate(vm);
        Assert.Null(vm.OutputReferenceAudioPath);
    }

    [Fact]
    public void ConversionToPcmTrimsToTheGivenStretch()
    {
        var dir = TestAudio.NewFolder();
        var input = Path.Combine(dir, "long.wav");
        TestAudio.Run("sox", "-n", "-r", "16000", "-c", "1", input, "synth", "30", "sine", "300");
        // Trimming from 00:00:00 to 00:00:20 of the 30 s sine must give 20 s, compared to one
        // decimal place; a missing input must return null rather than throw.
        var output = CLIToolBox.ConverToPCMAsync(input, Path.Combine(dir, "trimmed.wav"), beginTrim: "00:00:00", endTrim: "00:00:20").Result;
        Assert.Equal(20, TestAudio.Duration(output), 1);
        Assert.Null(CLIToolBox.ConverToPCMAsync(Path.Combine(dir, "missing.wav"), Path.Combine(dir, "x.wav")).Result);
    }
}

/// <summary>
/// Generates speech with the TTS block view model using the cloning voice, Jenny, and the Piper
/// voice chosen through the package name.
/// </summary>
public class TextToSpeechTests
{
    sealed class Progress : IRelativeProgressBar
    {
        public TimeSpan? MinDuration { get; set; }
        public void Start() { }
        public void Stop() { }
        public void Cancel() { }
    }

    /// <summary>The block control's view model on a block of the text, speaking into a new project folder.</summary>
    static TTSBlockControlViewModel NewViewModel(string text, string model, string dir)
    {
        AppGlobalSettings.TTSVoiceModelName = model;
        IOC.Container.GetInstance<ChatTTSPageViewModel>().SelectedItem = new TTSProjectItem { Name = "test", Folder = dir };
        var vm = IOC.Container.GetInstance<TTSBlockControlViewModel>();
        vm.RelativeProgress = new Progress();
        vm.SelectedItem = new TTSMessageBlock { Message = text };
        vm.LoadAsync().Wait();
        return vm;
    }

    [Fact]
    public void TextIsSpokenWithTheChosenVoiceIntoTheProjectAndPlayed()
    {
        // The dummy SDL audio driver lets playback run on a machine with no sound device.
        Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
        var dir = TestAudio.NewFolder();
        var reference = Path.Combine(dir, "reference.wav");
        TestAudio.Run("espeak-ng", "-p", "95", "-w", reference, "this is the voice to clone");
        // These settings are shared by every test, so the finally block clears them.
        AppGlobalSettings.TTSVoiceCloningFilePath = reference;
        try
        {
            var vm = NewViewModel("the weather is nice today", string.Empty, dir);

            vm.SelectedItem.RequestGenerateAsync().Wait();

            var wav = vm.SelectedItem.ActiveFileName;
            Assert.NotNull(wav);
            Assert.Equal(Path.Combine(dir, "segments"), Path.GetDirectoryName(wav));
            // soxi -r prints the sample rate; this voice must produce 24000 Hz.
            Assert.Contains("24000", TestAudio.Run("soxi", "-r", wav));
            // The block's Duration must match the file's real length to one decimal place.
            Assert.Equal(TestAudio.Duration(wav), vm.SelectedItem.Duration.TotalSeconds, 1);

            // Duration is zeroed so playback, which must set it again, can be observed; the active
            // file must stay the same.
            vm.SelectedItem.Duration = TimeSpan.Zero;
            vm.PlayCommand.Execute(null);
            TestAudio.WaitFor(() => vm.SelectedItem.Duration > TimeSpan.Zero, 30);
            Assert.Equal(wav, vm.SelectedItem.ActiveFileName);
            vm.PauseCommand.Execute(null);
            TestAudio.WaitFor(() => !vm.IsBusy);
        }
        finally
        {
            AppGlobalSettings.TTSVoiceCloningFilePath = string.Empty;
            AppGlobalSettings.TTSVoiceModelName = string.Empty;
        }
    }

    [Fact]
    public void JennySpeaksOnlyWithItsModelAndEmptyTextMakesNothing()
    {
        var dir = TestAudio.NewFolder();
        try
        {
            // An empty message must produce no file at all.
            var vm = NewViewModel(string.Empty, "jenny", dir);
            vm.SelectedItem.RequestGenerateAsync().Wait();
            Assert.Null(vm.SelectedItem.ActiveFileName);

            // Without the model the build places beside the program, then with it.
            var model = Path.Combine(NativeResource.appxFolder, "jenny_model_clean.pth");
            // Unloading first means the next request cannot reuse a model already in memory and
            // must find the file gone.
            JennyTTSInterop.Unload();
            File.Move(model, model + ".aside");
            vm.SelectedItem.Message = "good morning";
            vm.SelectedItem.RequestGenerateAsync().Wait();
            Assert.Null(vm.SelectedItem.ActiveFileName);
            // With the model moved aside, no segment file may be written.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "segments")));

            // Once the model file is back, Jenny must speak again, at 22050 Hz.
            File.Move(model + ".aside", model);
            vm.SelectedItem.RequestGenerateAsync().Wait();
            Assert.NotNull(vm.SelectedItem.ActiveFileName);
            Assert.Contains("22050", TestAudio.Run("soxi", "-r", vm.SelectedItem.ActiveFileName));
        }
        finally
        {
            AppGlobalSettings.TTSVoiceModelName = string.Empty;
        }
    }

    [Fact]
    public void FasterSpeechStudioSpeaksWithItsPiperVoiceAndNothingWithoutIt()
    {
        var dir = TestAudio.NewFolder();
        // The voice the program ships, copied into the picked model's folder as the README says.
        foreach (var file in Directory.GetFiles(Path.Combine(NativeResource.appxFolder, "piper-voices")))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        // The chat model path is pointed at a file in dir, beside the copied voice files.
        AppGlobalSettings.ModelFilePathForLLM = Path.Combine(dir, "chat.gguf");
        File.WriteAllText(AppGlobalSettings.ModelFilePathForLLM, "GGUF");
        var before = AppInfo.PackageFamilyName;
        AppInfo.PackageFamilyName = "com.dortarel.fss";
        try
        {
            var vm = NewViewModel("Hello there, this is a test of speech.", string.Empty, dir);
            vm.SelectedItem.RequestGenerateAsync().Wait();
            var first = vm.SelectedItem.ActiveFileName;
            vm.SelectedItem.Message = "The quick brown fox jumps over the lazy dog, and then it runs far away into the green forest.";
            vm.SelectedItem.RequestGenerateAsync().Wait();
            // The longer sentence must give audio more than 1 s longer, showing the text is
            // actually spoken and not a fixed clip.
            Assert.True(TestAudio.Duration(vm.SelectedItem.ActiveFileName) > TestAudio.Duration(first) + 1);

            // With the .onnx voice deleted, generation must add nothing, leaving just the two
            // earlier segment files.
            File.Delete(Path.Combine(dir, "en_GB-alan-medium.onnx"));
            vm.SelectedItem.Message = "there is no voice";
            vm.SelectedItem.RequestGenerateAsync().Wait();
            Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "segments")).Length);
        }
        finally
        {
            AppInfo.PackageFamilyName = before;
            AppGlobalSettings.ModelFilePathForLLM = string.Empty;
        }
    }
}

/// <summary>
/// xUnit does not run tests in the same collection in parallel, so this test shares the chat
/// service collection without overlapping its other members.
/// </summary>
[Collection("Chat service")]
public class VoiceAssistantSpeechTests
{
    [Fact]
    public async Task EachSentenceOfTheAnswerIsSpokenByPiper()
    {
        Environment.SetEnvironmentVariable("SDL_AUDIODRIVER", "dummy");
        // A local server is started, and its address becomes the chatbot URL for this test.
        var app = await ServiceStandIns.StandInServer.StartAsync();
        var before = AppInfo.PackageFamilyName;
        try
        {
            AppGlobalSettings.ChatbotServiceUrl = ServiceStandIns.StandInServer.Address(app);
            AppGlobalSettings.ModelFilePathForLLM = Path.Combine(TestAudio.NewFolder(), "tiny-chat-q4.gguf");
            File.WriteAllText(AppGlobalSettings.ModelFilePathForLLM, "GGUF");
            AppInfo.PackageFamilyName = "AIVoiceGPT";
            AppGlobalSettings.XChatGPTHotkeyEnabled = false;
            var vm = IOC.Container.GetInstance<Llama2ChatPageViewModel>();
            vm.GetXamlRootCallback = () => null!;
            await vm.LoadAsync();

            // Only piper-*.wav files in the temp folder created since start are counted, so files
            // left by earlier runs are ignored.
            var start = DateTime.Now;
            string[] Spoken() => Directory.GetFiles(Path.GetTempPath(), "piper-*.wav").Where(f => File.GetCreationTime(f) >= start).ToArray();
            vm.InputMessage = "how are the tides made? tell me";
            vm.SendCommand.Execute(null);
            // "I am a stand-in ... words: "how are the tides made" and " tell me"": two sentences, two WAVs.
            TestAudio.WaitFor(() => Spoken().Length == 2);
            Assert.Contains("tell me", vm.Messages.Last().Message);
            // Every spoken WAV must be longer than 0.3 s.
            Assert.All(Spoken(), wav => Assert.True(TestAudio.Duration(wav) > 0.3));
        }
        finally
        {
            AppInfo.PackageFamilyName = before;
            AppGlobalSettings.ModelFilePathForLLM = string.Empty;
            await app.StopAsync();
        }
    }
}

public class VoiceLibraryTests
{
    static TTSVoicePageViewModel NewViewModel()
    {
        var vm = IOC.Container.GetInstance<TTSVoicePageViewModel>();
        vm.GetXamlRootCallback = () => null!;
        vm.LoadAsync().Wait();
        return vm;
    }

    [Fact]
    public void VoiceMadeFromASampleIsChosenAndSpeechIsConvertedToIt()
    {
        var dir = TestAudio.NewFolder();
        var sample = Path.Combine(dir, "sample.flac");
        // The sample is the espeak-ng speech raised by 600 cents and saved as FLAC.
        TestAudio.Run("sox", TestAudio.Speech(dir, "this is the voice to clone"), sample, "pitch", "600");
        var name = "bright-" + Guid.NewGuid().ToString("N")[..8];
        var create = new TTSCreateVoiceControlViewModel { Name = name, SamplePath = sample };
        var voice = create.TryCreateVoiceAsync().Result;
        try
        {
            // A new voice must be saved as name.wav in the voice-clone projects folder.
            Assert.Equal(Path.Combine(FileSystemService.TTSProjectsFolderVoiceClone, name + ".wav"), voice);
            var vm = NewViewModel();
            var item = vm.Messages.Single(c => c.Name == name);
            // Selecting the voice in the list must store its path in TTSVoiceCloningFilePath;
            // ClearSelectionCommand must empty that setting again.
            vm.SelectedItem = item;
            Assert.Equal(voice, AppGlobalSettings.TTSVoiceCloningFilePath);

            var source = TestAudio.Speech(dir, "the weather is nice today", "source.wav");
            var wav = vm.TryConvertToWavAsync(source).Result;
            // AskAsync returns JSON whose "path" property names the converted file.
            var converted = (string)Newtonsoft.Json.Linq.JObject.Parse(vm.AskAsync(wav).Result!)["path"]!;

            Assert.True(File.Exists(converted));
            // The duration must match the source when both are rounded to whole seconds (precision
            // 0).
            Assert.Equal(TestAudio.Duration(source), TestAudio.Duration(converted), 0);
            Assert.NotEqual(File.ReadAllBytes(wav), File.ReadAllBytes(converted));
            Assert.False(vm.IsResponding);

            vm.ClearSelectionCommand.Execute(null);
            Assert.Equal(string.Empty, AppGlobalSettings.TTSVoiceCloningFilePath);
        }
        finally
        {
            // The voice file is deleted so the shared voice folder does not gain a file on every
            // run.
            File.Delete(voice);
            AppGlobalSettings.TTSVoiceCloningFilePath = string.Empty;
        }
    }

    [Fact]
    public void MissingOrUnreadableSamplesAndSourcesGiveNothing()
    {
        var dir = TestAudio.NewFolder();
        var text = Path.Combine(dir, "notes.txt");
        File.WriteAllText(text, "not audio");

        // The two failures give different statuses: no sample chosen, and a sample that cannot be
        // read as audio.
        var create = new TTSCreateVoiceControlViewModel { Name = "none" };
        Assert.Null(create.TryCreateVoiceAsync().Result);
        Assert.Equal("No audio sample chosen.", create.Status);
        create.SamplePath = text;
        Assert.Null(create.TryCreateVoiceAsync().Result);
        Assert.Equal("The sample is not audio that can be read.", create.Status);

        var vm = NewViewModel();
        Assert.Null(vm.TryConvertToWavAsync(text).Result);
        // No voice chosen, then a voice but a source the engine can't read.
        Assert.Null(vm.AskAsync(TestAudio.Speech(dir, "hello")).Result);
        vm.SelectedItem = new TTSVoiceCloneViewModel { Name = "x", Path = TestAudio.Speech(dir, "voice", "voice.wav") };
        Assert.Null(vm.AskAsync(Path.Combine(dir, "missing.wav")).Result);
        Assert.False(vm.IsResponding);
        // The voice was set through SelectedItem, so the shared setting is cleared here.
        AppGlobalSettings.TTSVoiceCloningFilePath = string.Empty;
    }
}

/// <summary>
/// Tests in this collection run one at a time, since they share the correction service and the
/// static settings.
/// </summary>
[Collection("AI services")]
public class AIVoiceTypingTests
{
    /// <summary>The page's view model on the program's microphone, whose recording is the file the setting names.</summary>
    static AIVoiceTypingPageViewModel NewViewModel(string recording, global::Apps.ChatGPT.Services.IListenClient? listener = null)
    {
        AppGlobalSettings.MicrophoneAudioFile = recording;
        // The correction service is the chatbot URL plus the system-prompt chat route.
        AppGlobalSettings.TextCorrectionServiceUrl = AppGlobalSettings.ChatbotServiceUrl + "/api/SystemPrompt/Chat";
        var vm = new AIVoiceTypingPageViewModel(IOC.Container.GetInstance<bosxixi.Toolkit14.INavigation>(), IOC.Container.GetInstance<bosxixi.Toolkit14.ICustomEvent>(),
            IOC.Container.GetInstance<IWindowAccessor>(), IOC.Container.GetInstance<IMediaPlayerInstance>(), IOC.Container.GetInstance<global::Apps.ChatGPT.Services.IRecordClient>(),
            listener ?? IOC.Container.GetInstance<global::Apps.ChatGPT.Services.LocalWhisperListenClient>());
        vm.LoadAsync().Wait();
        // AutoCorrect and ClearOnNewRecording are switched off after loading, so each test turns
        // on only what it checks.
        vm.AutoCorrect = false;
        vm.ClearOnNewRecording = false;
        return vm;
    }

    static void Record(AIVoiceTypingPageViewModel vm)
    {
        // Toggling twice starts and then stops a recording. The wait ends once the text has
        // changed and both processing and correcting have finished.
        var before = vm.TranscribedText;
        vm.ToggleRecordingCommand.Execute(null);
        TestAudio.WaitFor(() => vm.IsRecording);
        vm.ToggleRecordingCommand.Execute(null);
        TestAudio.WaitFor(() => vm.TranscribedText != before && !vm.IsProcessing && !vm.IsCorrecting);
    }

    /// <summary>A failed transcription opens the error dialog (asking for its root) and leaves the text as it was.</summary>
    static void RecordFailing(AIVoiceTypingPageViewModel vm)
    {
        var reported = 0;
        // Interlocked keeps the count right if the dialog asks for its root on a thread other than
        // the test's.
        vm.GetXamlRootCallback = () => { Interlocked.Increment(ref reported); return null; };
        vm.TranscribedText = "Earlier text.";
        vm.ToggleRecordingCommand.Execute(null);
        TestAudio.WaitFor(() => vm.IsRecording);
        vm.ToggleRecordingCommand.Execute(null);
        TestAudio.WaitFor(() => reported > 0 && !vm.IsProcessing);
        Assert.Equal("Earlier text.", vm.TranscribedText);
    }

    [Fact]
    public void RecordedSpeechIsTranscribedCorrectedAndAddedToTheText()
    {
        var speech = TestAudio.Speech(TestAudio.NewFolder(), "the weather is nice today");
        var vm = NewViewModel(speech);
        vm.AutoCorrect = true;
        vm.TranscribedText = "Earlier text.";

        Record(vm);

        // New text is appended after a blank line; after correction, parts[1] must start with a
        // capital and end with a period.
        var parts = vm.TranscribedText.Split("\n\n");
        Assert.Equal("Earlier text.", parts[0]);
        Assert.Contains("weather", parts[1]);
        Assert.True(char.IsUpper(parts[1][0]) && parts[1].EndsWith('.'), parts[1]);
        Assert.False(vm.IsRecording);
        vm.AutoCorrect = false;
    }

    [Fact]
    public void HotkeyTogglesTheRecordingUntilItIsUnticked()
    {
        var vm = NewViewModel(TestAudio.Speech(TestAudio.NewFolder(), "the weather is nice today"));
        vm.HotkeyEnabled = true;
        // The 500 ms pause lets the hotkey be registered before xdotool sends ctrl+alt+a.
        Thread.Sleep(500);
        TestAudio.Run("xdotool", "key", "ctrl+alt+a");
        TestAudio.WaitFor(() => vm.IsRecording);
        TestAudio.Run("xdotool", "key", "ctrl+alt+a");
        TestAudio.WaitFor(() => vm.TranscribedText?.Contains("weather") == true && !vm.IsProcessing);

        // Once the hotkey is unticked, the same key press must not start a recording.
        vm.HotkeyEnabled = false;
        TestAudio.Run("xdotool", "key", "ctrl+alt+a");
        Thread.Sleep(500);
        Assert.False(vm.IsRecording);
    }

    [Fact]
    public void CorrectionFixesSpacingCapitalsAndTheEndOrLeavesTheTextWhenTheServiceIsDown()
    {
        var vm = NewViewModel(string.Empty);
        vm.TranscribedText = "hello  , i am here.how are you";
        vm.CorrectTextCommand.Execute(null);
        TestAudio.WaitFor(() => vm.TranscribedText != "hello  , i am here.how are you" && !vm.IsCorrecting);
        // Worked example: "hello  , i am here.how are you" loses the spaces before the comma, gets
        // capital H and I, a space after the period, and a final period.
        Assert.Equal("Hello, I am here. How are you.", vm.TranscribedText);

        // With the service URL on a loopback port, the failed request must leave the text
        // unchanged.
        AppGlobalSettings.TextCorrectionServiceUrl = "http://127.0.0.1:9/api/SystemPrompt/Chat";
        vm.TranscribedText = "no service here";
        vm.CorrectTextCommand.Execute(null);
        TestAudio.WaitFor(() => !vm.IsCorrecting);
        Thread.Sleep(200);
        Assert.Equal("no service here", vm.TranscribedText);
    }

    [Fact]
    public void UnreadableRecordingRemoteServiceAndMissingMicrophoneAreReported()
    {
        var text = Path.Combine(TestAudio.NewFolder(), "notes.txt");
        File.WriteAllText(text, "not audio");
        var vm = NewViewModel(text);
        // Even with ClearOnNewRecording on, a failed transcription must keep the earlier text.
        vm.ClearOnNewRecording = true;
        RecordFailing(vm);

        // The remote listen client, given the same unreadable file, must fail the same way.
        var remote = NewViewModel(text, IOC.Container.GetInstance<global::Apps.ChatGPT.Services.RemoteWhisperListenClient>());
        RecordFailing(remote);

        // No file named and no capture device on this machine.
        var noMicrophone = NewViewModel(string.Empty);
        noMicrophone.ToggleRecordingCommand.Execute(null);
        Thread.Sleep(200);
        Assert.False(noMicrophone.IsRecording);
    }
}
