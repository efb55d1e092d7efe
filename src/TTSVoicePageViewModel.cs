/*
 * Backs a voice-cloning page: it lists the .wav samples in the voice-clone folder, keeps the
 * chosen sample's path in AppGlobalSettings.TTSVoiceCloningFilePath, and converts a user-picked
 * audio file toward that voice. LoadAsync rebuilds Messages from disk and reselects the item whose
 * path matches the stored setting. The SelectedItem setter writes that setting, or clears it when
 * the file is missing. PickFileCloneCommand chains a file picker, TryConvertToWavAsync, AskAsync
 * and a save picker; AskAsync hands back a JSON string whose path field names the converted temp
 * wav, or null on failure.
 */
using bosxixi.Toolkit14;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using WhisperUI;
using Whisper.net.LibraryLoader;
using static System.Net.Mime.MediaTypeNames;
namespace WhisperUI
{
    public class TTSVoicePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned by every constructor call, so it refers to the most recently built instance.
        /// </summary>
        public static TTSVoicePageViewModel Instance;
        /// <summary>
        /// Filled by LoadAsync with one item per .wav file in the voice-clone folder, and replaced
        /// as a whole on each load.
        /// </summary>
        public ObservableCollection<TTSVoiceCloneViewModel> Messages = new();
        public ObservableCollection<object> Templates = new();
        public SimpleCommand ClearSelectionCommand;
        public SimpleCommand SendCommand;
        public SimpleCommand PickFileCloneCommand;
        public SimpleCommand CreateVoiceCloneCommand;

        public Func<string> GetTextCallback;
        public Action<string> SetTextCallback;
        string myVar;
        /// <summary>
        /// Must be assigned by the view before CreateVoiceCloneCommand runs or a delete is clicked,
        /// since both invoke it directly to host their dialogs.
        /// </summary>
        public Func<Microsoft.UI.Xaml.XamlRoot> GetXamlRootCallback;

        readonly ICustomEvent customEvent;

        public INavigation Navigation { get; }

        public IWindowAccessor WindowAccessor { get; }
        readonly IMediaPlayerInstance mediaPlayerInstance;

