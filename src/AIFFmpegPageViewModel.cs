/*
 * Turns a plain-language request about one media file into a single ffmpeg command and runs it.
 * OpenFileAsync probes the file into SelectedItem. GenerateCommandAsync sends the file's details
 * and the request to the chat service and parses the JSON reply into GeneratedCommand.
 * ExecuteCommandAsync runs that command with the bundled ffmpeg, reading progress from its output.
 * The steps must come in that order, because each returns early without the state the previous one
 * sets. Virtual hooks let a derived class log the exchange as a chat and ask for a stored
 * conversation.
 */
using Microsoft.UI.Xaml;
using Newtonsoft.Json.Linq;
using WhisperUI.Services;
using Windows.Storage.Pickers;

namespace WhisperUI;

/// <summary>
/// A media file and a request in plain words: the chat service turns the request into one ffmpeg
/// command, which runs with its progress shown and leaves the output file. The AI media toolkit's
/// chat page uses the same steps (AIMediaToolkitPageViewModel).
/// </summary>
[Singleton]
public class AIFFmpegPageViewModel : ViewModelBase
{
    /// <summary>
    /// ParseAnswer and ExecuteCommandAsync rely on the reply format fixed here: a JSON object with
    /// a command field, and the output path as the last argument.
    /// </summary>
    public const string SystemMessage =
        "You turn a request about a media file into one ffmpeg command. " +
        "Answer with JSON only: {\"command\": \"ffmpeg -i <input> ... <output>\", \"explanation\": \"<one sentence>\"}. " +
        "Quote paths with double quotes, write the output file in the input file's folder under a new name, " +
        "and put the output file last.";

    protected readonly IChatbotService chatbotService;

    public Func<XamlRoot> GetXamlRootCallback;

    public SimpleCommand PickFileCommand { get; }
    public SimpleCommand UsePresetCommand { get; }
    public SimpleCommand GenerateCommandCommand { get; }
    public SimpleCommand ExecuteCommandCommand { get; }
    public SimpleCommand SaveCommand { get; }
    public SimpleCommand CloseCommand { get; }

    private string _referenceAudioPath;
    public string ReferenceAudioPath { get => _referenceAudioPath; set => Set(nameof(ReferenceAudioPath), ref _referenceAudioPath, value); }

    private string _userPrompt = string.Empty;
    public string UserPrompt { get => _userPrompt; set => Set(nameof(UserPrompt), ref _userPrompt, value); }

    private MediaInfoFileItem _selectedItem;
    public MediaInfoFileItem SelectedItem { get => _selectedItem; set => Set(nameof(SelectedItem), ref _selectedItem, value); }

    private string _generatedCommand;
    public string GeneratedCommand
    {
        get => _generatedCommand;
        // Setting this also raises IsCommandGenerated, which gates both saving and running.
        set { Set(nameof(GeneratedCommand), ref _generatedCommand, value); RaisePropertyChanged(nameof(IsCommandGenerated)); }
    }
    public bool IsCommandGenerated => !string.IsNullOrWhiteSpace(GeneratedCommand);

    private string _outputFilePath;
    public string OutputFilePath { get => _outputFilePath; set => Set(nameof(OutputFilePath), ref _outputFilePath, value); }

    private string _conversionStatus;
    public string ConversionStatus { get => _conversionStatus; set => Set(nameof(ConversionStatus), ref _conversionStatus, value); }

    private double _conversionProgress;
    public double ConversionProgress
    {
        get => _conversionProgress;
        // ConversionProgressText is derived, so it is raised with every change; 42.6 shows as
        // "43%".
        set { Set(nameof(ConversionProgress), ref _conversionProgress, value); RaisePropertyChanged(nameof(ConversionProgressText)); }
    }
    public string ConversionProgressText => $"{ConversionProgress:0}%";

    private bool _showProgress;
    public bool ShowProgress { get => _showProgress; set => Set(nameof(ShowProgress), ref _showProgress, value); }

    private bool _isConverting;
    public bool IsConverting { get => _isConverting; set => Set(nameof(IsConverting), ref _isConverting, value); }

