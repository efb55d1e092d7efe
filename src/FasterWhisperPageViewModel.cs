/*
 * Runs an external transcription executable over media files chosen by the user, streams its
 * console output into Messages, and opens the per-file output folder when each run ends. The user
 * picks a file (which replaces InputFiles), then GenerateNowCommand builds a command line for each
 * input from saved settings plus free-form extra arguments and runs it through CliWrap, one file
 * at a time. Every run registers a CancellationTokenSource in cancelTokens, which CancelCommand
 * cancels. LoadAsync must run first: it fills the option help list and the source-language
 * dictionary that SelectedSourceLanguage maps back to a settings key.
 */
using Windows.Storage;
using Windows.Storage.Pickers;
using bosxixi.Toolkit14;
using CliWrap;
using Humanizer;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WinUIEx;
using FileInfo = System.IO.FileInfo;

namespace WhisperUI;

public class FasterWhisperPageViewModel : ViewModelBase
{
    /// <summary>
    /// Set in the constructor, so it holds the most recently constructed view model.
    /// </summary>
    public static FasterWhisperPageViewModel Instance;
    string myVar;
    public ObservableCollection<object> Templates = new();
    public SimpleCommand PickLocalFileCommand;
    public SimpleCommand ExportCommand;
    public SimpleCommand PlaybackCommand;
    public SimpleCommand GenerateNowCommand;
    public SimpleCommand CancelCommand;
    public string? SuggestFile { get; set; }
    /// <summary>
    /// True only while InputFiles is empty; PickLocalFileCommand raises its change after replacing
    /// the list, because nothing else notifies it.
    /// </summary>
    public bool CanDrop => InputFiles.IsEmptyItems();

    /// <summary>
    /// Opens a single-file picker that starts in the videos library and allows any type, and
    /// returns the chosen path, or null when the user cancels. The picker goes through
    /// GlobalApp.Initialize before it is shown, as the save picker in ExportCommand does too.
    /// </summary>
    async Task<string?> PickFileToUseAsync()
    {
        var picture = new FileOpenPicker
        {
            ViewMode = PickerViewMode.Thumbnail,
            SuggestedStartLocation = PickerLocationId.VideosLibrary,
            FileTypeFilter =
            {
                "*"
            }
        };
        GlobalApp.Initialize(picture);
        var file = await picture.PickSingleFileAsync();
        if (file != null)
        {
            return file.Path;
        }

        return null;
    }

    /// <summary>
    /// Reads and writes AppGlobalSettings directly, so the value is shared with everything else
    /// using that setting, and no property-changed event is raised here.
    /// </summary>
    public string? FasterWhisperAdditionalArgs
    {
        get => AppGlobalSettings.FasterWhisperAdditionalArgs;
        set => AppGlobalSettings.FasterWhisperAdditionalArgs = value;
    }

    /// <summary>
    /// Replaces every character that Path.GetInvalidFileNameChars reports with an underscore; on
    /// Windows "a:b?c" becomes "a_b_c". GenerateNowCommand uses the result as the output folder
    /// name.
    /// </summary>
    string? GetValidFileName(string fileName)
    {
        // 获取系统中无效的文件名字符
        foreach (var invalidChar in Path.GetInvalidFileNameChars())
        {
            // 替换无效字符为下划线
            fileName = fileName.Replace(invalidChar, '_');
        }

        return fileName;
    }

    /// <summary>
    /// The commands stay null until InitCommands runs at the end of the constructor, so the view
    /// can bind to them only after construction.
    /// </summary>
    public FasterWhisperPageViewModel(INavigation navigation, ICustomEvent customEvent,
        IWindowAccessor windowAccessor, IMediaPlayerInstance mediaPlayerInstance)
    {
        Instance = this;
        Navigation = navigation;
        this.customEvent = customEvent;
        this.WindowAccessor = windowAccessor;
        this.mediaPlayerInstance = mediaPlayerInstance;
        UseLocalDispather = true;
        InitCommands();
    }

