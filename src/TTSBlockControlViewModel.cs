/*
 * Turns text typed into a TTS block into a spoken WAV file and lets the user play, stop or
 * download it. Play and generate both call AskAsync, which returns JSON naming the audio file. The
 * code parses out the path and stores the file name and duration on the selected block. AskAsync
 * reuses any non-empty file whose name comes from a stable hash of the text and voice settings;
 * otherwise it synthesizes into that file. LoadAsync must run after SelectedItem is set: it hooks
 * the block's generate request to this view model and sends debug TCP messages through AskAsync on
 * the static Instance, with IsResponding reported as the busy flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Newtonsoft.Json;
using bosxixi.Toolkit14;

namespace WhisperUI;

public class TTSBlockControlViewModel : ViewModelBase
{
    /// <summary>
    /// Each constructor overwrites this, so the TCP handler registered in LoadAsync always talks to
    /// the most recently constructed view model.
    /// </summary>
    public static TTSBlockControlViewModel Instance = null;

    public XamlCommand<string> PlayCommand = null;
    public XamlCommand<string> PauseCommand = null;
    public SimpleCommand SendCommand = null;
    public SimpleCommand StopRespondingCommand = null;

    public INavigation Navigation { get; }
    public IWindowAccessor WindowAccessor { get; }

    public ObservableCollection<object> Messages = new();
    private string myVar;
    //用于请求获取xamlroot
    public Func<XamlRoot> GetXamlRootCallback;

    Action _cancelResponseCallback = null;

    private readonly ICustomEvent customEvent;

    readonly IMediaPlayerInstance mediaPlayerInstance;

    public TTSBlockControlViewModel(INavigation navigation, ICustomEvent customEvent, IWindowAccessor windowAccessor, IMediaPlayerInstance mediaPlayerInstance)
    {
        Instance = this;
        Navigation = navigation;
        this.customEvent = customEvent;
        WindowAccessor = windowAccessor;
        this.mediaPlayerInstance = mediaPlayerInstance;
        UseLocalDispather = true;

        InitCommands();
    }

    /// <summary>
    /// When non-empty, offered as the default name in the download save dialog.
    /// </summary>
    public string SuggestFile { get; set; }

    /// <summary>
    /// Reads the selected block's message, or an empty string when no block is selected; the setter
    /// writes only values that pass IsNotEmptyItems, so this property cannot clear the message.
    /// </summary>
    public string InputMessage
    { 
        get
        {
            return SelectedItem?.Message ?? string.Empty;
        }
        set
        {
            if (value.IsNotEmptyItems())
            {
                SelectedItem.Message = value;
            }
        }
    }

    /// <summary>
    /// Runs the same request as PlayCommand but without playback. The duration comes from the
    /// file's media info rather than from the player. It does nothing while another AskAsync is in
    /// flight.
    /// </summary>
    async Task GenerateAsync()
    {
        using var busy = MakeBusy();

        if (!string.IsNullOrEmpty(InputMessage) && !IsResponding)
        {
            var r = await AskAsync(InputMessage, false);

            if(r.IsNotEmptyItems())
            {
                // AskAsync returns JSON such as {"path":"...\\123.wav"}; the anonymous type is
                // only a shape for deserializing, so every field except path is ignored.
                var path = r?.FromJSONObject(new {  path = string.Empty })?.path;

                if(path.IsNotEmptyItems())
                {
                    var info = await CLIToolBox.OpenMediaInfoFileAsync(path);

                    var duration = info?.GetDuration();

                    // A lifted comparison: when media info or its duration is missing, duration is
                    // null, the test is false and the block is left unchanged.
                    if(duration > TimeSpan.Zero)
                    {
                        SelectedItem.ActiveFileName = path;
                        SelectedItem.Duration = duration.Value;
                        SelectedItem.RaisePropertyChanged(nameof(SelectedItem.Duration));
                        SelectedItem.RaisePropertyChanged(nameof(SelectedItem.ActiveFileName));
                    }
                }
            }
        }
    }

    void InitCommands()
    {
        // Stops the shared player outright; nothing here keeps a playback position to resume from.
        PauseCommand = new XamlCommand<string>(async _ =>
        {
            customEvent.TrackEvent(nameof(PauseCommand));
            using var busy = MakeBusy();
            mediaPlayerInstance.Stop();
        });

        PlayCommand = new XamlCommand<string>(async _ =>
        {
            customEvent.TrackEvent(nameof(PlayCommand));

            using var busy = MakeBusy();

            if (!string.IsNullOrEmpty(InputMessage) && !IsResponding)
            {
                var r = await AskAsync(InputMessage, false);

                if (r.IsNotEmptyItems())
                {
                    var path = r?.FromJSONObject(new { path = string.Empty })?.path;

                    if (path.IsNotEmptyItems())
                    {
                        // The block is updated only inside the player's duration callback, so
                        // ActiveFileName changes once the player reports a duration rather than as
                        // soon as the file is ready.
                        mediaPlayerInstance.Play(path, duration => 
                        {
                            SelectedItem.ActiveFileName = path;
                            SelectedItem.Duration = duration;
                            SelectedItem.RaisePropertyChanged(nameof(SelectedItem.Duration));
                            SelectedItem.RaisePropertyChanged(nameof(SelectedItem.ActiveFileName));
                        });
                    }
                }
            }
        });

        // Dispatches on the command's string form: "DownloadCommand" copies the current audio to a
        // location the user picks, and any other string is forwarded unchanged to the selected
        // block's RaiseMessage.
        SendCommand = new SimpleCommand(async cmd =>
        {
            using var op = customEvent.StartOp("ChatTTSPageViewModel_SendCommand");

            switch (cmd.ToString())
            {
                case "DownloadCommand":
                {
                    if (SelectedItem.ActiveFileName.IsNotEmptyItems())
                    {
                        FileSavePicker fileSavePicker = new()
                        {
                            SuggestedStartLocation = PickerLocationId.Downloads,
                        };

                        if(SuggestFile.IsNotEmptyItems())
                        {
                            fileSavePicker.SuggestedFileName = SuggestFile;
                        }

                        GlobalApp.Initialize(fileSavePicker);

                        // Only WAV is offered because the files AskAsync produces are always named
                        // with a .wav extension.
                        fileSavePicker.FileTypeChoices.Add("wav", new List<string> { ".wav" });

                        var saveFile = await fileSavePicker.PickSaveFileAsync();

                        if (saveFile != null)
                        {
                            // Loads the whole source file into memory and writes it to the chosen
                            // path, replacing any file already there.
                            await File.WriteAllBytesAsync(saveFile.Path, File.ReadAllBytes(SelectedItem.ActiveFileName));
                        }
                    }
                }    
                break;
                
                default:
                SelectedItem.RaiseMessage(cmd.ToString());
                break;
            }
        });

        StopRespondingCommand = new SimpleCommand(async _ =>
        {
            using var op = customEvent.StartOp("ChatTTSPageViewModel_StopRespondingCommand");

            // Null-conditional call: while no cancel callback has been assigned, this command only
            // records the operation.
            _cancelResponseCallback?.Invoke();
        });
    }

    /// <summary>
    /// The commands, InputMessage's setter and LoadAsync use this without a null check, so it must
    /// be assigned before LoadAsync runs.
    /// </summary>
    public TTSMessageBlock SelectedItem
    {
        get => _item;
        set => Set(ref _item, value);
    }
    TTSMessageBlock _item = null;
    
    /// <summary>
    /// Set true for the length of AskAsync; PlayCommand and GenerateAsync skip their request while
    /// it is true.
    /// </summary>
    public bool IsResponding
    {
        get => _isResponding;
        set => Set(ref _isResponding, value);
    }
    bool _isResponding = false;

    public bool IsReady
    {
        get => _isReady;
        set => Set(ref _isReady, value);
    }
    bool _isReady = false;

    /// <summary>
    /// A fresh GUID on every LoadAsync, passed to each Speak request as the session.
    /// </summary>
    public string SessionID { get; set; }

    bool chatInited = false;

    /// <summary>
    /// Static so that each LoadAsync, on any instance, can detach the handler added by the previous
    /// call before adding its own, which keeps exactly one subscription alive.
    /// </summary>
    static Action<string> _tcpHandler;

    public override async Task LoadAsync()
    {
        using var busy = MakeBusy();

        using var op = customEvent.StartOp("TTSBlockControlViewModel_LoadAsync");

        SessionID = Guid.NewGuid().ToString();

        // Lets the block trigger generation itself; the block then runs this view model's
        // GenerateAsync.
        SelectedItem.RequestGenerateAsync = this.GenerateAsync;

        this.RaisePropertyChanged(nameof(InputMessage));
        SelectedItem.RaisePropertyChanged(nameof(SelectedItem.Duration));
        SelectedItem.RaisePropertyChanged(nameof(SelectedItem.ActiveFileName));

        SxDebugLog.Log("TTS", "LoadAsync complete");

        // Start global TCP debug server and auto-reply to eval requests
        DebugTcpServer.StartGlobal();
        // Detaches the previous handler, if any, before attaching the new one below.
        DebugTcpServer.OnMessageReceived -= _tcpHandler;
        DebugTcpServer.OnMessageReceived += _tcpHandler = (msg) =>
        {
            // Handing the work to the thread pool lets the event handler return at once; the reply
            // is broadcast later as a "done" or "error" event.
            Task.Run(async () =>
            {
                SxDebugLog.Log("TCP", $"TTS request: {msg}");
                try
                {
                    var result = await Instance.AskAsync(msg, false);
                    // JsonConvert.ToString produces a quoted, escaped JSON string, so the result
                    // JSON is nested as a string value; a null result becomes the text "null" in
                    // quotes rather than a JSON null.
                    DebugTcpServer.Instance?.BroadcastEvent($"{{\"type\":\"done\",\"result\":{JsonConvert.ToString(result ?? "null")}}}");
                }
                catch (Exception ex)
                {
                    DebugTcpServer.Instance?.BroadcastEvent($"{{\"type\":\"error\",\"content\":{JsonConvert.ToString(ex.Message)}}}");
                }
            });
        };
        // The debug server sees 1 while a request is in flight and 0 otherwise.
        DebugTcpServer.GlobalIsBusy = () => IsResponding ? 1 : 0;
        SxDebugLog.Log("TTS", "Subscribed to global TCP debug server");
    }

    public IRelativeProgressBar RelativeProgress { get; set; }

    /// <summary>
    /// Chooses a voice reference and model, derives a cache file from the request, and returns a
    /// SpeakResult JSON string naming that file. The file is either already cached or newly
    /// produced by the FasterTTS view model or the native Jenny or XTTS engines. Returns null on a
    /// cache miss in check mode when IsFasterSpeechStudioApp is set, when synthesis produces no
    /// file, or when an exception occurs.
    /// </summary>
    public async Task<string> AskAsync(string prompt, bool check)
    {
        // Telemetry properties, extended during the call and sent when the disposable below runs.
        var dict = new Dictionary<string, string>()
        {
            ["Prompt"] = prompt,
            ["Check"] = check.ToString()
        };

        var sw = Stopwatch.StartNew();

        try
        {
            var cts = new CancellationTokenSource();

            // The using declaration disposes at the end of the try block, even when it throws, so
            // IsResponding is always cleared and the progress bar stopped before the catch runs.
            // RelativeProgress must be set before this call.
            using var d = new SafeDisposableAction(() =>
            {
                IsResponding = false;
                RelativeProgress.Stop();
                customEvent.TrackEvent("TTSAskAsync", dict);
            });

            IsResponding = true;

            RelativeProgress.Start();

            using var op = customEvent.StartOp("TTSBlockControlViewModel_AskAsync");

            customEvent.TrackEvent(string.Empty, dict);

            var sid = Guid.NewGuid().ToString();

            string clone = null;
            string voiceModelName = AppGlobalSettings.TTSVoiceModelName;

            string inputPrompt = prompt;
            bool alreadyJSON = false;
            // In the IsFasterSpeechStudioApp mode the prompt is sent as JSON {"prompt":...}, and
            // alreadyJSON tells TryCreateVoiceAsync not to wrap it again.
            if (AppGlobalSettings.IsFasterSpeechStudioApp)
            {
                voiceModelName = string.Empty;

                inputPrompt = JsonConvert.SerializeObject(new { prompt = prompt });
                alreadyJSON = true;

                string modelPath = null;
                if (AppGlobalSettings.TTSFastTTSItem.IsNotEmptyItems())
                {
                    //先读取当前模型目录下的voices.json
                    string gptDir = await GPTCommon.GetCurrentModelGPTPathAsync();
                    string jsonFilePath = System.IO.Path.Combine(gptDir, "voices.json");
                    // Every top-level property value in voices.json is parsed as a FastTTSItem,
                    // and the one whose key matches the setting is kept; a missing or malformed
                    // file throws into the outer catch, which leads to a null result.
                    var currentTTSItem = File.ReadAllText(jsonFilePath).FromJObject().Properties().Select(c => c.Value.ToString().FromJSONObject<FastTTSItem>()).ToArray().FirstOrDefault(c => c.key == AppGlobalSettings.TTSFastTTSItem);
                    if (currentTTSItem != null && currentTTSItem.num_speakers > 1 && currentTTSItem.speaker_id_map != null && currentTTSItem.speaker_id_map.Count > 0)
                    {
                        var speaker_id = 0;
                        // The speaker id is the last underscore-separated part of the speaker file
                        // name, for example "voice_en_3.wav" gives "3" and speaker_id 3, while
                        // "voice.wav" gives "voice", fails to parse and leaves 0.
                        var speakerSuffix = Path.GetFileNameWithoutExtension(AppGlobalSettings.TTSFastTTSItemSpeakerFilePath ?? string.Empty).Split('_').LastOrDefault();
                        if(speakerSuffix.IsNotEmptyItems() && int.TryParse(speakerSuffix, out var id))
                        {
                            speaker_id = id;
                        }
                        inputPrompt = JsonConvert.SerializeObject(new { prompt = prompt, speaker_id = speaker_id});
                        alreadyJSON = true;
                    }

                    // With no matching item the combined path is gptDir itself, which File.Exists
                    // reports false for a directory, so modelPath stays null.
                    var modelFullPath = System.IO.Path.Combine(gptDir, currentTTSItem?.FileName ?? string.Empty);
                    if(File.Exists(modelFullPath))
                    {
                        modelPath = modelFullPath;
                    }
                }
                clone = modelPath;
            }
            else 
            {
                // Uses the configured cloning file only when it exists on disk; otherwise the
                // bundled bella.wav in the app folder is used, or the
                // NativeResource.ttssamplebella value when that file is missing.
                var cloneStr = AppGlobalSettings.TTSVoiceCloningFilePath;

                if(cloneStr != null && cloneStr.IsNotEmptyItems() && File.Exists(cloneStr))
                {
                    clone = cloneStr;
                }

                if (clone.IsEmptyItems())
                {
                    // Use local bella.wav for voice cloning
                    string localBella = System.IO.Path.Combine(NativeResource.appxFolder, "bella.wav");
                    clone = File.Exists(localBella) ? localBella : NativeResource.ttssamplebella;
                    SxDebugLog.Log("TTS", $"Reference voice: {clone}");
                }
            }

            SxDebugLog.Log("TTS", $"Native DLL mode — no extraction needed");

            // Output goes to a "segments" subfolder of the chat page's current project, when there
            // is one; otherwise the system temp folder's "ttsapi" subfolder is used.
            var projectFolder = ChatTTSPageViewModel.Instance?.SelectedItem?.Folder;

            if (projectFolder.IsNotEmptyItems())
            {
                projectFolder = System.IO.Path.Combine(projectFolder, "segments");
            }

            dict["projectFolder"] = projectFolder;

            dict["BeforeSpeak"] = sw.Elapsed.TotalSeconds.ToString();

            var body = new Speak(inputPrompt, sid, SessionID, false,
                                    clone, 
                                    model: voiceModelName,
                                    emotion: AppGlobalSettings.TTSVoiceEmotion,
                                    speed: AppGlobalSettings.TTSVoiceSpeed,
                                    tempFolder: FileSystemService.TTSProjectsFolderModels,
                                    projectFolder: projectFolder,
                                    check: check,
                                    AppGlobalSettings.TTSVoiceSpokenLanguage,
                                    AppGlobalSettings.TTSForceCPU,
                                    AppGlobalSettings.TTSAccessToken);


            var folder = projectFolder.IfEmptyUse(Path.Combine(Path.GetTempPath(), "ttsapi"));

            // The cache key covers the text, reference voice, model, emotion, speed and language,
            // so changing any of them produces a new file name; the speaker id is included because
            // it is part of the JSON prompt text, while settings such as TTSForceCPU are not part
            // of the key.
            var name = $"{body.text}{body.clone}{body.model}{body.emotion}{body.speed}{body.lang}";

            var wavFileInfo = new FileInfo(Path.Combine(folder, $"{name.GetStringStableHashCode()}.wav"));

            if (!Directory.Exists(wavFileInfo.Directory.FullName))
            {
                Directory.CreateDirectory(wavFileInfo.Directory.FullName);
            }

            // A cached file counts only if it is non-empty and the request is not forced; this
            // lets check mode learn whether audio exists without synthesizing.
            if (wavFileInfo.Exists && wavFileInfo.Length > 0 && !body.force)
            {
                return new SpeakResult(wavFileInfo.FullName, string.Empty).ToJSONString(true, true);
            }

            if (AppGlobalSettings.IsFasterSpeechStudioApp)
            {
                // In check mode a cache miss returns null here instead of generating audio.
                if(check)
                {
                    return null;
                }

                var fsVM = IOC.Container.GetInstance<FasterTTSPageViewModel>();

                fsVM.PromptText = inputPrompt;
                fsVM.ModelPath = clone;

                var result = await fsVM.TryCreateVoiceAsync(alreadyJSON);

                if(result.IsNotEmptyItems())
                {
                    // The generated file is moved onto the cache path, replacing any stale or
                    // empty file, so the next identical request is a cache hit.
                    System.IO.File.Move(result, wavFileInfo.FullName, overwrite: true);

                    return new SpeakResult(wavFileInfo.FullName, string.Empty).ToJSONString(true, true);
                }
            }
            else
            {
                // Native XTTS/Jenny V2 inference (preferred if native DLL is available)
                bool nativeSuccess = false;
                try
                {
                    SxDebugLog.Log("TTS", $"Trying native path: model={voiceModelName}");

                    // A case-sensitive "jenny" match selects the Jenny engine, which uses no
                    // reference voice; every other name, including the empty one, goes to XTTS
                    // with the clone file and language.
                    if (voiceModelName.Contains("jenny"))
                    {
                        var loaded = await Task.Run(() => JennyTTSInterop.LoadModel());
                        if (loaded)
                        {
                            var ok = await Task.Run(() => JennyTTSInterop.Speak(
                                inputPrompt, wavFileInfo.FullName, (float)body.speed));
                            // Success requires both a true return value and the output file
                            // existing on disk.
                            if (ok && File.Exists(wavFileInfo.FullName))
                            {
                                SxDebugLog.Log("TTS", "Native Jenny TTS SUCCESS");
                                nativeSuccess = true;
                            }
                        }
                    }
                    else
                    {
                        // Default: XTTS v2 for any other model or unknown model name
                        SxDebugLog.Log("TTS", $"Unknown model '{voiceModelName}' — defaulting to XTTS v2");
                        var loaded = await Task.Run(() => XTTSInterop.LoadModel());
                        if (loaded)
                        {
                            var ok = await Task.Run(() => XTTSInterop.Speak(
                                inputPrompt, clone, body.lang, wavFileInfo.FullName, (float)body.speed));
                            if (ok && File.Exists(wavFileInfo.FullName))
                            {
                                SxDebugLog.Log("TTS", "Native XTTS v2 TTS SUCCESS (default)");
                                nativeSuccess = true;
                            }
                        }
                    }
                }
                catch (Exception ex) { SxDebugLog.Log("TTS", $"Native path failed: {ex.GetType().Name}: {ex.Message}"); }

                // Exceptions from the native engines are logged and swallowed above, so a failure
                // falls through to the logging below and then to the final null return.
                if (nativeSuccess)
                {
                    return new SpeakResult(wavFileInfo.FullName, string.Empty).ToJSONString(true, true);
                }

                SxDebugLog.Log("TTS", "Native TTS failed — no output produced");
            }
        }
        catch (Exception ex)
        {
            // Disposal has already run by the time this handler executes, so IsResponding and the
            // progress bar are already reset.
            dict["After7zip"] = ex.Message;
            customEvent.TrackError(ex);

            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        // Callers treat null as "no audio": their IsNotEmptyItems checks skip any further work.
        return null;
    }
}