    private string _elapsedTimeText;
    public string ElapsedTimeText { get => _elapsedTimeText; set => Set(nameof(ElapsedTimeText), ref _elapsedTimeText, value); }

    public AIFFmpegPageViewModel(IChatbotService chatbotService)
    {
        this.chatbotService = chatbotService;
        UseLocalDispather = false;

        PickFileCommand = new SimpleCommand(async p =>
        {
            try
            {
                // A StorageFile parameter is used directly; any other parameter falls back to a
                // file picker.
                var path = (p as StorageFile)?.Path;
                if (path == null)
                {
                    var picker = new FileOpenPicker();
                    picker.FileTypeFilter.Add("*");
                    // A WinUI desktop picker needs the main window's handle before it can be
                    // shown.
                    WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
                    path = (await picker.PickSingleFileAsync())?.Path;
                }
                // A cancelled picker gives a null path, and nothing happens.
                if (path != null) await OpenFileAsync(path);
            }
            catch (Exception ex)
            {
                ConversionStatus = $"Error: {ex.Message}";
            }
        });
        // Presets only fill UserPrompt; the command is generated separately.
        UsePresetCommand = new SimpleCommand(p => { if (p is string preset) UserPrompt = preset; });
        GenerateCommandCommand = new SimpleCommand(async _ => await GenerateCommandAsync());
        ExecuteCommandCommand = new SimpleCommand(async _ => await ExecuteCommandAsync());
        SaveCommand = new SimpleCommand(async _ =>
        {
            if (!IsCommandGenerated || ReferenceAudioPath == null) return;
            // The command is saved next to the input, overwriting any earlier copy; for example,
            // C:\clips\a.mp4 gives C:\clips\a.mp4.ffmpeg.txt.
            var script = ReferenceAudioPath + ".ffmpeg.txt";
            await File.WriteAllTextAsync(script, GeneratedCommand + Environment.NewLine);
            ConversionStatus = $"Command saved to {script}";
        });
        CloseCommand = new SimpleCommand(_ => Close());
    }

    /// <summary>Reads the file's info with ffprobe; the request can then be made.</summary>
    public virtual async Task OpenFileAsync(string path)
    {
        using var busy = MakeBusy();
        // The probe runs only for an existing file. A null item covers both a missing file and one
        // that can't be read, and the message tells them apart by checking existence again.
        var item = File.Exists(path) ? await CLIToolBox.OpenMediaInfoFileAsync(path) : null;
        if (item == null)
        {
            ConversionStatus = File.Exists(path) ? $"Not a media file: {path}" : $"File not found: {path}";
            return;
        }
        // The earlier command, output and status are cleared only after a successful open; on
        // failure the previous file stays selected.
        ReferenceAudioPath = path;
        SelectedItem = item;
        GeneratedCommand = null;
        OutputFilePath = null;
        ConversionStatus = null;
    }

    /// <summary>Asks the chat service for the command that does UserPrompt to the file.</summary>
    public async Task GenerateCommandAsync()
    {
        // Without a request or an opened file, nothing is sent and no busy scope is taken.
        if (string.IsNullOrWhiteSpace(UserPrompt) || string.IsNullOrEmpty(ReferenceAudioPath)) return;
        var prompt = UserPrompt.Trim();
        using var busy = MakeBusy();
        // The hook runs before the request, so the user's turn is shown while the answer is
        // awaited.
        OnUserMessage(prompt);
        try
        {
            // UseStoredConversation is passed straight to the service: false in this class, true
            // on the chat page.
            var answer = await chatbotService.SendCompletionAsync(BuildRequest(prompt), SystemMessage, null, UseStoredConversation);
            var (command, explanation) = ParseAnswer(answer);
            // An answer with no usable command clears GeneratedCommand, so an older command can no
            // longer be run, and the whole answer is shown as the status.
            if (command == null)
            {
                GeneratedCommand = null;
                ConversionStatus = "No ffmpeg command in the answer: " + answer;
                OnAssistantMessage(answer, null);
                return;
            }
            GeneratedCommand = command;
            ConversionStatus = explanation;
            // The request box is emptied only on success, so a failed request can be edited and
            // sent again.
            UserPrompt = string.Empty;
            OnAssistantMessage(explanation, command);
        }
        catch (Exception ex)
        {
            ConversionStatus = $"Error: {ex.Message}";
            OnAssistantMessage(ConversionStatus, null);
        }
    }