    public bool TranslateTask
    {
        get => AppGlobalSettings.WhisperTaskTranslate;
        set => AppGlobalSettings.WhisperTaskTranslate = value;
    }

    public Func<string> GetTextCallback;
    public Action<string> SetTextCallback;
    public SimpleCommand SendCommand;

    /// <summary>
    /// Each command opens a customEvent operation named after the class and command, disposed when
    /// the handler finishes; most also hold MakeBusy for their whole duration.
    /// </summary>
    void InitCommands()
    {
        CancelCommand = new(async void (param) =>
        {
            using var _ = customEvent.StartOp($"{nameof(FasterWhisperPageViewModel)}_{nameof(CancelCommand)}");
            using var __ = MakeBusy();
            // Cancels every generation currently registered. ConcurrentDictionary allows this
            // enumeration while GenerateNowCommand removes entries from another continuation.
            foreach (var i in cancelTokens)
            {
                i.Value.Cancel();
            }
        });
        PlaybackCommand = new(async void (param) =>
        {
            using var _ = customEvent.StartOp($"{nameof(FasterWhisperPageViewModel)}_{nameof(PlaybackCommand)}");
            using var __ = MakeBusy();
            // Only the first input file is opened, even when several are listed.
            if (InputFiles.IsNotEmptyItems())
            {
                var firstItem = InputFiles.FirstOrDefault();
                await GlobalApp.OpenFileAsync(firstItem);
            }
        });
        ExportCommand = new(async void (param) =>
        {
            using var _ = customEvent.StartOp($"{nameof(FasterWhisperPageViewModel)}_{nameof(ExportCommand)}");
            if (!await GuardAsync())
            {
                return;
            }
            using var __ = MakeBusy();
            // Export runs only when OutputReferenceAudioPath has a value; the suggested name is
            // that file's name and the only offered type is .wav.
            if (OutputReferenceAudioPath.IsNotEmptyItems())
            {
                var savePicker = new FileSavePicker
                {
                    SuggestedStartLocation = PickerLocationId.MusicLibrary,
                    SuggestedFileName = new FileInfo(OutputReferenceAudioPath).Name
                };

                GlobalApp.Initialize(savePicker);

// Dropdown of file types the user can save the file as
                savePicker.FileTypeChoices.Add("wav", new List<string>
                    {
                        ".wav"
                    }
                );
// Open the file picker.
                StorageFile file = await savePicker.PickSaveFileAsync();
// file is null if user cancels the file picker.
                if (file is not null)
                {
                    // Reads the whole source file into memory and writes it to the chosen path,
                    // replacing any existing file there.
                    await System.IO.File.WriteAllBytesAsync(file.Path, System.IO.File.ReadAllBytes(OutputReferenceAudioPath));
                }
            }
        });
        PickLocalFileCommand = new(async void (param) =>
        {
            using var _ = customEvent.StartOp($"{nameof(FasterWhisperPageViewModel)}_{nameof(PickLocalFileCommand)}");
            using var __ = MakeBusy();
            var newFile = await PickFileToUseAsync();
            // A cancelled picker yields null, which leaves the current list untouched.
            if (newFile.IsNotEmptyItems())
            {
                InputFiles.Clear();
                InputFiles.Add(newFile);
                RaisePropertyChanged(nameof(ReferenceAudioPath));
                RaisePropertyChanged(nameof(CanDrop));
            }
        });
        GenerateNowCommand = new(async void (_) =>
        {
            using var _1 = customEvent.StartOp($"{nameof(FasterWhisperPageViewModel)}_{nameof(GenerateNowCommand)}");
            using var __ = MakeBusy();
            if (!await GuardAsync())
            {
                return;
            }

            // Files are processed one after another; each awaits its process before the next
            // starts.
            foreach (string inputFile in InputFiles)
            {
                // A fresh token source per file is stored under a new GUID key so CancelCommand
                // can reach it; the finally block removes and disposes it.
                var tokenString = Guid.NewGuid().ToString();
                var token = cancelTokens[tokenString] = new();
                try
                {
                    var location = await AppGlobalSettings.GetDownloadLocationAsync();
                    var execLocation = location;
                    using var forceToken = new CancellationTokenSource();
                    var cancelToken = token.Token;
                    // Two-stage cancel: cancelToken is passed to ExecuteAsync as the graceful
                    // token, and once it fires forceToken follows 1000 ms later, so the process is
                    // forcibly killed if it has not exited within about a second.
                    using var registration = cancelToken.Register(() => { forceToken.CancelAfter(1000); });
                    List<string> args = new ();
                    // The input path is the first, positional argument.
                    args.Add(inputFile);
                    
                    var fileNameNoExt = GetValidFileName(Path.GetFileNameWithoutExtension(inputFile));
                    

                    if (FasterWhisperAdditionalArgs.IsNotEmptyItems())
                    {
                        // Extra arguments are split on single spaces: "--beam_size 5" becomes
                        // "--beam_size" and "5". A quoted value containing spaces is split apart,
                        // and two spaces in a row add an empty argument.
                        foreach (var i in FasterWhisperAdditionalArgs.Split(' '))
                        {
                            args.Add($"{i}");
                        }
                    }
                    

                    var gptModelPath = await GPTCommon.GetCurrentModelGPTPathAsync();
                    // Each default below is added only when the same exact token is not already
                    // among the extra arguments, so values the user typed take precedence.
                    // Contains compares whole elements, so a "--model=x" form is not detected.
                    if (AppGlobalSettings.FasterWhisperModelName.IsNotEmptyItems())
                    {
                        if (!args.Contains("--model"))
                        {
                            args.Add("--model");
                            args.Add(AppGlobalSettings.FasterWhisperModelName);
                        }
                    }
                    // The model directory is the model path plus "_models", and it is added only
                    // when a model name is set.
                    if (AppGlobalSettings.FasterWhisperModelName.IsNotEmptyItems())
                    {
                        if (!args.Contains("--model_dir"))
                        {
                            args.Add("--model_dir");
                            var p = Path.Combine(gptModelPath, "_models");
                            args.Add(p);
                        }
                    }

                    // Requests every output format, again only when a model name is set.
                    if (AppGlobalSettings.FasterWhisperModelName.IsNotEmptyItems())
                    {
                        if (!args.Contains("--output_format"))
                        {
                            args.Add("--output_format");
                            args.Add("all");
                        }
                        
                    }

                    // Always present: "translate" when TranslateTask is on, otherwise
                    // "transcribe".
                    if (!args.Contains("--task"))
                    {
                        args.Add("--task");
                        args.Add(TranslateTask ? "translate" : "transcribe");
                    }

                    // A language is passed only when the setting is non-empty and not "Auto" in
                    // any casing; otherwise the executable receives no language flag.
                    if (AppGlobalSettings.WhisperSourceLanguage.IsNotEmptyItems()
                        && !AppGlobalSettings.WhisperSourceLanguage.IsEqualToInsensitive("Auto"))
                    {
                        if (!args.Contains("--language"))
                        {
                            args.Add("--language");
                            args.Add(AppGlobalSettings.WhisperSourceLanguage);
                        }
                    }

                    // The output directory is appended last, whatever the extra arguments hold.
                    // For a download location "C:\dl" and input "talk.mp4", the folder is
                    // "C:\dl\talk", created if missing.
                    args.Add("--output_dir");
                    string outputFolder = Path.Combine(execLocation, fileNameNoExt);
                    if (!Directory.Exists(outputFolder))
                    {
                        Directory.CreateDirectory(outputFolder);
                    }
                    args.Add(outputFolder);
                    
                    // Messages is updated only through IOC.RunAtUI in this class, and the full
                    // argument list is echoed there before the run.
                    IOC.RunAtUI(() =>
                    {
                        Messages.Add(string.Join(' ', args));
                    });
                    var stdOutBuffer = new StringBuilder();
                    var buffer = new StringBuilder();
                    var command = Cli.Wrap(NativeResource.fasterwhisperexe)
                        .WithArguments(args);
                    // The process runs from the model path when one exists, otherwise from the
                    // inherited working directory.
                    if (gptModelPath.IsNotEmptyItems())
                    {
                        command = command.WithWorkingDirectory(gptModelPath!);
                    }
                    // Standard output and standard error both go through ProcessFfmpegLine into
                    // the same buffer. With validation off, a non-zero exit code does not throw.
                    await command.WithStandardOutputPipe(PipeTarget.ToDelegate(async (input, b) =>
                        {
                            ProcessFfmpegLine(input, stdOutBuffer);
                        }))
                        .WithStandardErrorPipe(PipeTarget.ToDelegate(async (input, b) =>
                        {
                            ProcessFfmpegLine(input, stdOutBuffer);
                        })).WithValidation(CommandResultValidation.None)
                        .ExecuteAsync(forceToken.Token, cancelToken);
                    stdOutBuffer.ToString();
                    buffer.ToString();
                    // Reached only when the process ends without an exception. On Windows the
                    // folder is opened by path; elsewhere it is opened as a URI.
                    await (OperatingSystem.IsWindows() ? Windows.System.Launcher.LaunchFolderPathAsync(outputFolder) : Windows.System.Launcher.LaunchUriAsync(new Uri(outputFolder)));
                }
                catch (Exception e)
                {
                    // Failures, including the cancellation exception from ExecuteAsync, are
                    // tracked and then shown as message and stack trace in Messages; the loop then
                    // moves on to the next file.
                    customEvent.TrackError(e);
                    ProcessFfmpegLine(e.Message, null);
                    ProcessFfmpegLine(e.StackTrace, null);
                }
                finally
                {
                    cancelTokens.TryRemove(tokenString, out var _);
                    token.Dispose();
                }

                // Reading IsCancellationRequested after Dispose is allowed. A cancelled run stops
                // the remaining files rather than continuing with them.
                if (token.IsCancellationRequested)
                {
                    break;
                }
            }
        });
        SendCommand = new(async void (_) =>
        {
            using var _1 = customEvent.StartOp($"{nameof(FasterWhisperPageViewModel)}_{nameof(SendCommand)}");
        });
    }

