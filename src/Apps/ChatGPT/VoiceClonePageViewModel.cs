/*
 * Converts one recording into the voice of another through native FreeVC calls. The user picks an
 * original file and a reference file. GenerateNowCommand trims the reference to the
 * StartTime–EndTime window, converts the original to PCM wav and passes both to AskAsync, keeping
 * the produced file in OutputReferenceAudioPath. PlaybackCommand opens any of the three files, and
 * ExportCommand copies the output either into the TTS folder or to a path the user chooses,
 * depending on UseRemoteServer. LoadAsync also subscribes to a global debug TCP server so that
 * text messages can trigger AskAsync, with the result broadcast back as JSON.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Windows.Storage;
using bosxixi.Toolkit14;


namespace WhisperUI.Apps.ChatGPT
{
    public class VoiceClonePageViewModel : ViewModelBase
    {
        public static VoiceClonePageViewModel Instance;
        /// <summary>
        /// Static so that LoadAsync can unsubscribe the handler added by an earlier load, even one
        /// from an earlier instance, before adding a new one; handlers therefore do not stack up.
        /// </summary>
        static Action<string> _tcpHandler;
        public SimpleCommand PickLocalFileCommand;
        public SimpleCommand ExportCommand;
        public SimpleCommand PlaybackCommand;
        public SimpleCommand GenerateNowCommand;
        public SimpleCommand SendCommand;
        /// <summary>
        /// StartTime and EndTime are passed unchanged as the trim bounds for the reference audio in
        /// TryCreateVoiceAsync.
        /// </summary>
        public string StartTime { get; set; } = "00:00:00";
        public string EndTime { get; set; } = "00:00:20";
        public Func<string> GetTextCallback;
        public Action<string> SetTextCallback;
        string myVar;
        /// <summary>
        /// GuardAsync invokes this callback without a null check, so it must be set before generate
        /// or export runs.
        /// </summary>
        public Func<XamlRoot> GetXamlRootCallback;
        readonly ICustomEvent customEvent;
        readonly IMediaPlayerInstance mediaPlayerInstance;
        string _item;
        string _itemReferenceAudio;
        string _itemOutputReferenceAudioPath;
        bool _isResponding;
        bool _isReady;
        public IRelativeProgressBar RelativeProgress { get; set; }
        public INavigation Navigation { get; }
        public IWindowAccessor WindowAccessor { get; }
        public ObservableCollection<object> Templates = new ObservableCollection<object>();
        public VoiceClonePageViewModel(INavigation navigation,
                ICustomEvent customEvent,
                IWindowAccessor windowAccessor,
                IMediaPlayerInstance mediaPlayerInstance
            )
        {
            Instance = this;
            this.Navigation = navigation;
            this.customEvent = customEvent;
            this.WindowAccessor = windowAccessor;
            this.mediaPlayerInstance = mediaPlayerInstance;

            UseLocalDispather = true;
            InitCommands();
        }

        public string SuggestFile { get; set; }

        /// <summary>
        /// Returns the chosen file's path, or null when the picker is dismissed. The start folder
        /// is Downloads on iOS builds and the Videos library otherwise, and the "*" filter accepts
        /// any file type.
        /// </summary>
        private async Task<string> PickFileToUseAsync()
        {
            var fileOpenPicker = new Windows.Storage.Pickers.FileOpenPicker
            {
                ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail,
                SuggestedStartLocation = AppGlobalSettings.IsIOSApp ? Windows.Storage.Pickers.PickerLocationId.Downloads : Windows.Storage.Pickers.PickerLocationId.VideosLibrary,
            };

            // Add support for many files formats
            fileOpenPicker.FileTypeFilter.Add("*");

            // Initialize the file picker with the window handle (HWND).
            GlobalApp.Initialize(fileOpenPicker);

            var file = await fileOpenPicker.PickSingleFileAsync();
            if (file != null)
            {
                return file.Path;
            }
            return null;
        }

        private void InitCommands()
        {
            PlaybackCommand = new SimpleCommand(async param =>
            {
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_PlaybackCommand");
                try
                {
                    using var _ = MakeBusy();

                    // The parameter string selects which file to open; a null or unknown
                    // parameter, or an empty path, opens nothing.
                    if (param?.ToString() == "Original" && OriginalAudioPath.IsNotEmptyItems())
                    {
                        await GlobalApp.OpenFileAsync(OriginalAudioPath);
                    }

                    if (param?.ToString() == "Reference" && ReferenceAudioPath.IsNotEmptyItems())
                    {
                        await GlobalApp.OpenFileAsync(ReferenceAudioPath);
                    }

                    if (param?.ToString() == "Output" && OutputReferenceAudioPath.IsNotEmptyItems())
                    {
                        await GlobalApp.OpenFileAsync(OutputReferenceAudioPath);
                    }

                }
                finally
                {
                }
            });

            ExportCommand = new SimpleCommand(async param =>
            {
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_ExportCommand");
                try
                {
                    // The guard runs before the busy scope here, so its dialog appears while the
                    // page is not busy; GenerateNowCommand enters its busy scope first.
                    if (await GuardAsync() == false)
                    {
                        return;
                    }

                    using var _ = MakeBusy();

                    // In remote mode the output is copied into FileSystemService.TTSRootFolder
                    // under its own file name, overwriting any file there, and no picker is shown.
                    if (UseRemoteServer)
                    {
                        System.IO.File.Copy(OutputReferenceAudioPath, System.IO.Path.Combine(FileSystemService.TTSRootFolder, System.IO.Path.GetFileName(OutputReferenceAudioPath)), true);
                        return;
                    }

                    if (OutputReferenceAudioPath.IsNotEmptyItems())
                    {
                        var savePicker = new Windows.Storage.Pickers.FileSavePicker();
                        savePicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.MusicLibrary;
                        savePicker.SuggestedFileName = new System.IO.FileInfo(OutputReferenceAudioPath).Name;

                        // Initialize the file picker with the window handle (HWND).
                        GlobalApp.Initialize(savePicker);

                        savePicker.FileTypeChoices.Add("wav", new List<string>() { ".wav" });
                        var file = await savePicker.PickSaveFileAsync();
                        if (file != null)
                        {
                            // The whole output file is read into memory and written to the chosen
                            // path; the picker offers only .wav and suggests the output's own file
                            // name.
                            await System.IO.File.WriteAllBytesAsync(file.Path, System.IO.File.ReadAllBytes(OutputReferenceAudioPath));
                        }
                    }

                }
                finally
                {

                }
            });

            PickLocalFileCommand = new SimpleCommand(async param =>
            {
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_PickLocalFileCommand");
                try
                {
                    using var _ = MakeBusy();
                    // A dismissed picker returns null, which leaves both paths unchanged.
                    var str = await PickFileToUseAsync();
                    if (str.IsNotEmptyItems())
                    {
                        if (param?.ToString() == "Original")
                        {
                            OriginalAudioPath = str;
                        }
                        if (param?.ToString() == "Reference")
                        {
                            ReferenceAudioPath = str;
                        }
                    }
                }
                finally
                {

                }
            });

            GenerateNowCommand = new SimpleCommand(async _ =>
            {
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_GenerateNowCommand");
                try
                {
                    using var ___ = MakeBusy();

                    if (await GuardAsync() == false)
                    {
                        return;
                    }

                    try
                    {
                        // Null when no reference is set or trimming yields nothing; AskAsync then
                        // falls back to ReferenceAudioPath and then to the source itself.
                        var trimmedReference = await TryCreateVoiceAsync();
                        var dict = new Dictionary<string, string>()
                        {
                            ["OriginalAudioPath"] = OriginalAudioPath,
                            ["ReferenceAudioPath"] = ReferenceAudioPath,
                            ["SessionID"] = SessionID
                        };

                        // Disposed at the end of this try block on success or exception: it stops
                        // the progress bar, clears IsResponding and logs the input paths with the
                        // session id. If TryCreateVoiceAsync throws first, this scope is never
                        // created.
                        using var progressScope = new SafeDisposableAction(() =>
                        {
                            IsResponding = false;
                            RelativeProgress.Stop();
                            customEvent.TrackEvent("VoiceMakerCreateVoice", dict);

                        });
                        // RelativeProgress is used without a null check, so it must be assigned
                        // before this command runs.
                        RelativeProgress.Start();


                        // The original is converted to PCM wav before inference; a failed
                        // conversion passes null on to AskAsync.
                        var converted = await TryConvertToWavAsync(OriginalAudioPath);
                        var outputPath = await AskAsync(converted, trimmedReference);

                        if (outputPath.IsNotEmptyItems())
                        {
                            if (UseRemoteServer)
                            {
                                // In remote mode the returned string is decoded as base64 audio
                                // and written to a temp wav, and outputPath is replaced by that
                                // file's path.
                                var bytes = outputPath.FromBase64ToBytes();
                                var _path = SystemExtension.GetTmpFileWithExtension("wav");
                                System.IO.File.WriteAllBytes(_path, bytes);
                                outputPath = _path;
                            }

                            // The output property changes only when the file exists, so a failed
                            // run keeps the previous output.
                            if (outputPath.IsNotEmptyItems() && System.IO.File.Exists(outputPath))
                            {
                                OutputReferenceAudioPath = outputPath;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        customEvent.TrackError(err);
                    }
                    finally
                    {

                    }

                }
                finally
                {

                }
            });

            SendCommand = new SimpleCommand(async _ =>
            {
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_SendCommand");
                try
                {
                }
                finally
                {

                }
            });
        }
        /// <summary>
        /// Returns false and shows a translated dialog when the original path is empty or the file
        /// is missing; the reference file is not checked.
        /// </summary>
        private async Task<bool> GuardAsync()
        {
            if (OriginalAudioPath.IsEmptyItems() || System.IO.File.Exists(OriginalAudioPath) == false)
            {
                await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback(),
                        Extension.Translate("LocoTTS_AudioSource"),
                        Extension.Translate("LocoTTS_AudioSourceDesc")
                    );
                return false;
            }
            return true;
        }

        public string OriginalAudioPath
        {
            get { return _item; }
            set { Set(ref _item, value); }
        }

        public string ReferenceAudioPath
        {
            get { return _itemReferenceAudio; }
            set { Set(ref _itemReferenceAudio, value); }
        }

        public string OutputReferenceAudioPath
        {
            get { return _itemOutputReferenceAudioPath; }
            set { Set(ref _itemOutputReferenceAudioPath, value); }
        }
        public bool IsResponding
        {
            get { return _isResponding; }
            set { Set(ref _isResponding, value); }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { Set(ref _isReady, value); }
        }

        public string SessionID { get; set; }

        /// <summary>
        /// Needs a reference path and both trim times to be non-empty. It writes the trimmed PCM
        /// copy to a new temp wav, for example the 00:00:00 to 00:00:20 window with the defaults,
        /// and returns the converter's result, or null when that result is empty.
        /// </summary>
        public async Task<string> TryCreateVoiceAsync()
        {
            if (ReferenceAudioPath.IsNotEmptyItems() && StartTime.IsNotEmptyItems() && EndTime.IsNotEmptyItems())
            {
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_TryCreateVoiceAsync");
                try
                {
                    var newFileName = Guid.NewGuid().ToString();

                    var outputPath = SystemExtension.GetTmpFileWithExtension("wav");

                    var result = await CLIToolBox.ConverToPCMAsync(
                        ReferenceAudioPath,
                        outputPath,
                        beginTrim: StartTime,
                        endTrim: EndTime);

                    if (result.IsNotEmptyItems())
                    {
                        return result;
                    }
                }
                finally
                {
                }
            }
            return default;
        }
        public override async Task LoadAsync()
        {
            using (MakeBusy())
            {
                // Each load starts a new session id, which GenerateNowCommand attaches to its
                // telemetry event.
                using var __ = customEvent.StartOp("VoiceClonePageViewModel_LoadAsync");
                try
                {
                    SessionID = Guid.NewGuid().ToString();
                    IsReady = true;
                    SxDebugLog.Log("VoiceClone", "LoadAsync complete, IsReady=true");
                    // Start TCP server for API access
                    DebugTcpServer.StartGlobal();
                    // Removing a null handler on the first load does nothing, so this is safe
                    // before any subscription exists.
                    DebugTcpServer.OnMessageReceived -= _tcpHandler;
                    // The handler hands its work to Task.Run, so the TCP callback returns at once
                    // while the conversion runs in the background.
                    DebugTcpServer.OnMessageReceived += _tcpHandler = (msg) => Task.Run(async () =>
                    {
                        try
                        {
                            SxDebugLog.Log("TCP", $"VoiceClone request: msg={msg}");
                            string src = msg;
                            string target = this.ReferenceAudioPath;
                            // "a.wav|b.wav" gives source a.wav and target b.wav. Without a pipe
                            // the whole message is the source and the current reference is kept.
                            // Any parts after the second are ignored.
                            if (msg.Contains("|"))
                            {
                                var parts = msg.Split('|');
                                src = parts[0].Trim();
                                target = parts[1].Trim();
                            }
                            // AskAsync is called without a reference argument, so it reads
                            // ReferenceAudioPath; the property is swapped to the target for the
                            // call and then restored. AskAsync catches its own exceptions, so the
                            // restore also runs after a failed conversion.
                            string origLoad = this.ReferenceAudioPath;
                            try { this.ReferenceAudioPath = target; } catch { }
                            // The source is passed to AskAsync as given, without the wav
                            // conversion that GenerateNowCommand applies.
                            string result = await AskAsync(src);
                            try { this.ReferenceAudioPath = origLoad; } catch { }
                            // A null result is sent as the JSON string "null", not as a JSON null.
                            DebugTcpServer.Instance?.BroadcastEvent("{\"type\":\"done\",\"result\":" + JsonSerializer.Serialize(result ?? "null") + "}");
                        }
                        catch (Exception err)
                        {
                            DebugTcpServer.Instance?.BroadcastEvent("{\"type\":\"error\",\"content\":" + JsonSerializer.Serialize(err.Message) + "}");
                        }
                    });
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Returns the path of a new temp wav on success, or null on any failure. The target voice
        /// is referenceVoice if given, else ReferenceAudioPath, else the source itself, which
        /// yields a conversion into the source's own voice.
        /// </summary>
        public async Task<string> AskAsync(string convertedOriginalVoice, string referenceVoice = null)
        {
            string upscaledWithAudio = SystemExtension.GetTmpFileWithExtension("wav");

            string targetVoice = referenceVoice ?? this.ReferenceAudioPath;
            if (string.IsNullOrEmpty(targetVoice))
            {
                targetVoice = convertedOriginalVoice;
            }

            SxDebugLog.Log("VoiceClone", $"AskAsync: source={convertedOriginalVoice} target={targetVoice} output={upscaledWithAudio}");

            try
            {
                // Phase 1: Load the FreeVC model (blocking, run on background thread)
                SxDebugLog.Log("VoiceClone", "AskAsync: loading FreeVC model...");
                // LoadModel blocks, so it runs on the thread pool; it is called again on every
                // AskAsync call.
                var modelLoaded = await Task.Run(() => FreeVCInterop.LoadModel());
                SxDebugLog.Log("VoiceClone", $"AskAsync: model loaded={modelLoaded}");

                if (modelLoaded)
                {
                    // Phase 2: Run native FreeVC inference (blocking, run on background thread)
                    SxDebugLog.Log("VoiceClone", "AskAsync: calling Convert...");
                    var converted = await Task.Run(() => FreeVCInterop.Convert(
                        convertedOriginalVoice,
                        targetVoice,
                        upscaledWithAudio));
                    SxDebugLog.Log("VoiceClone", $"AskAsync: convert ok={converted} exists={System.IO.File.Exists(upscaledWithAudio)}");

                    // Success needs both a true result from Convert and the output file on disk;
                    // anything else, including an exception, is logged and returns null.
                    if (converted && System.IO.File.Exists(upscaledWithAudio))
                    {
                        SxDebugLog.Log("VoiceClone", "AskAsync: SUCCESS — native voice conversion");
                        return upscaledWithAudio;
                    }
                }

                SxDebugLog.Log("VoiceClone", "AskAsync: FAILED — native path did not produce output");
                return null;
            }
            catch (Exception ex)
            {
                SxDebugLog.Log("VoiceClone", $"AskAsync EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Unlike TryCreateVoiceAsync this converts the whole file with no trim, and returns null
        /// when the converter's result is empty.
        /// </summary>
        public async Task<string> TryConvertToWavAsync(string path)
        {
            var outputPath = SystemExtension.GetTmpFileWithExtension("wav");
            var result = await CLIToolBox.ConverToPCMAsync(path, outputPath);
            if (result.IsNotEmptyItems())
            {
                return result;
            }

            return default;
        }

        /// <summary>
        /// UseRemoteServer is true only on the Skia macOS build. It switches export to a plain copy
        /// into the TTS folder and makes GenerateNowCommand decode the AskAsync output as base64.
        /// </summary>
        bool UseRemoteServer => AppGlobalSettings.IsSkiaMacOSApp;
    }
}