    /// <summary>Runs the generated command with ffmpeg, showing its progress; OutputFilePath is its last argument.</summary>
    public async Task ExecuteCommandAsync()
    {
        // A second run is refused while one is going, since IsConverting stays true until the
        // finally block.
        if (!IsCommandGenerated || IsConverting) return;
        var arguments = SplitCommandLine(GeneratedCommand);
        // The first token must name ffmpeg; a path such as C:\tools\ffmpeg.exe also passes,
        // because only the file name without extension is compared. That token is then replaced by
        // the bundled executable. Fewer than two tokens leave no output argument.
        if (arguments.Count < 2 || !Path.GetFileNameWithoutExtension(arguments[0]).Equals("ffmpeg", StringComparison.OrdinalIgnoreCase))
        {
            ConversionStatus = "Only ffmpeg commands are run: " + GeneratedCommand;
            return;
        }
        // The output path is the last token, as the system message asks; with ffmpeg -i a.mp4 -vn
        // b.mp3 it is b.mp3.
        var output = arguments[^1];
        // An unknown duration gives 0, which turns progress reporting off below. The bar then
        // stays at 0 until success sets it to 100.
        var duration = SelectedItem?.GetDuration()?.TotalSeconds ?? 0;
        IsConverting = true;
        ShowProgress = true;
        ConversionProgress = 0;
        OutputFilePath = null;
        ConversionStatus = "Running ffmpeg...";
        var watch = Stopwatch.StartNew();
        try
        {
            var info = new ProcessStartInfo(NativeResource.FFmpegExecutable)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, UseShellExecute = false
            };
            // -progress pipe:1 makes ffmpeg write key=value progress lines to standard output, and
            // -nostats drops the usual status line. Both go before the generated arguments.
            info.ArgumentList.Add("-nostats");
            info.ArgumentList.Add("-progress");
            info.ArgumentList.Add("pipe:1");
            foreach (var a in arguments.Skip(1)) info.ArgumentList.Add(a);
            using var process = Process.Start(info)!;
            // Standard input is closed, so any prompt from ffmpeg, such as whether to overwrite
            // the output, reads end of input instead of waiting.
            process.StandardInput.Close();
            // Standard error is read at the same time; left unread, a full error pipe could block
            // ffmpeg while this loop waits on standard output.
            var error = process.StandardError.ReadToEndAsync();
            string line;
            while ((line = await process.StandardOutput.ReadLineAsync()) != null)
            {
                // Only out_time lines count. For example, out_time=00:00:30.000000 with a 120 s
                // duration gives 30/120*100 = 25%, clamped to the range 0 to 100. InvariantCulture
                // keeps the parse independent of the user's locale.
                if (line.StartsWith("out_time=") && duration > 0 && TimeSpan.TryParse(line[9..], CultureInfo.InvariantCulture, out var at))
                {
                    var percent = Math.Clamp(at.TotalSeconds / duration * 100, 0, 100);
                    // Updates are sent to the UI thread because the continuation after
                    // ReadLineAsync may run elsewhere.
                    IOC.RunAtUI(() => { ConversionProgress = percent; ElapsedTimeText = $"Elapsed: {watch.Elapsed:mm\\:ss}"; });
                }
            }
            await process.WaitForExitAsync();
            var errorText = await error;
            // Success needs both a zero exit code and an existing output file.
            if (process.ExitCode == 0 && File.Exists(output))
            {
                ConversionProgress = 100;
                OutputFilePath = output;
                ConversionStatus = $"Done: {Path.GetFileName(output)}";
            }
            else
            {
                // Only the last non-empty, trimmed line of standard error is shown; empty error
                // output leaves it blank.
                var last = errorText.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault();
                ConversionStatus = $"ffmpeg failed (exit code {process.ExitCode}): {last}";
            }
        }
        catch (Exception ex)
        {
            ConversionStatus = $"Error: {ex.Message}";
        }
        finally
        {
            // The finally block runs after success, failure or an exception. So the busy flags
            // always drop and OnConversionFinished always fires, with OutputFilePath set only on
            // success.
            ElapsedTimeText = $"Elapsed: {watch.Elapsed:mm\\:ss}";
            IsConverting = false;
            ShowProgress = false;
            OnConversionFinished();
        }
    }

    /// <summary>
    /// Hooks for derived classes; they do nothing in this class.
    /// </summary>
    protected virtual bool UseStoredConversation => false;

    protected virtual void OnUserMessage(string prompt) { }

    protected virtual void OnAssistantMessage(string text, string command) { }

    protected virtual void OnConversionFinished() { }

    /// <summary>
    /// Returns the page to its state before a file was opened.
    /// </summary>
    protected virtual void Close()
    {
        ReferenceAudioPath = null;
        SelectedItem = null;
        GeneratedCommand = null;
        OutputFilePath = null;
        ConversionStatus = null;
        UserPrompt = string.Empty;
    }

    /// <summary>The request with the file's path and what ffprobe says about it.</summary>
    string BuildRequest(string prompt)
    {
        // Example result, joined with newlines: "Input file: C:\a.mp4", "Container:
        // mov,mp4,m4a,3gp,3g2,mj2, duration 12.5 s", "Stream #0: video h264 1920x1080 30/1 fps",
        // "Stream #1: audio aac 48000 Hz 2 channels", then the "Request:" line.
        var lines = new List<string> { $"Input file: {ReferenceAudioPath}" };
        if (SelectedItem?.Format is { } format)
            lines.Add($"Container: {format["format_name"]}, duration {format["duration"]} s");
        // Without probe data, only the path and request lines are sent.
        foreach (var s in SelectedItem?.Streams ?? new())
            lines.Add($"Stream #{s["index"]}: {s["codec_type"]} {s["codec_name"]}" +
                      ((string)s["codec_type"] == "video" ? $" {s["width"]}x{s["height"]} {s["avg_frame_rate"]} fps" : "") +
                      ((string)s["codec_type"] == "audio" ? $" {s["sample_rate"]} Hz {s["channels"]} channels" : ""));
        lines.Add($"Request: {prompt}");
        return string.Join("\n", lines);
    }

    /// <summary>The command and explanation of the JSON answer (it may stand in a code block); no command when there is none.</summary>
    public static (string command, string explanation) ParseAnswer(string answer)
    {
        // The JSON is cut from the first '{' to the last '}', so code-block fences or text around
        // it are dropped. A null answer, no braces, or no '}' after the first '{' return the
        // answer itself as the explanation.
        var start = answer?.IndexOf('{') ?? -1;
        var end = answer?.LastIndexOf('}') ?? -1;
        if (start < 0 || end <= start) return (null, answer);
        try
        {
            var json = JObject.Parse(answer[start..(end + 1)]);
            // A missing or whitespace command gives null, as does JSON that fails to parse.
            var command = ((string)json["command"])?.Trim();
            return (string.IsNullOrEmpty(command) ? null : command, (string)json["explanation"]);
        }
        catch (Newtonsoft.Json.JsonException)
        {
            return (null, answer);
        }
    }

    /// <summary>Splits a command line into arguments: spaces separate them, double quotes group them.</summary>
    public static List<string> SplitCommandLine(string commandLine)
    {
        var arguments = new List<string>();
        var current = new System.Text.StringBuilder();
        // quoted flips on each double quote, and quotes are not kept. any marks that the current
        // argument has begun, so "" still yields an empty argument.
        bool quoted = false, any = false;
        // For example, ffmpeg -i "C:\My Clips\a.mp4" out.mp3 splits into ffmpeg, -i, C:\My
        // Clips\a.mp4 and out.mp3. Runs of spaces outside quotes produce no empty arguments.
        foreach (var c in commandLine)
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any) arguments.Add(current.ToString());
                current.Clear();
                any = false;
            }
            else { current.Append(c); any = true; }
        }
        if (any) arguments.Add(current.ToString());
        return arguments;
    }
}