    /// <summary>
    /// Appends the line to sb when one is given and posts non-empty lines to Messages on the UI
    /// thread. Any exception is swallowed, so a failing line never breaks the output pipes or the
    /// catch block that calls it.
    /// </summary>
    void ProcessFfmpegLine(string? input, StringBuilder? sb)
    {
        try
        {
            sb?.AppendLine(input);
            if (input.IsNotEmptyItems())
            {
                IOC.RunAtUI(() => { Messages.Add(input); });
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Fails only when the list is empty or none of its files exist; a single existing file lets
    /// the whole list through. The dialog uses GetXamlRootCallback, so the view must set it before
    /// any command reaches this check.
    /// </summary>
    async Task<bool> GuardAsync()
    {
        if (InputFiles.IsEmptyItems() || InputFiles.All(c => !File.Exists(c)))
        {
            await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback.Invoke(),
              Extension.Translate("LocoTTS_AudioTemplate"),
              Extension.Translate("LocoTTS_AudioTemplateDesc"));
            return false;
        }

        return true;
    }

    ObservableCollection<string> _sourceLanguages = new();
    string _selectedSourceLanguage;

    public ObservableCollection<string> SourceLanguages
    {
        get => _sourceLanguages;
        set => Set(ref _sourceLanguages, value);
    }

    /// <summary>
    /// Maps a settings key to its display name; filled only in LoadAsync from the feature flag.
    /// </summary>
    Dictionary<string, string> _dict_SourceLanguages;

    /// <summary>
    /// Stores the display name, then looks up the key whose value matches it and saves that key.
    /// Null, empty or unknown names save "Auto". With {"en":"English"}, choosing "English" saves
    /// "en". A non-empty value needs LoadAsync to have filled the dictionary first.
    /// </summary>
    public string SelectedSourceLanguage
    {
        get => _selectedSourceLanguage;
        set
        {
            Set(ref _selectedSourceLanguage, value);
            if (value is { } name)
            {
                if (name.IsNotEmptyItems())
                {
                    var key = _dict_SourceLanguages.FirstOrDefault(c => c.Value == name).Key;
                    // FirstOrDefault on a dictionary yields a default pair with a null Key when
                    // nothing matches, which this check catches.
                    if (key != null)
                    {
                        AppGlobalSettings.WhisperSourceLanguage = key;
                        return;
                    }
                }
            }

            AppGlobalSettings.WhisperSourceLanguage = "Auto";
        }
    }

    public string? ReferenceAudioPath
    {
        // Joins the inputs with ';', so two files give "a.mp4;b.mp4", and an empty list gives an
        // empty string.
        get => string.Join(';', InputFiles);
    }

    ObservableCollection<string> _inputFiles = new();

    public ObservableCollection<string> InputFiles
    {
        get => _inputFiles;
        set => Set(ref _inputFiles, value);
    }

    string? _itemOutputReferenceAudioPath;

    public string OutputReferenceAudioPath
    {
        // Read only by ExportCommand in this class.
        get => _itemOutputReferenceAudioPath;
        set => Set(ref _itemOutputReferenceAudioPath, value);
    }

    bool _isResponding;
    bool _isReady;

    public bool IsResponding
    {
        get => _isResponding;
        set => Set(ref _isResponding, value);
    }

    public bool IsReady
    {
        get => _isReady;
        set => Set(ref _isReady, value);
    }

    public INavigation Navigation { get; }
    public IWindowAccessor WindowAccessor { get; }
    public string? SessionID { get; set; }
    public ObservableCollection<object> Messages = new();
    public ObservableCollection<object> Commands = new();

    /// <summary>
    /// Gives every load a new SessionID, fills the option help list one line per entry, then marks
    /// the page ready. Commands and SourceLanguages are appended to and never cleared, so a second
    /// load adds duplicates.
    /// </summary>
    public override async Task LoadAsync()
    {
        using var _ = MakeBusy();
        using var uiEvent = customEvent.StartOp("FasterWhisperPageViewModel_LoadAsync");
        SessionID = Guid.NewGuid().ToString();
        var commandsText = """
                           [--language_detection_threshold LANGUAGE_DETECTION_THRESHOLD]
                           [--language_detection_segments LANGUAGE_DETECTION_SEGMENTS] [--temperature TEMPERATURE] [--best_of BEST_OF]
                           [--beam_size BEAM_SIZE] [--patience PATIENCE] [--length_penalty LENGTH_PENALTY]
                           [--repetition_penalty REPETITION_PENALTY] [--no_repeat_ngram_size NO_REPEAT_NGRAM_SIZE]
                           [--suppress_blank SUPPRESS_BLANK] [--suppress_tokens SUPPRESS_TOKENS] [--initial_prompt INITIAL_PROMPT]
                           [--prefix PREFIX] [--condition_on_previous_text CONDITION_ON_PREVIOUS_TEXT]
                           [--prompt_reset_on_temperature PROMPT_RESET_ON_TEMPERATURE] [--without_timestamps WITHOUT_TIMESTAMPS]
                           [--max_initial_timestamp MAX_INITIAL_TIMESTAMP]
                           [--temperature_increment_on_fallback TEMPERATURE_INCREMENT_ON_FALLBACK]
                           [--compression_ratio_threshold COMPRESSION_RATIO_THRESHOLD] [--logprob_threshold LOGPROB_THRESHOLD]
                           [--no_speech_threshold NO_SPEECH_THRESHOLD] [--v3_offsets_off]
                           [--hallucination_silence_threshold HALLUCINATION_SILENCE_THRESHOLD]
                           [--hallucination_silence_th_temp {0.0,0.2,0.5,0.8,1.0}] [--clip_timestamps CLIP_TIMESTAMPS]
                           [--no_speech_strict_lvl {0,1,2}] [--word_timestamps WORD_TIMESTAMPS] [--highlight_words HIGHLIGHT_WORDS]
                           [--prepend_punctuations PREPEND_PUNCTUATIONS] [--append_punctuations APPEND_PUNCTUATIONS] [--threads THREADS]
                           [--version] [--vad_filter VAD_FILTER] [--vad_threshold VAD_THRESHOLD]
                           [--vad_min_speech_duration_ms VAD_MIN_SPEECH_DURATION_MS] [--vad_max_speech_duration_s VAD_MAX_SPEECH_DURATION_S]
                           [--vad_min_silence_duration_ms VAD_MIN_SILENCE_DURATION_MS] [--vad_speech_pad_ms VAD_SPEECH_PAD_MS]
                           [--vad_window_size_samples VAD_WINDOW_SIZE_SAMPLES]
                           [--vad_alt_method {silero_v3,silero_v4,pyannote_v3,auditok,webrtc}] [--vad_dump] [--max_new_tokens MAX_NEW_TOKENS]
                           [--chunk_length CHUNK_LENGTH]
                           [--compute_type {default,auto,int8,int8_float16,int8_float32,int8_bfloat16,int16,float16,float32,bfloat16}]
                           [--batch_recursive] [--beep_off] [--skip] [--checkcuda] [--print_progress] [--postfix] [--check_files] [--PR163_off]
                           [--hallucinations_list_off] [--one_word {0,1,2}] [--sentence] [--standard] [--standard_asia] [--max_comma MAX_COMMA]
                           [--max_comma_cent {50,60,70,80,90,100}] [--max_gap MAX_GAP] [--max_line_width MAX_LINE_WIDTH]
                           [--max_line_count MAX_LINE_COUNT] [--min_dist_to_end {0,4,5,6,7,8,9,10,11,12}] [--prompt_max {16,32,64,128,223}]
                           [--reprompt {0,1,2}] [--prompt_reset_on_no_end {0,1,2}] [--ff_dump] [--ff_track {1,2,3,4,5,6}] [--ff_fc] [--ff_mp3]
                           [--ff_sync] [--ff_rnndn_sh] [--ff_rnndn_xiph] [--ff_fftdn [0 - 97]] [--ff_tempo [0.5 - 2.0]] [--ff_gate]
                           [--ff_speechnorm] [--ff_loudnorm] [--ff_silence_suppress noise duration] [--ff_lowhighpass] [--ff_mdx_kim2]
                           [--mdx_chunk MDX_CHUNK] [--mdx_device MDX_DEVICE]
                           """;
        foreach (var i in commandsText.ReadAllLines())
        {
            Commands.Add(i);
        }

        IsReady = true;
        var str=extensionfeatureflag.GetFeatureFlag("WhisperSourceLanguages");

        // The flag value is base64 text holding a JSON object of key to display name. Without it,
        // SourceLanguages stays empty and the saved language is left as it is.
        if (str != null && str.IsNotEmptyItems())
        {
            var dict = str.FromBase64()!.FromJSONObject<Dictionary<string,string>>();
            if (dict.IsNotEmptyItems())
            {
                _dict_SourceLanguages = dict;
                SourceLanguages.AddRange(dict.Values);
                // Selects the display name of the saved key, or "Auto" when the key is missing or
                // its name is empty. The setter then maps the name back to its key, so an unknown
                // saved key becomes "Auto" in settings.
                SelectedSourceLanguage =
                    dict.TryGetValue(AppGlobalSettings.WhisperSourceLanguage).IfEmptyUse("Auto");
            }
        }
    }

    /// <summary>
    /// Shared by GenerateNowCommand, which adds and removes one entry per running file, and
    /// CancelCommand, which cancels all of them.
    /// </summary>
    readonly ConcurrentDictionary<string, CancellationTokenSource> cancelTokens = new();
    readonly ICustomEvent customEvent;
    readonly IMediaPlayerInstance mediaPlayerInstance;
    /// <summary>
    /// Must be assigned by the view before GuardAsync needs to show its dialog.
    /// </summary>
    public Func<XamlRoot> GetXamlRootCallback;
    string _item;
    Action _cancelResponseCallback;
}