        public TTSVoicePageViewModel(INavigation navigation, ICustomEvent customEvent, IWindowAccessor windowAccessor, IMediaPlayerInstance mediaPlayerInstance)
        {
            Instance = this;
            Navigation = navigation;
            this.customEvent = customEvent;
            this.WindowAccessor = windowAccessor;
            this.mediaPlayerInstance = mediaPlayerInstance;
            UseLocalDispather = true;
            InitCommands();
        }
        public string SuggestFile
        {
            get;set;
        }
        void InitCommands()
        {
            // Flow: pick any file, convert it to PCM wav, run voice conversion toward the selected
            // sample, then let the user save the result as .wav.
            PickFileCloneCommand = new SimpleCommand(async _ =>
            {
                using (MakeBusy())
                {
                    using (customEvent.StartOp(nameof(TTSVoicePageViewModel) + "_" + nameof(PickFileCloneCommand)))
                    {
                        // Nothing happens without a selection, because AskAsync reads
                        // SelectedItem.Path as the target voice.
                        if (SelectedItem != null)
                        {
                            var pickerx = new Windows.Storage.Pickers.FileOpenPicker()
                            {
                                ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail,
                                SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.VideosLibrary,
                                FileTypeFilter = { "*" }
                            };
                            GlobalApp.Initialize(pickerx);
                            StorageFile file = await pickerx.PickSingleFileAsync();
                            if(file != null)
                            {
                                // The picked file is first converted into a new temp wav, and the
                                // result is null when conversion yields an empty path.
                                var path = await TryConvertToWavAsync(file.Path);
                                var resp = await AskAsync(path);
                                // AskAsync returns null on any failure, so only a non-empty
                                // response reaches the save step.
                                if(resp.IsNotEmptyItems())
                                {
                                    // Reads back the path field of the JSON that AskAsync builds,
                                    // for example {"path":"<temp>.wav","platform":"","form":""}.
                                    string path2 = resp?.FromJSONObject(new { path = string.Empty }).path;

                                    var pickerSave = new Windows.Storage.Pickers.FileSavePicker()
                                    {
                                        SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.MusicLibrary,
                                        SuggestedFileName = new FileInfo(path2).Name
                                    };
                                    GlobalApp.Initialize(pickerSave);
                                    pickerSave.FileTypeChoices.Add("wav", new List<string>() { ".wav" });

                                    StorageFile fileSave = await pickerSave.PickSaveFileAsync();
                                    if (fileSave != null)
                                    {
                                        // Copies the converted bytes from the temp file to the
                                        // location the user chose.
                                        await File.WriteAllBytesAsync(fileSave.Path, File.ReadAllBytes(path2));
                                    }
                                }


                            }
                        }

                    }

                }
            });
            // Clearing the selection also empties the stored clone path through the SelectedItem
            // setter.
            ClearSelectionCommand = new SimpleCommand(async _ =>
            {
                using (customEvent.StartOp(nameof(TTSVoicePageViewModel) + "_" + nameof(ClearSelectionCommand)))
                {
                    SelectedItem = null;
                }
            });
            CreateVoiceCloneCommand= new SimpleCommand(async _ =>
            {
                using (customEvent.StartOp(nameof(TTSVoicePageViewModel) + "_" + nameof(CreateVoiceCloneCommand)))
                {
                    TTSCreateVoiceControl picker = new TTSCreateVoiceControl();
                    // Shows the upload control in a dialog; its confirm button creates the voice
                    // and then reloads, so the new sample appears in Messages.
                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback.Invoke(), Extension.Translate("LocoTTS_UploadAudioSample"), picker, new WinUI3Helper.DialogButtonAction(Extension.Translate("LocoTTS_CreateClone"), new Action(async () =>
                    {
                        await picker.VM.TryCreateVoiceAsync();
                            await this.LoadAsync();
                    })),null, null);
                }
            });
            SendCommand = new SimpleCommand(async _ =>
            {
                using (customEvent.StartOp(nameof(TTSVoicePageViewModel) + "_" + nameof(SendCommand)))
                {
                }
                return;
            });
           
        }

        TTSVoiceCloneViewModel _item;
        public TTSVoiceCloneViewModel SelectedItem
        {
            get => _item;
            set
            {
                // The stored setting keeps a path only when the item's path is non-empty and the
                // file exists; a null item or a deleted file stores an empty string instead.
                Set(ref _item, value);
                var x = value?.Path;
                if (x != null && x.IsNotEmptyItems())
                {
                    if (File.Exists(x))
                    {
                        AppGlobalSettings.TTSVoiceCloningFilePath = x;
                        return;
                    }
                }

                AppGlobalSettings.TTSVoiceCloningFilePath = string.Empty;
            }
        }
        bool _isResponding;
        public bool IsResponding { get => _isResponding; set => Set(ref _isResponding, value); }
        bool _isReady;
        public bool IsReady { get => _isReady; set => Set(ref _isReady, value); }
        public string SessionID { get; set; }
        public override async Task LoadAsync()
        {
            using (MakeBusy())
            {
                using (customEvent.StartOp(nameof(TTSVoicePageViewModel) + "_" + nameof(LoadAsync)))
                {
                    // Each load starts a new session id.
                    SessionID = Guid.NewGuid().ToString();
                    IsReady = true;
                    // Scanning happens only when the clone folder setting is non-empty; otherwise
                    // Messages keeps its current items.
                    if (FileSystemService.TTSProjectsFolderVoiceClone.IsNotEmptyItems())
                    {
                        List<TTSVoiceCloneViewModel> list = new();
                        // Each .wav becomes one item named without its extension, so "sample.wav"
                        // shows as "sample".
                        foreach (var item in Directory.GetFiles(FileSystemService.TTSProjectsFolderVoiceClone, "*.wav"))
                        {
                            // Per-file try, so a file that fails to load is skipped while the
                            // others still appear.
                            try
                            {
                                var f = new FileInfo(item);
                                string n = Path.GetFileNameWithoutExtension(item);
                                var itemvv = new TTSVoiceCloneViewModel() { Name = n, Folder = f.Directory.FullName, Path = f.FullName };
                                // The handler captures this iteration's file path and item; after
                                // confirmation it deletes the file and removes that item from
                                // Messages.
                                itemvv.DeleteClicked += new EventHandler(async (a, b) =>
                                {
                                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback.Invoke(), Extension.Translate("TTS_VoiceCloneDeleteTitle"), Extension.Translate("TTS_VoiceCloneDeleteDescription"), new WinUI3Helper.DialogButtonAction(Extension.Translate("CONFIRM_REMOVE_Confirm"), new Action(() =>
                                    {
                                        File.Delete(item);
                                        if (Messages.Contains(itemvv))
                                        {
                                            Messages.Remove(itemvv);
                                        }

                                    })), null, null);
                                });
                                // Clicking an item plays its sample file through the shared media
                                // player.
                                itemvv.Clicked += new EventHandler((a, b) =>
                                {
                                    mediaPlayerInstance.Play(item, null);
                                });
                                list.Add(itemvv);
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        // Items are replaced only after the whole scan, so Messages mirrors the
                        // folder's current .wav files.
                        Messages.Clear();
                        Messages.AddRangeEX(list);
                        
                        // Restores the earlier choice by matching the stored path; assigning
                        // through the setter checks again that the file still exists.
                        var def = Messages.FirstOrDefault(c => c.Path == AppGlobalSettings.TTSVoiceCloningFilePath);
                        if (def != null)
                        {
                            SelectedItem = def;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The prompt argument is the source audio path. IsResponding stays true until the finally
        /// block, and the FreeVC model is loaded before converting the source toward the target
        /// voice into a new temp wav.
        /// </summary>
        public async Task<string> AskAsync(string prompt)
        {
            IsResponding = true;

            var cts = new CancellationTokenSource();
            try
            {
                var appID = Guid.NewGuid().ToString();
                var voiceClone = AppGlobalSettings.TTSVoiceCloningFilePath;
                if (voiceClone != null && voiceClone.IsNotEmptyItems())
                {
                    File.Exists(voiceClone);
                }

                SxDebugLog.Log("TTSVoice", $"AskAsync: source={prompt} target={SelectedItem.Path}");
                {
                    // A new temp file for each call, so outputs from earlier conversions are not
                    // overwritten.
                    string outputWav = SystemExtension.GetTmpFileWithExtension("wav");

                    // Determine target voice: use selected clone if available, otherwise source voice
                    string targetVoice = SelectedItem.Path;
                    if (string.IsNullOrEmpty(targetVoice))
                        targetVoice = prompt; // self-conversion fallback

                    try
                    {
                        // Task.Run runs the native load and conversion on the thread pool instead
                        // of the caller's thread.
                        var loaded = await Task.Run(() => FreeVCInterop.LoadModel());
                        SxDebugLog.Log("TTSVoice", $"FreeVC loaded={loaded}");
                        if (loaded)
                        {
                            var ok = await Task.Run(() => FreeVCInterop.Convert(prompt, targetVoice, outputWav));
                            SxDebugLog.Log("TTSVoice", $"FreeVC convert ok={ok} exists={File.Exists(outputWav)}");
                            // Success needs both the true result and an output file on disk;
                            // otherwise the method falls through to the failure log.
                            if (ok && File.Exists(outputWav))
                            {
                                SxDebugLog.Log("TTSVoice", "SUCCESS — native voice conversion");
                                return new { path = outputWav, platform = "", form = "" }.ToJSONString(true);
                            }
                        }
                        SxDebugLog.Log("TTSVoice", "FAILED — native path did not produce output");
                    }
                    catch (Exception ex)
                    {
                        SxDebugLog.Log("TTSVoice", $"EXCEPTION: {ex.GetType().Name}: {ex.Message}");
                    }
                }
            }
            catch (Exception e)
            {
                // Errors outside the inner conversion block are reported through customEvent
                // rather than only logged.
                customEvent.TrackError(e);
            }
            finally
            {
                // Runs on every exit path, including the successful return, and resets the flag on
                // the UI thread.
                IOC.RunAtUI(() => { IsResponding = false; });
            }
            // Reached when the model did not load, the conversion failed or threw, or an outer
            // error was caught.
            return null;
        }


        /// <summary>
        /// Converts any input to PCM wav in a new temp file, returning the converted path or null
        /// when the tool gives an empty result.
        /// </summary>
        public async Task<string> TryConvertToWavAsync(string path)
        {
            string outPath = SystemExtension.GetTmpFileWithExtension("wav");
            var pathc = await CLIToolBox.ConverToPCMAsync(path, outPath, null, null, null);
            if (pathc.IsNotEmptyItems())
            {
                return pathc;
            }

            return null;
        }
    }
}
