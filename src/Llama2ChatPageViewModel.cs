/*
 * Drives a chat page. It keeps the message list, attached files and photos, and exposes XAML
 * commands for sending, recording, copying, removing and resetting. LoadAsync must run first: it
 * creates a session id, picks speech and transcription clients, starts the local inference HTTP
 * server once per process along with optional hotkey and agent servers, and fills the page
 * templates. PromptMessage routes each prompt by app mode: it posts the whole history to a remote
 * service, hands it to the agent server through AskClaudeAsync, or streams it through AskAsync
 * over a SignalR hub, then swaps the streaming placeholder for the final text. Sending, recording
 * and stopping share _currentMessageCancellationSource and IsResponding, so a new prompt or
 * recording cancels pending generation and speech. SpeakTextMessageAsync reads replies aloud piece
 * by piece.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Apps.ChatGPT;
using Apps.ChatGPT.Services;
using bosxixi.LorroVex.Core;
using bosxixi.Toolkit14;
using CliWrap;
using Humanizer;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.UI.Xaml;
using Newtonsoft.Json.Linq;
using LorroVex.Core;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinUIEx;

namespace WhisperUI;

public partial class Llama2ChatPageViewModel : ViewModelBase
{
    /// <summary>
    /// Argument passed with OnMessageReceived each time AddToMessage appends a message.
    /// </summary>
    public const string MessageAdded = nameof(MessageAdded);

    private const string LUNUECE_GETALL = "[COMMAND_GETALL]";

    /// <summary>
    /// Raised by AddToMessage after every append, with MessageAdded as the argument.
    /// </summary>
    public event EventHandler<string> OnMessageReceived;

    public XamlCommand<string> OpenSelectedCommand;

    private bool chatInited = false;

    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed view model.
    /// </summary>
    public static Llama2ChatPageViewModel Instance;

    public ICustomEvent CustomEvent => customEvent;

    public INavigation Navigation { get; }

    public ObservableCollection<DocumentFileViewModel> SelectedFiles = new ObservableCollection<DocumentFileViewModel>();

    public ObservableCollection<MessageItem> Messages = new ObservableCollection<MessageItem>();

    public ObservableCollection<object> Templates = new ObservableCollection<object>();

    public ObservableCollection<string> Photos = new ObservableCollection<string>();

    public ObservableCollection<DocumentFileViewModel> Files = new ObservableCollection<DocumentFileViewModel>();

    public XamlCommand<string> CloseCommand;

    public XamlCommand<string> ResetCommand;

    public XamlCommand<string> SendCommand;

    public XamlCommand<string> RecordCommand;

    public XamlCommand<string> StopRespondingCommand;

    public Func<string> GetTextCallback;

    public Action<string> SetTextCallback;

    public IWindowAccessor WindowAccessor { get; }

    public string SuggestFile { get; set; }

    /// <summary>
    /// True while no photo is attached; CloseCommand's predicate allows it to run only when this is
    /// false.
    /// </summary>
    public bool CanDropPhotos => Photos.IsEmptyItems();

    /// <summary>
    /// Backing field of InputMessage; the recording callback writes it directly, which skips the
    /// setter's Enter handling.
    /// </summary>
    private string myVar;

    /// <summary>
    /// Supplies the XamlRoot for dialogs. LoadAsync, the recording error path and PromptMessage's
    /// error path invoke it without a null check, so the view must set it before those run.
    /// </summary>
    public Func<XamlRoot> GetXamlRootCallback;

    /// <summary>
    /// Receives the freshly cleared Messages collection during LoadAsync, so the view can reset
    /// what it shows.
    /// </summary>
    public Action<ObservableCollection<MessageItem>> ResetMessageCallback;

    public XamlCommand<string> RemoveSelectedCommand;

    public XamlCommand<string> PickFileCommand;

    public XamlCommand<string> AddAttachmentCommand;

    /// <summary>
    /// Last non-null signal RecordCommand received; the recording callback compares it with the
    /// start signal to decide whether the captured audio is transcribed and sent.
    /// </summary>
    private string _recordingSignal;

    public XamlCommand<string> CopyCommand;

    private IRecordClient _recordClient;

    /// <summary>
    /// Shared by PromptMessage, AskAsync, RecordCommand and StopRespondingCommand. A new prompt
    /// cancels and replaces it, and its token reaches speech playback and AskAsync's pending HTTP
    /// wait.
    /// </summary>
    private CancellationTokenSource _currentMessageCancellationSource;

    private readonly ICustomEvent customEvent;
    private readonly IHttpStartServer httpStartServer;
    private readonly IMediaPlayerInstance mediaPlayerInstance;
    private readonly IUnkownFunctions unkownFunctions;

    /// <summary>
    /// Text-to-speech client chosen in LoadAsync; null when speech is disabled or no provider
    /// opened a session, in which case SpeakTextMessageAsync does nothing.
    /// </summary>
    private ISpeechClient _speechClient;

    public Llama2ChatPageViewModel(INavigation navigation, ICustomEvent customEvent, IWindowAccessor windowAccessor, IHttpStartServer httpStartServer, IRecordClient recordClient, IMediaPlayerInstance mediaPlayerInstance, IUnkownFunctions unkownFunctions)
    {
        Instance = this;
        Navigation = navigation;
        this.customEvent = customEvent;
        this.WindowAccessor = windowAccessor;
        this.httpStartServer = httpStartServer;
        this._recordClient = recordClient;
        this.mediaPlayerInstance = mediaPlayerInstance;
        this.unkownFunctions = unkownFunctions;
        this.UseLocalDispather = true;

        InitCommands();
    }

    /// <summary>
    /// All appends to Messages in this class go through here, so OnMessageReceived listeners see
    /// each one; callers on background threads marshal to the UI thread first through IOC.RunAtUI.
    /// </summary>
    private void AddToMessage(MessageItem message)
    {
        Messages.Add(message);
        OnMessageReceived?.Invoke(this, MessageAdded);
    }

    /// <summary>
    /// In the translator, subtitle and WhisperUI modes the text is stored as typed. In every other
    /// mode a value ending in a line break counts as pressing Enter and sends instead of storing.
    /// </summary>
    public string InputMessage
    {
        get { return myVar; }
        set
        {
            if (AppGlobalSettings.IsTranslatorGPTApp || AppGlobalSettings.IsSubtitleTranslatorApp || AppGlobalSettings.IsWhisperUIApp)
            {
                Set(nameof(InputMessage), ref myVar, value);
            }
            else
            {
                // Example: the box holds "hello" and the user presses Enter, giving "hello\r". The
                // branch is taken, myVar is not empty so it keeps "hello", and SendCommand sends
                // "hello".
                if (value.EndsWith('\r') || value.EndsWith("\r\n") || value.EndsWith(Environment.NewLine))
                {
                    if (this.myVar.IsEmptyItems())
                    {
                        // Only when the box was empty does the incoming text replace it, with
                        // carriage returns trimmed; otherwise the text already stored is what
                        // SendCommand sends.
                        myVar = value?.Trim('\r');
                    }
                    SendCommand?.Execute(null);
                    // Returning here skips Set, so no change notification is raised for the
                    // newline-terminated value.
                    return;
                }
                Set(nameof(InputMessage), ref myVar, value);
            }
        }
    }

    /// <summary>
    /// True while no document file is attached.
    /// </summary>
    public bool CanDrop => Files.IsEmptyItems();

    /// <summary>
    /// Matches one character that is either a C0 control character or anything from U+007F upward,
    /// that is, any character outside printable ASCII.
    /// </summary>
    [GeneratedRegex(@"[\u0000-\u001F\u007F-\uFFFF]")]
    private static partial Regex MyRegex();

    public string TranslatedText { get; set; }

    /// <summary>
    /// Cleans a translation reply. It prefers the single string TryGetStringValue extracts, falls
    /// back to the raw reply, and stores the result in TranslatedText.
    /// </summary>
    private string SetupTranslatedText(string finalMsg)
    {
        var fromArr = TryGetStringValue(finalMsg);
        var resMsg = string.Empty;

        if (fromArr.IsNotEmptyItems())
        {
            resMsg = fromArr;
        }
        else
        {
            resMsg = finalMsg;
        }

        if(resMsg.IsNotEmptyItems())
        {
            // Strips leading brackets and then leading double quotes left over when the reply was
            // an unparsed JSON array; for example ["Hola, never closed, becomes Hola.
            resMsg = resMsg.TrimStart('[').TrimStart('\"');
        }

        // TranslatedText raises no change notification of its own, so callers such as ResetCommand
        // raise it themselves.
        return this.TranslatedText = resMsg;
    }

    /// <summary>
    /// Pulls the one string out of a one-element JSON array reply. It first unwraps a fenced json
    /// block or, failing that, rebuilds the array from the first quoted span inside brackets. It
    /// returns null unless the final text parses as an array with exactly one non-empty string.
    /// Each stage catches and tracks its own errors.
    /// </summary>
    private string TryGetStringValue(string strArr)
    {
        bool parsed = false;

        #region 1
        try
        {
            // Singleline lets the dot cross lines, so a multi-line block between the fences is
            // captured, and the lazy group stops at the first closing fence. Example:
            // "Here:\n```json\n[\"Hi\"]\n```" yields ["Hi"].
            string pattern = @"```json\s*\n(.*?)\n```";
            Match match = Regex.Match(strArr, pattern, RegexOptions.Singleline);

            if (match.Success)
            {
                string jsonContent = match.Groups[1].Value;

                if (jsonContent.IsNotEmptyItems())
                {
                    parsed = true;
                    strArr = jsonContent;
                }
            }
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
        }
        #endregion

        #region 2
        if (!parsed)
        {
            try
            {
                // Captures text lying between [" and "] that contains no double quote. In Reply:
                // ["Hola"] thanks, the capture is Hola and strArr becomes ["Hola"]. A quote inside
                // the text prevents a match.
                string pattern = "(?<=\\[\\\")([^\\\"]+)(?=\\\"\\])";
                Match match = Regex.Match(strArr, pattern, RegexOptions.Singleline);

                if (match.Success)
                {
                    string jsonContent = match.Groups[1].Value;

                    if (jsonContent.IsNotEmptyItems())
                    {
                        parsed = true;
                        strArr = "[\"" + jsonContent + "\"]";
                    }
                }
            }
            catch (Exception ex)
            {
                customEvent.TrackError(ex);
            }
        }
        #endregion

        try
        {
            // Only an array with exactly one element counts; ["a","b"] or a JSON object leads to
            // null.
            var jObject = strArr.TryFromJSONObject<JArray>();
            if (jObject != null && jObject.Count == 1)
            {
                var value = jObject.First.Value<string>();
                if (value.IsNotEmptyItems())
                    return value;
            }
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
        }

        return null;
    }

    /// <summary>
    /// Runs one inference through _gptClient, which must already be set. It polls every 100 ms
    /// until the client's FinishedCallback fires or the token is cancelled, then cleans the text
    /// through SetupTranslatedText. For an empty message, or while another answer is responding, it
    /// returns null without inferring.
    /// </summary>
    public async Task<string> TranslateWithTextAsync(string message, CancellationTokenSource source)
    {
        if (!String.IsNullOrEmpty(message) && this.IsResponding == false)
        {
            var msg = message;
            var folder = await GPTCommon.GetCurrentModelGPTPathAsync();
            var rmsg = _gptClient.InferAsync(msg, default, source.Token);
            bool finished = false;
            string result = null;

            // Completion can only be observed when the client returns a WordsIAsyncEnumerable. For
            // any other type, finished stays false and the loop ends only through cancellation.
            if (rmsg is WordsIAsyncEnumerable words)
            {
                words.FinishedCallback = c =>
                {
                    result = c;
                    finished = true;
                };
            }

            // The loop ends only through the callback or cancellation, so callers must pass a
            // source that eventually gets cancelled if the callback may never fire.
            while (source.IsCancellationRequested == false)
            {
                if (finished)
                    break;
                await Task.Delay(100);
            }

            return SetupTranslatedText(result);
        }
        return null;
    }

    private void InitCommands()
    {
        // Copies the last translated text to the clipboard. The predicate paired with the
        // TranslatedText name returns true only while that text is non-empty.
        CopyCommand = new XamlCommand<string>((string _) =>
        {
            using (CustomEvent.StartOp("Llama2ChatPageViewModel_CopyCommand"))
            {
                string? resMsg = this.TranslatedText;
                if (resMsg != null && resMsg.IsNotEmptyItems())
                {
                    XamarinExtension.SetClipboard(resMsg);
                }
            }
        }, this, new string[]
        {
            nameof(TranslatedText)
        }, new Func<object, bool>[]
        {
            new Func<object, bool>(c => {
                if(TranslatedText != null && TranslatedText.IsNotEmptyItems())
                {
                    return true;
                }
                return false;
            })
        });

        RemoveSelectedCommand = new XamlCommand<string>(_ =>
        {
            using (customEvent.StartOp("Llama2ChatPageViewModel_RemoveSelectedCommand"))
            {
                try
                {
                    // Snapshot taken before Clear, because the loop below still needs the selected
                    // items after the collection is emptied.
                    var selectedFiles = SelectedFiles.ToArray();
                    if (selectedFiles.IsNotEmptyItems())
                    {
                        this.SelectedFiles.Clear();
                        // Removing files starts a new SessionID, which later ask requests send to
                        // the server.
                        SessionID = Guid.NewGuid().ToString();
                        foreach (var item in selectedFiles)
                        {
                            // Items are matched by WinRT path rather than by reference, so a
                            // listed file is removed even when the selected view model is a
                            // different instance with the same path.
                            var itemNeedsToRemove = Files.FirstOrDefault(c => c.WinRTFile.Path == item.WinRTFile.Path);
                            if (itemNeedsToRemove != null)
                            {
                                Files.Remove(itemNeedsToRemove);
                            }
                        }
                    }
                }
                finally
                {
                    // IsBusy is cleared in finally so a failure during removal does not leave the
                    // page busy.
                    IsBusy = false;
                }
            }
        }, (this), new[]
        {
            nameof(SelectedFiles),nameof(Files)
        },
       new Func<object, bool>[]
       {
            new Func<object,bool>((c) => {
                if (Files.IsNotEmptyItems() && SelectedFiles.IsNotEmptyItems())
                    return true;
                return false;
            })
       });


        // Opens each selected file through GlobalApp.OpenFileAsync, one after another, awaiting
        // each before the next. The predicate requires both Files and SelectedFiles to be
        // non-empty.
        OpenSelectedCommand = new XamlCommand<string>(async _ =>
        {
            using var __ = customEvent.StartOp("Llama2ChatPageViewModel_OpenSelectedCommand");
            try
            {
                var selectedFilesToOpen = this.SelectedFiles.ToArray();
                if (selectedFilesToOpen.IsNotEmptyItems())
                {
                    foreach (var item in selectedFilesToOpen)
                    {
                        await GlobalApp.OpenFileAsync(item.File.FullName);
                    }
                }
            }
            finally
            {
                base.IsBusy = false;
            }
        }, (this), new[]
        {
            nameof(SelectedFiles),nameof(Files)
        },
       new Func<object, bool>[]
       {
            new Func<object,bool>((c) => {
                if (Files.IsNotEmptyItems() && SelectedFiles.IsNotEmptyItems())
                    return true;
                return false;
            })
       });



        OpenSelectedCommand = new XamlCommand<string>(async _ =>
        {
            using var __ = customEvent.StartOp("Llama2ChatPageViewModel_OpenSelectedCommand");
            try
            {
                var selectedFilesToOpen = this.SelectedFiles.ToArray();
                if (selectedFilesToOpen.IsNotEmptyItems())
                {
                    foreach (var item in selectedFilesToOpen)
                    {
                        await GlobalApp.OpenFileAsync(item.File.FullName);
                    }
                }
            }
            finally
            {
                base.IsBusy = false;
            }
        }, (this), new[]
        {
            nameof(SelectedFiles),nameof(Files)
        },
        new Func<object, bool>[]
        {
            new Func<object,bool>((c) => {
                if (Files.IsNotEmptyItems() && SelectedFiles.IsNotEmptyItems())
                    return true;
                return false;
            })
        });


        // Lets the user pick attachments, sorts them into photos or documents, and then marks
        // every attached document as selected.
        AddAttachmentCommand = new XamlCommand<string>(async _ =>
        {
            using var __ = MakeBusy();
            RelativeProgress?.Start();
            // The progress bar is stopped when the command scope ends, including when the picker
            // is dismissed or adding a file throws.
            using var disp = new SafeDisposableAction(() => this.RelativeProgress?.Stop());

            var picker = new FileOpenPicker();
            // The macOS build limits picking to PDF files; elsewhere any file type is allowed.
            if (AppGlobalSettings.IsSkiaMacOSApp)
            {
                picker.FileTypeFilter.Add(".pdf");
            }
            else
            {
                picker.FileTypeFilter.Add("*");
            }
            GlobalApp.Initialize(picker);
            var files = await picker.PickMultipleFilesAsync();
            if (files.IsNotEmptyItems())
            {
                foreach (var file in files)
                {
                    if (file != null && GlobalApp.IsAvailable(file))
                    {
                        // Pictures always go to the photo list; other files go to
                        // TryAddStorageItem, whose outcome depends on the app mode.
                        if(file.Name.IsPictureType())
                        {
                            await TryAddPhotoStorageItem(file);
                        }
                        else
                        {
                            await TryAddStorageItem(file);
                        }
                    }
                }
            }
            // Replaces SelectedFiles with a new collection holding every file in Files, so all
            // attached documents count as selected afterwards, including those added earlier.
            this.SelectedFiles = new ObservableCollection<DocumentFileViewModel>(Files);
            await AddAttachmentAsync();
        });

        PickFileCommand =new XamlCommand<string>(async _ =>
        {
            using var __ = MakeBusy();
            // Picks several files of any type; PickFileAsync decides per app mode where they land.
            await PickFileAsync(true, "*");
        });

        ResetCommand = new XamlCommand<string>(async _ =>
        {
            using var __ = customEvent.StartOp("Llama2ChatPageViewModel_ResetCommand");
            try
            {
                // TranslatedText has no notifying setter, hence the explicit RaisePropertyChanged
                // calls below.
                TranslatedText = string.Empty;
                this.InputMessage = string.Empty;
                base.RaisePropertyChanged(nameof(InputMessage));
                base.RaisePropertyChanged(nameof(TranslatedText));
                // LoadAsync rebuilds the session with a new SessionID, cleared Messages and
                // Templates, and fresh speech and listen clients.
                await LoadAsync();
            }
            finally
            {
                IsBusy = false;
            }
        });

        this.StopRespondingCommand = new XamlCommand<string>(async _ =>
        {
            using (this.customEvent.StartOp("Llama2ChatPageViewModel_StopRespondingCommand"))
            {
                // The disposable runs after the stop steps and resets IsResponding and IsBusy even
                // if one of them throws.
                using (new SafeDisposableAction(() =>
                {
                    IsResponding = false;
                    IsBusy = false;
                }))
                {
                    // Cancelling the shared source stops the speech loop and makes AskAsync's
                    // pending HTTP wait throw, which releases its running state.
                    _currentMessageCancellationSource?.Cancel();
                    mediaPlayerInstance.Stop();
                    this.RelativeProgress?.Cancel();
                    this.RelativeProgress?.Stop();
                }
            }
        });

        // Removes all attached photos; the predicate allows it to run only while photos exist.
        CloseCommand = new XamlCommand<string>(async _ =>
        {
            this.Photos.Clear();
            base.RaisePropertyChanged(nameof(CanDropPhotos));
        }, this, new[] { nameof(CanDropPhotos) }, new Func<object, bool>[]
        {
            new Func<object, bool>((c) => {
                return !this.CanDropPhotos;
            })
        });

        RecordCommand = new XamlCommand<string>(async signal =>
        {
            // The microphone button sends no signal: it starts a recording when none runs and
            // stops the running one, whose words are then sent.
            if (signal == null && !IsRecording) signal = "signal received";
            // A null signal keeps the stored value. First press: null while idle becomes the start
            // signal and recording begins. Second press: null while recording takes the stop
            // branch, and the stored start signal lets the callback transcribe and send. Any other
            // non-null signal also stops but overwrites the stored value, so the callback then
            // skips transcription.
            _recordingSignal = signal ?? _recordingSignal;

            // Any answer being generated or spoken is cancelled before recording starts or stops.
            _currentMessageCancellationSource?.Cancel();
            mediaPlayerInstance.Stop();

            if (signal == "signal received")
            {
                // The first capture device reported, if any, is used to open the audio session
                // before recording.
                var deviceNames = this.unkownFunctions.GetAudioCaptureDevices();
                if (deviceNames.IsNotEmptyItems())
                {
                    unkownFunctions.StartAudioSessionWithDevice(deviceNames.FirstOrDefault());
                }

                try
                {
                    // The callback receives the recorded file's path, and the file is deleted when
                    // the callback's scope ends.
                    await this._recordClient.StartRecordingAsync(async fn =>
                    {
                        using var __ = new SafeDisposableAction(() => File.Delete(fn));
                        if (AppGlobalSettings.XChatGPTUserSpeechEnabled)
                        {
                            // With the user-speech setting on, the recording is also played back.
                            this.mediaPlayerInstance.Play(fn, null);
                        }

                        if (_recordingSignal == "signal received")
                        {
                            var file = fn;
                            // Without a transcription client, because listening is disabled or no
                            // session opened in LoadAsync, the recording is discarded.
                            if (this._listenClient != null)
                            {
                                RelativeProgress?.Start();
                                using (new SafeDisposableAction(() =>
                                {
                                    RelativeProgress?.Stop();
                                }))
                                {
                                    var msg = await _listenClient.TranscribeAsync(file);
                                    if (msg.IsNotEmptyItems())
                                    {
                                        // Assigning the field skips InputMessage's setter and its
                                        // Enter handling; the change is announced on the UI thread
                                        // right after.
                                        this.myVar = msg;
                                        IOC.RunAtUI(() =>
                                        {
                                            RaisePropertyChanged(nameof(InputMessage));
                                            // SendCommand reads InputMessage, so it must run after
                                            // myVar holds the transcription and the change has
                                            // been raised.
                                            SendCommand?.Execute(null);
                                            RaisePropertyChanged(nameof(IsRecording));
                                            RaisePropertyChanged(nameof(IsNotRecording));
                                        });
                                    }
                                }
                            }
                        }
                    });
                    // Recording state is read from _recordClient without its own notification.
                    // Bindings are refreshed now and again after 500 ms so they pick up a state
                    // that settles shortly after the call returns.
                    IOC.RunAtUI(async () =>
                    {
                        RaisePropertyChanged(nameof(IsRecording));
                        RaisePropertyChanged(nameof(IsNotRecording));
                        await Task.Delay(500);
                        RaisePropertyChanged(nameof(IsRecording));
                        RaisePropertyChanged(nameof(IsNotRecording));
                    });
                }
                catch (Exception ex)
                {
                    // Any failure to start recording is reported in a dialog whose text keys
                    // describe a missing microphone.
                    customEvent.TrackError(ex);
                    await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback.Invoke(), "VoiceAssistant_MicrophoneNotConnectedTitle".Translate(), "VoiceAssistant_MicrophoneNotConnectedDesc".Translate(),
                    new WinUI3Helper.DialogButtonAction("Ok".Translate(), () =>
                    {
                    }));
                }
            }
            else
            {
                await this._recordClient.StopRecordingAsync();
                IOC.RunAtUI(async () =>
                {
                    RaisePropertyChanged(nameof(IsRecording));
                    RaisePropertyChanged(nameof(IsNotRecording));
                    await Task.Delay(500);
                    RaisePropertyChanged(nameof(IsRecording));
                    RaisePropertyChanged(nameof(IsNotRecording));
                });
            }

        });

        // Sends the typed text as a prompt, but only when it is non-empty and no answer is still
        // responding.
        SendCommand = new XamlCommand<string>(async _ =>
        {
            using var __ = customEvent.StartOp("Llama2ChatPageViewModel_SendCommand");

            if (!string.IsNullOrEmpty(InputMessage) && this.IsResponding == false)
            {

                // Captured before the box is cleared, because clearing goes through the setter and
                // replaces the value.
                var msg = InputMessage;

                var resetInputMessage = true;

                // The translator app keeps the typed text in the box after sending.
                if (AppGlobalSettings.IsTranslatorGPTApp)
                {
                    resetInputMessage = false;
                }

                if (resetInputMessage)
                {
                    InputMessage = string.Empty;
                }

                // The current model folder becomes the modelPath that AskAsync uses to choose the
                // stop time and to build the request.
                var folder = await GPTCommon.GetCurrentModelGPTPathAsync();

                await PromptMessage(msg, folder, false);
            }
        });
    }

    private async Task AddAttachmentAsync()
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Picks one or several files and routes them by app mode. In multi-select, ChatPDF sends them
    /// to the document list and every other mode accepts only pictures. In single-select, ChatGGUF
    /// also goes to the document list.
    /// </summary>
    private async Task PickFileAsync(bool multiple, string extension = "*")
    {
        var picker = new FileOpenPicker();
        picker.FileTypeFilter.Add(extension);
        GlobalApp.Initialize(picker);

        if (multiple)
        {
            var files = await picker.PickMultipleFilesAsync();
            if (files.IsNotEmptyItems())
            {
                foreach (var file in files)
                {
                    if (file != null && GlobalApp.IsAvailable(file))
                    {
                        if (AppGlobalSettings.IsChatPDFApp)
                        {
                            await TryAddStorageItem(file);
                        }
                        else
                        {
                            await TryAddPhotoStorageItem(file);
                        }
                    }
                }
            }
        }
        else
        {
            var file = await picker.PickSingleFileAsync();
            if (file != null && GlobalApp.IsAvailable(file))
            {
                if(AppGlobalSettings.IsChatPDFApp || AppGlobalSettings.IsChatGGUFApp)
                {
                    await TryAddStorageItem(file);
                }
                else
                {
                    await TryAddPhotoStorageItem(file);
                }
            }
        }
    }

    /// <summary>
    /// Sends one prompt and shows the reply, choosing the path by app mode. Remote-history mode
    /// posts every message and awaits the reply. Agent mode lets the agent server stream pieces
    /// through a callback. Every other mode streams from the local server through AskAsync. Errors
    /// are tracked and shown in a dialog, and IsBusy is always cleared.
    /// </summary>
    public async Task PromptMessage(string message, string modelPath, bool systemMessage = false)
    {
        using var __ = customEvent.StartOp("Llama2ChatPageViewModel_PromptMessage");
        // Tracked in finally. The awaited remote branch adds Response before that point, while the
        // streaming branch adds it later from its callback.
        var dict = new Dictionary<string, string>
        {
            { "Message", message },
            { "SessionID", SessionID }
        };

        try
        {
            // Nothing is sent for an empty message or while an answer is still responding.
            if (!String.IsNullOrEmpty(message) && this.IsResponding == false)
            {
                // The previous source is cancelled before being replaced, so its speech loop or
                // pending ask stops and the new prompt gets its own token.
                _currentMessageCancellationSource?.Cancel();
                _currentMessageCancellationSource = new CancellationTokenSource();
                var token = _currentMessageCancellationSource.Token;

                string msg = message;

                if (AppGlobalSettings.IsAzureOpenAIChatApp)
                {
                    // The user message is appended first so the serialized history includes it.
                    AddToMessage(new MessageItem { Message = msg});

                    var messages = Messages.ToArray();

                    // The entire Messages list is serialized and posted, so the remote service
                    // receives the full conversation on every turn.
                    var jsonContent = messages.ToJSONString();

                    string finalMsg = await Extension.PostUrlStringAsync("https://ai.chatservice.example/api/chatgpt/asks", jsonContent, true);

                    if (finalMsg.IsNotEmptyItems())
                    {
                        // Speech is awaited before the reply is added, so with speech enabled the
                        // text appears only after it has been read aloud.
                        await SpeakTextMessageAsync(finalMsg, token);

                        dict["Response"] = finalMsg;
                        AddToMessage(new MessageItem { Message = finalMsg, IsSystemMessage = true });
                    }
                }
                else if (AppGlobalSettings.IsAssistantMaxApp)
                {
                    #region
                    AddToMessage(new MessageItem { Message = msg });
                    // Not awaited. The agent streams pieces through the callback, and each
                    // non-empty piece is added on the UI thread as its own system message,
                    // whatever the boolean flag says.
                    AskClaudeAsync(msg, modelPath, (a, b) =>
                    {
                        if (b.IsEmptyItems())
                            return;

                        IOC.RunAtUI(() =>
                        {
                            if (a)
                            {
                                MessageItem mi = new MessageItem { Message = b, IsSystemMessage = true };
                                AddToMessage(mi);
                            }
                            else
                            {
                                MessageItem mi = new MessageItem { Message = b, IsSystemMessage = true };
                                AddToMessage(mi);
                            }
                        });
                    });
                    #endregion
                }
                else
                {
                    // Runs when the streamed answer completes. The last message, the streaming
                    // placeholder added in ReadyCallback, is replaced by a plain message holding
                    // the final text, which is then spoken without awaiting. Example: [user "hi",
                    // stream] becomes [user "hi", "Hello"].
                    Action<string> finishedcallback = finalMsg =>
                    {
                        Messages.RemoveAt(Messages.Count - 1);
                        AddToMessage(new MessageItem { Message = finalMsg, IsSystemMessage = true });
                        dict["Response"] = finalMsg;
                        _ = SpeakTextMessageAsync(finalMsg, token);
                    };

                    AddToMessage(new MessageItem { Message = msg });

                    // AskAsync returns at once and generates in the background. It returns null
                    // only if its setup throws, in which case no reply is shown.
                    var rmsg = AskAsync(msg, modelPath);
                    var words = rmsg as WordsIAsyncEnumerable;

                    if (words != null)
                    {
                        // The placeholder and FinishedCallback are set together once the stream is
                        // ready, so finishedcallback never runs before the placeholder it removes
                        // has been added.
                        words.ReadyCallback = () =>
                        {
                            MessageItem mi = new MessageItem { MessageGenerator = rmsg, IsSystemMessage = true };

                            words.FinishedCallback = finishedcallback;
                            AddToMessage(mi);
                        };
                    }
                }

                return;
            }
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
            // The dialog shows the exception message as its title and the stack trace as its body.
            await WinUI3Helper.DisplayDialogAsync(GetXamlRootCallback.Invoke(), ex.Message, ex.StackTrace, new WinUI3Helper.DialogButtonAction("Ok".Translate(), () =>
            {

            }));
        }
        finally
        {
            // IsBusy is cleared here even though a streamed answer may still be running;
            // IsResponding tracks that instead.
            customEvent.TrackEvent("PromptMessage", dict);
            IsBusy = false;
        }
    }

    /// <summary>
    /// Function calls are handled only in the voice assistant and ChatPDF apps.
    /// </summary>
    private bool useFunctionCallSearch
    {
        get
        {
            return AppGlobalSettings.IsVoiceAssistantApp || AppGlobalSettings.IsChatPDFApp;
        }
    }

    /// <summary>
    /// Reads a reply aloud piece by piece through _speechClient, and only when speech is enabled, a
    /// client exists and the text is non-empty. While one piece plays, the next is synthesized in
    /// the background, and cancellation is checked before each piece.
    /// </summary>
    private async Task SpeakTextMessageAsync(string finalMsg, CancellationToken token)
    {
        if (AppGlobalSettings.XChatGPTSpeechEnabled && this._speechClient != null && finalMsg.IsNotEmptyItems())
        {
            // Splits on newline, ! and ?, dropping the delimiters and any blank piece; periods do
            // not split. Example: "Hi! How are you?\nFine" becomes "Hi", " How are you" and
            // "Fine".
            var strrows1 = finalMsg.Split(new string[]
            {
                                                            "\n",
                                                            "!",
                                                            "?",
            }, System.StringSplitOptions.None).Where(c =>
            c.IsNotEmptyItems() && string.IsNullOrWhiteSpace(c) == false).ToArray();

            // The prefetch tasks write from the thread pool while the loop reads, hence a
            // concurrent dictionary keyed by piece text.
            var kvs = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            for (int i = 0; i < strrows1.Length; i++)
            {
                var item = strrows1[i];
                if (token.IsCancellationRequested)
                    break;

                string fileN = null;
                // A piece already synthesized, by prefetch or as an identical earlier piece,
                // reuses its file.
                if (kvs.ContainsKey(item))
                {
                    fileN = kvs[item];
                }
                // If the prefetch has not finished yet, the piece is synthesized again here.
                if (fileN.IsEmptyItems())
                {
                    fileN = await this._speechClient.SpeekAsync(item, token);
                }

                if (fileN.IsNotEmptyItems())
                {
                    if (File.Exists(fileN))
                    {
                        {
                            var index = i + 1;
                            if (index < strrows1.Length)
                            {
                                var nextItem = strrows1[index];
                                // Synthesis of the next piece starts before the current one plays,
                                // so the two overlap and the gap between pieces shrinks.
                                _ = System.Threading.Tasks.Task.Run(async () =>
                                {
                                    var fileNAsync = await this._speechClient.SpeekAsync(nextItem, token);
                                    if (fileNAsync.IsNotEmptyItems())
                                    {
                                        if (File.Exists(fileNAsync))
                                        {
                                            kvs[nextItem] = fileNAsync;
                                        }
                                    }
                                }, token);
                            }
                        }
                        // Playback is awaited, so pieces play strictly in order.
                        await this.mediaPlayerInstance.PlayAsync(fileN);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Balancing groups match the first complete brace-balanced object. In call {"a":{"b":1}} now
    /// the json group is {"a":{"b":1}}; an unbalanced {"a":{ yields no match.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"(?<json>{(?:[^{}]|(?<Nested>{)|(?<-Nested>}))*(?(Nested)(?!))})")]
    private static partial Regex MyFunctionCallRegex();

    /// <summary>
    /// Treats a model reply as a function call when it holds a JSON object with functioncall and
    /// parameter. It then resets the chat, runs PowerShell, changes a setting or runs a web search,
    /// feeding results back through PromptMessage. It returns true when the call was handled and
    /// false when nothing matched or a service was unreachable.
    /// </summary>
    private async Task<bool> TryFunctionCallAsync(string finalMsg, CancellationToken token)
    {
        if (useFunctionCallSearch)
        {
            bool matched = false;
            string functionJSON = null;

            // On iOS the reply is sent, after a reachability ping, to a remote service that
            // returns the function-call JSON; elsewhere the object is extracted locally with
            // MyFunctionCallRegex.
            if (AppGlobalSettings.IsIOSApp)
            {
                var ping = await Extension.GetUrlStringAsync("https://gcp.chatservice.example/api/chrome/ping", null, null);
                if (ping.IsNotEmptyItems())
                {
                    if (finalMsg.IsNotEmptyItems())
                    {
                        const string url = "https://gcp.chatservice.example/api/chrome/functioncall";
                        var funcJSONString = await Extension.PostUrlStringAsync(url, default, false, null, new StringContent(finalMsg), null, null);
                        if (funcJSONString.IsNotEmptyItems())
                        {
                            functionJSON = funcJSONString;
                            matched = true;
                        }
                    }
                }
            }
            else
            {
                var finalMatch = MyFunctionCallRegex().Match(finalMsg);
                if (finalMatch.Success)
                {
                    functionJSON = finalMatch.Groups["json"].Value;
                    matched = true;
                }
            }

            if (matched == false)
                return false;

            // A second ping must succeed for every branch, including the search fallback that
            // needs the same service.
            var ping2 = await Extension.GetUrlStringAsync("https://gcp.chatservice.example/api/chrome/ping", null, null);
            if (ping2.IsEmptyItems())
                return false;

            var jObject = functionJSON.TryFromJObject();
            if (jObject == null)
            {
                return false;
            }

            var nameFuncResult = functionJSON.FromJSONObject(new
            {
                parameter = "",
                functioncall = "",
                value = "",
            });
            // Only objects carrying both parameter and functioncall are acted on; value is needed
            // only for changesettings.
            if (nameFuncResult.parameter.IsNotEmptyItems() && nameFuncResult.functioncall.IsNotEmptyItems())
            {
                // A reset_chat command runs ResetCommand on the UI thread and ends handling with
                // no follow-up prompt.
                if (nameFuncResult.parameter.IsEqualToInsensitive("reset_chat") && nameFuncResult.functioncall.IsEqualToInsensitive("command"))
                {
                    IOC.RunAtUI(() =>
                    {
                        ResetCommand?.Execute(null);
                    });
                    return true;
                }

                // Runs the parameter as a PowerShell -Command script, only when
                // PowershellScriptEnabled parses as true. Output and errors are collected as
                // UTF-8, and validation is off, so a non-zero exit code does not throw.
                if (nameFuncResult.parameter.IsNotEmptyItems() && nameFuncResult.functioncall.IsEqualToInsensitive("powershell") && CanUsePowershell())
                {
                    var stdOutBuffer = new StringBuilder();
                    var stdErrBuffer = new StringBuilder();
                    var guid = Guid.NewGuid();
                    var hashId = guid.ToString().GetStringStableHashCode();
                    var newGuid = hashId.ToString();
                    var args = new List<string> {
                        "-Command",
                        nameFuncResult.parameter
                    };
                    try
                    {
                        var result = await Cli.Wrap("powershell")
                        .WithArguments(args)
                        .WithStandardOutputPipe(PipeTarget.ToStringBuilder(stdOutBuffer, Encoding.UTF8 ?? Console.OutputEncoding))
                        .WithStandardErrorPipe(PipeTarget.ToStringBuilder(stdErrBuffer, Encoding.UTF8 ?? Console.OutputEncoding))
                        .WithValidation(CommandResultValidation.None)
                        .ExecuteAsync();
                    }
                    catch (TaskCanceledException) { }
                    catch (OperationCanceledException) { }

                    var stdOutResult = stdOutBuffer.ToString();
                    var stdErrResult = stdErrBuffer.ToString();
                    // Both streams are wrapped in JSON and sent back as a system prompt so the
                    // model answers from the execution result.
                    var newMessage = "provide response base on the execution result (don't make another functioncall in the answer, and don't mention this in your response): " + new
                    {
                        stdOutResult,
                        stdErrResult,
                    }.ToJSONString();

                    var folder = await GPTCommon.GetCurrentModelGPTPathAsync();
                    await PromptMessage(newMessage, folder, systemMessage: true);

                    return true;
                }

                // Only AppGlobalSettings properties marked with AISettingsAttribute can be
                // changed; the value is written as a string through CurrentSettingsAccessor.
                if (nameFuncResult.functioncall.IsEqualToInsensitive("changesettings") && nameFuncResult.value.IsNotEmptyItems() && nameFuncResult.parameter.IsNotEmptyItems())
                {
                    var allAISettings = GetAISettingNames();
                    if(allAISettings.IsNotEmptyItems() && allAISettings.Contains(nameFuncResult.parameter))
                    {
                        AppGlobalSettings.CurrentSettingsAccessor.SetValue(nameFuncResult.parameter, nameFuncResult.value);

                        var newMessage = "provide response base on the function result message (don't make another functioncall in the answer, and don't mention this in your response): " + $"Change Settings for {nameFuncResult.parameter} to {nameFuncResult.value}, completed, please restart chat session to take effect of the setting change.";
                        var folder = await GPTCommon.GetCurrentModelGPTPathAsync();
                        await PromptMessage(newMessage, folder, systemMessage: true);
                        return true;
                    }
                }

                // The search query is the parameter for a search call and otherwise functioncall
                // plus parameter: functioncall weather with parameter Paris searches for "weather
                // Paris".
                var parame = nameFuncResult.parameter;
                if(nameFuncResult.functioncall.IsEqualToInsensitive("search") == false)
                {
                    parame = nameFuncResult.functioncall + " " + nameFuncResult.parameter;
                }
                // The search notice is spoken, and awaited, before the query is sent.
                await SpeakTextMessageAsync("Searching for " + parame + ", please wait", token);
                var searchResult = await Extension.GetUrlStringAsync($"https://gcp.chatservice.example/api/chrome/search?q={System.Uri.EscapeDataString(parame)}", null, null);
                if (searchResult.IsNotEmptyItems())
                {
                    // The search response is a JSON string. Its decoded text is wrapped as a
                    // content object and fed back as a system prompt.
                    var absContent = searchResult.FromJSONObject<string>();
                    if (absContent.IsNotEmptyItems())
                    {
                        var message = new { content = absContent }.ToJSONString(true, true);
                        var newMessage = "provide answer for above question base on web search result (don't make another functioncall in the answer, and don't mention this in your response): " + message;
                        var folder = await GPTCommon.GetCurrentModelGPTPathAsync();
                        await PromptMessage(newMessage, folder, systemMessage: true);
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Routes a dropped or picked item by app mode. Only StorageFile items are handled, and ChatPDF
    /// and ChatGGUF add any file to the document list.
    /// </summary>
    public async Task TryAddStorageItem(IStorageItem storageItem)
    {
        if (storageItem is StorageFile file)
        {
            if (file != null && GlobalApp.IsAvailable(file))
            {
                if(AppGlobalSettings.IsChatPDFApp || AppGlobalSettings.IsChatGGUFApp)
                {
                    if (file != null && GlobalApp.IsAvailable(file))
                    {
                        Files.Add(new DocumentFileViewModel(file));
                    }
                    RaisePropertyChanged(nameof(CanDrop));
                }
                else
                {
                    // Outside ChatPDF and ChatGGUF, pictures become photos and a .gguf file,
                    // matched case-insensitively, switches the model path and reloads the page;
                    // any other type is ignored.
                    if (file.FileType.IsPictureType())
                    {
                        Photos.Add(file.Path);
                        base.RaisePropertyChanged(nameof(CanDropPhotos));
                    }
                    else if (file.FileType?.ToLower() == ".gguf")
                    {
                        AppGlobalSettings.ModelFilePathForLLM = file.Path;
                        await LoadAsync();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds only picture files to Photos; folders and other file types are ignored.
    /// </summary>
    public async Task TryAddPhotoStorageItem(IStorageItem storageItem)
    {
        if (storageItem is StorageFile file)
        {
            if (file != null && GlobalApp.IsAvailable(file))
            {
                if (file.FileType.IsPictureType())
                {
                    Photos.Add(file.Path);
                    base.RaisePropertyChanged(nameof(CanDropPhotos));
                }
            }
        }
    }
    private object _item;
    public object SelectedItem
    {
        get { return _item; }
        set { Set(nameof(SelectedItem), ref _item, value); }
    }

    /// <summary>
    /// A null record client reads as not recording.
    /// </summary>
    public bool IsRecording
    {
        get
        {
            return this._recordClient?.IsRecording ?? false;
        }
    }

    public bool IsNotRecording
    {
        get
        {
            // Always the opposite of IsRecording, including when the record client is null.
            return this._recordClient?.IsRecording != true;
        }
    }

    private bool _isResponding;
    public bool IsResponding
    {
        get { return _isResponding; }
        set { Set(nameof(IsResponding), ref _isResponding, value); }
    }

    private bool _IsIndexing;
    public bool IsIndexing
    {
        get { return _IsIndexing; }
        set { Set(nameof(IsIndexing), ref _IsIndexing, value); }
    }

    private double _IsIndexingProgress;
    public double IndexingProgress
    {
        get { return _IsIndexingProgress; }
        set { Set(nameof(IndexingProgress), ref _IsIndexingProgress, value); }
    }

    private double _IsIndexingProgressMin;
    public double IndexingProgressMin
    {
        get { return _IsIndexingProgressMin; }
        set { Set(nameof(IndexingProgressMin), ref _IsIndexingProgressMin, value); }
    }

    private double _IsIndexingProgressMax;
    public double IndexingProgressMax
    {
        get { return _IsIndexingProgressMax; }
        set { Set(nameof(IndexingProgressMax), ref _IsIndexingProgressMax, value); }
    }

    private string _IndexingStatus;
    public string IndexingStatus
    {
        get { return _IndexingStatus; }
        set { Set(nameof(IndexingStatus), ref _IndexingStatus, value); }
    }

    /// <summary>
    /// Set true by LoadAsync once the model folder and server paths are available, or when the
    /// agent server reports ready.
    /// </summary>
    private bool _isReady;
    public bool IsReady
    {
        get { return this._isReady; }
        set { Set(nameof(IsReady), ref _isReady, value); }
    }

    /// <summary>
    /// Regenerated by LoadAsync and by file removal; sent as the id of every ask request and in
    /// telemetry.
    /// </summary>
    public string SessionID { get; set; }

    public DictationPageViewModel DictationPageViewModel { get; set; }
    public bool HasDictationPageViewModel => DictationPageViewModel != null;

    /// <summary>
    /// Same effect as running StopRespondingCommand.
    /// </summary>
    public void Stop()
    {
        StopRespondingCommand?.Execute(null);
    }
    /// <summary>
    /// Chat video apps use VidQA; every other mode uses ChatPDF.
    /// </summary>
    private string AgentDefaultName
    {
        get
        {
            if (AppGlobalSettings.IsChatVideoApp)
                return "VidQA";
            return "ChatPDF";
        }
    }

    private string AgentPDFName
    {
        get
        {
            if (AppGlobalSettings.IsChatVideoApp)
                return "Transcription";
            return "PDF";
        }
    }

    /// <summary>
    /// Starts a fresh session and prepares the page. It picks speech and transcription clients,
    /// starts the servers this mode needs, clears messages and templates, waits for the local
    /// server to list its model paths, and adds the template names allowed by the settings. Errors
    /// are tracked, and the logo template is still added when allowed.
    /// </summary>
    public override async Task LoadAsync()
    {
        bool displayLogo = true;
        bool displayStyle = true;
        using var __ = this.MakeBusy();
        try
        {
            SessionID = Guid.NewGuid().ToString();
            this.mediaPlayerInstance.Stop();

            if (AppGlobalSettings.IsTranslatorGPTApp == false
                && AppGlobalSettings.IsPhi3MiniApp == false
                && AppGlobalSettings.IsLLAMA2App == false
                )
            {
                // Color profile index is 0 by default, 2 for LLaVA and 1 for the voice assistant;
                // the voice-assistant check comes last, so it wins if both flags are set.
                var cIndex = 0;
                if (AppGlobalSettings.IsLLaVAApp)
                {
                    cIndex = 2;
                }
                if (AppGlobalSettings.IsVoiceAssistantApp)
                {
                    cIndex = 1;
                }
                ConversationStyleControl.ChangeColorProfile(cIndex);
            }
            using (customEvent.StartOp("Llama2ChatPageViewModel_LoadAsync"))
            {
                // Any previous speech client is released before a new one is chosen.
                this._speechClient?.Dispose();
                this._speechClient = null;
                if (AppGlobalSettings.XChatGPTSpeechEnabled)
                {
                    // Providers are tried in a fixed order, each only while no earlier one has
                    // opened a session: WinRT when selected; the remote service when the setting
                    // is Auto or names it; the third class when named; last, the one-off local
                    // service whatever the setting says.
                    bool created = false;
                    if(created == false)
                    {
                        if(AppGlobalSettings.ActiveSpeech.IsEqualToInsensitive("WinRT"))
                        {
                            var localClient = new WinRTSpeechService(customEvent);
                            created = await localClient.CreateNewSession(SessionID);
                            if (created)
                            {
                                this._speechClient = localClient;
                            }
                        }
                    }
                    if(created == false)
                    {
                        if (AppGlobalSettings.ActiveSpeech.IsEqualToInsensitive("Auto") || AppGlobalSettings.ActiveSpeech.IsEqualToInsensitive("Piper"))
                        {
                            var localClient = new RemotePiperSpeechService(customEvent);
                            created = await localClient.CreateNewSession(SessionID);
                            if (created)
                            {
                                this._speechClient = localClient;
                            }
                        }
                    }
                    if (created == false)
                    {
                        if(AppGlobalSettings.ActiveSpeech.IsEqualToInsensitive("Azure"))
                        {
                            var localClient = new AzureSpeechService(customEvent);
                            created = await localClient.CreateNewSession(SessionID);
                            if (created)
                            {
                                this._speechClient = localClient;
                            }
                        }
                    }
                    if (created == false)
                    {
                        var localClient = new OneOffLocalPiperSpeechService(customEvent);
                        created = await localClient.CreateNewSession(SessionID);
                        if (created)
                        {
                            this._speechClient = localClient;
                        }
                    }
                }
                if (AppGlobalSettings.XChatGPTListenEnabled)
                {
                    this._listenClient?.Dispose();
                    this._listenClient = null;
                    bool created = false;
                    if(created == false)
                    {
                        // The remote client is tried for Auto or Online. The local client is used
                        // otherwise and is also the fallback when the remote session fails.
                        if(AppGlobalSettings.ActiveSpeechListener.IsEqualToInsensitive("Auto") || AppGlobalSettings.ActiveSpeechListener.IsEqualToInsensitive("Online"))
                        {
                            var localClient = new RemoteWhisperListenClient(customEvent);
                            created = await localClient.CreateNewSession(SessionID);
                            if (created)
                            {
                                this._listenClient = localClient;
                            }
                        }
                    }
                    if(created == false)
                    {
                        var localClient = new LocalWhisperListenClient(customEvent);
                        created = await localClient.CreateNewSession(SessionID);
                        if (created)
                        {
                            this._listenClient = localClient;
                        }
                    }
                }

                // _serverStarted is static, so the inference server starts once per process even
                // if the page reloads or another instance is created.
                if (!_serverStarted)
                {
                    await StartHttpServerAsync(httpStartServer, GetXamlRootCallback.Invoke());
                    _serverStarted = true;
                }

                if (AppGlobalSettings.XChatGPTHotkeyEnabled)
                {
                    if (hotkey_http_server == null)
                    {
                        this.hotkey_http_server = new HttpStartServers.HotKeyHttpStartServerMini();
                        // Hotkey signals are forwarded to RecordCommand on the UI thread, and the
                        // signal string becomes its argument.
                        hotkey_http_server.SignalReceived += (a, b) =>
                        {
                            IOC.RunAtUI(() =>
                            {
                                RecordCommand?.Execute(b);
                            });
                        };
                        await hotkey_http_server.StartServerAsync();
                    }
                }

                if (AppGlobalSettings.IsAssistantMaxApp)
                {
                    if (agentic_http_server == null)
                    {
                        this.agentic_http_server = new HttpStartServers.AgenticTerminalHttpStartServer();
                        await agentic_http_server.StartServerAsync();

                        // Waits for the agent server in 100 ms steps, at most 100 times, about ten
                        // seconds in all. IsReady is set only if the server reports ready within
                        // that time.
                        for (int i2 = 0; i2 < 100; i2++)
                        {
                            await Task.Delay(100);
                            if (agentic_http_server.IsReady)
                            {
                                this.IsReady = true;
                                break;
                            }
                        }
                    }
                }

                this.Templates.Clear();
                this.Messages.Clear();

                ResetMessageCallback?.Invoke(this.Messages);

                string pathsStr = null;
                if (AppGlobalSettings.IsAssistantMaxApp == false)
                {
                    // Up to six fetches: one here and five retries below. Each failed retry is
                    // followed by a 3-second wait, so a server that never answers delays loading
                    // by about 15 seconds plus request time.
                    pathsStr = await Extension.GetUrlStringAsync(GlobalApp.Host + "/api/llama/paths");

                    for (int i = 0; i < 5; i++)
                    {
                        if (pathsStr.IsEmptyItems())
                        {
                            pathsStr = await Extension.GetUrlStringAsync(GlobalApp.Host + "/api/llama/paths");
                            if (pathsStr.IsEmptyItems())
                            {
                                await Task.Delay(TimeSpan.FromSeconds(3));
                            }
                        }
                    }
                }

                var folder = await GPTCommon.GetCurrentModelGPTPathAsync();

                // Ready once a model folder exists and the server has listed its paths;
                // remote-history mode needs neither.
                if ((folder.IsNotEmptyItems() && pathsStr.IsNotEmptyItems())
                    || AppGlobalSettings.IsAzureOpenAIChatApp
                    )
                {
                    this.IsReady = true;
                }

                if(AppGlobalSettings.IsUno5App)
                {
                    displayStyle = false;
                }
                // Template names are added in a fixed order: preview label, logo, prompt cards,
                // conversation style. Each depends on its own setting.
                if (AppGlobalSettings.XChatGPTChatLLMShowPreviewLabelControl)
                {
                    this.Templates.Add("PreviewLabelControl");
                }
                if (displayLogo && AppGlobalSettings.XChatGPTChatLLMShowLogoControl)
                {
                    if(AppGlobalSettings.IsAssistantMaxApp == false)
                    {
                        this.Templates.Add("LogoControl");
                    }
                }

                if (AppGlobalSettings.XChatGPTChatLLMShowPromptCards)
                {
                    this.Templates.Add("VarControl");
                }

                if (displayStyle && AppGlobalSettings.XChatGPTChatLLMShowConversationStyleControl)
                {
                    this.Templates.Add("ConversationStyleControl");
                }

                var modelName = _gptClient?.ModelName;

                if (Llama2LogoControl.Instance != null)
                {
                    await Llama2LogoControl.Instance.UpdateModelPathAsync();
                }

            }
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
            // When loading fails, the logo template is still added if its setting is on, without
            // the agent-mode exclusion used above.
            if (displayLogo)
            {
                if (AppGlobalSettings.XChatGPTChatLLMShowLogoControl)
                {
                    this.Templates.Add("LogoControl");
                }
            }
        }
    }

    private IGPTClient _gptClient;

    /// <summary>
    /// Static, so it is shared by every instance.
    /// </summary>
    private static bool _serverStarted;

    private HttpStartServers.HotKeyHttpStartServerMini hotkey_http_server;
    private HttpStartServers.AgenticTerminalHttpStartServer agentic_http_server;

    private IListenClient _listenClient;

    private async Task<bool> TryInitOllamaProxyAsync(bool created, string prompt)
    {
        return created;
    }

    /// <summary>
    /// Taking and returning created lets the TryInit methods be chained, each doing nothing once an
    /// earlier one has succeeded. This one opens a session only when ActiveLLM names it, and
    /// assigns _gptClient only on success.
    /// </summary>
    private async Task<bool> TryInitAzureOpenAIAsync(bool created, string prompt)
    {
        #region
        if (!created && AppGlobalSettings.ActiveLLM.IsEqualToInsensitive("AzureOpenAI"))
        {
            var gptClient = new AzureAIGPTClient(customEvent);
            created = await gptClient.CreateNewSession(prompt);
            if (created)
            {
                _gptClient = gptClient;
            }
        }
        #endregion

        return created;
    }

    private async Task<bool> TryInitOllamaAsync(bool created, string prompt)
    {
        return created;
    }

    /// <summary>
    /// Opens a session when ActiveLLM is Auto or names this client, so with Auto it is attempted
    /// whenever no earlier method succeeded.
    /// </summary>
    private async Task<bool> TryInitGroqApiAsync(bool created, string prompt)
    {
        #region Groq
        if (!created)
        {
            if(AppGlobalSettings.ActiveLLM.IsEqualToInsensitive("Auto")
                || AppGlobalSettings.ActiveLLM.IsEqualToInsensitive("GROQ"))
            {
                var gptClient = new GroqGPTClient(customEvent);
                created = await gptClient.CreateNewSession(prompt);
                if(created)
                {
                    _gptClient = gptClient;
                }
            }
        }
        #endregion

        return created;
    }

    /// <summary>
    /// Resolves a model path. It uses the custom model file when enabled and present, with
    /// surrounding quotes trimmed, and otherwise the first .gguf found recursively under the folder
    /// whose lowercased file name contains gguf_model_name.
    /// </summary>
    private async Task<bool> TryInitLlamaCppAsync(string GetCurrentModelPath, bool created, string prompt)
    {
        #region lamacpp
        if (!created && AppGlobalSettings.UseLlamaCpp)
        {
            if (AppGlobalSettings.ActiveLLM.IsEqualToInsensitive("Auto") || AppGlobalSettings.ActiveLLM.IsEqualToInsensitive("LLM"))
            {
                string modelPath = String.Empty;
                if (AppGlobalSettings.CustomLargeLanguageModelEnabled)
                {
                    var lpath = AppGlobalSettings.CustomLargeLanguageModel?.Trim('"');
                    if (lpath.IsNotEmptyItems() && File.Exists(lpath))
                    {
                        modelPath = lpath;
                    }
                }
                if (modelPath.IsEmptyItems())
                {
                    modelPath = Directory.GetFiles(GetCurrentModelPath, "*.gguf", SearchOption.AllDirectories).Where(c => new FileInfo(c).Name.ToLower().Contains(AppGlobalSettings.gguf_model_name)).FirstOrDefault();
                }
            }
        }
        #endregion
        return created;
    }

    public IRelativeProgressBar RelativeProgress { get; set; }

    /// <summary>
    /// True only for a setting that parses as a boolean true, such as True or true; yes, 1 or an
    /// empty value give false.
    /// </summary>
    private static bool CanUsePowershell()
    {
        return AppGlobalSettings.PowershellScriptEnabled.IsNotEmptyItems() && bool.TryParse(AppGlobalSettings.PowershellScriptEnabled, out var parsed) && parsed == true;
    }

    /// <summary>
    /// Returns the names of the public static AppGlobalSettings properties tagged with
    /// AISettingsAttribute, or null if reflection throws.
    /// </summary>
    private string[] GetAISettingNames()
    {
        try
        {
            return typeof(AppGlobalSettings).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(p => p.GetCustomAttribute<AISettingsAttribute>() != null).Select(c => c.Name).ToArray();
        }
        catch (Exception ex)
        {
            customEvent.TrackError(ex);
        }
        return null;
    }

    /// <summary>
    /// Starts the local inference server. The listed app modes start it at once on its default
    /// device. Elsewhere, a server implementing ICanUseGPU gets a GPU decision first, unless this
    /// is the Uno5 build.
    /// </summary>
    public static async Task StartHttpServerAsync(IHttpStartServer httpStartServer, XamlRoot xamlRoot, Func<bool> getUseGPUCallback = null, Action<bool> setUseGPUCallback = null)
    {
        if (AppGlobalSettings.IsAzureOpenAIChatApp
            || AppGlobalSettings.TranslatorLLMAlwaysUseCPU
            || AppGlobalSettings.IsFaceFusionApp
            || AppGlobalSettings.IsTranslatorGPTApp
            || AppGlobalSettings.IsPhotoMakerAIApp
            || AppGlobalSettings.IsSubtitleTranslatorApp
            || AppGlobalSettings.IsWhisperUIApp
            || AppGlobalSettings.IsAIVideoUpscalerApp
            || AppGlobalSettings.IsVideoMakerApp)
        {
            await httpStartServer.StartServerAsync();
            return;
        }

        if (httpStartServer is ICanUseGPU gpu && !AppGlobalSettings.IsUno5App)
        {
            // The callback, when given, overrides the stored XChatGPTUseGPU setting; either one
            // being true enables the GPU without asking.
            if (getUseGPUCallback?.Invoke() ?? AppGlobalSettings.XChatGPTUseGPU)
            {
                gpu.UseGPU = true;
            }
            else
            {
                // The dialog buttons enable the GPU once; enable it and persist the choice through
                // setUseGPUCallback or the setting; or choose the CPU. The server starts after the
                // awaited dialog call returns.
                await WinUI3Helper.DisplayDialogAsync(xamlRoot, "IXREVIK_Code_RequiresAdminTitle".Translate(), "IXREVIK_Code_RequiresAdminDesc".Translate(),
                    new WinUI3Helper.DialogButtonAction("IXREVIK_Code_AllowOnce".Translate(), () =>
                   {
                       gpu.UseGPU = true;
                   }),
                    new WinUI3Helper.DialogButtonAction("IXREVIK_Code_AlwaysAllow".Translate(), () =>
                    {
                        gpu.UseGPU = true;

                        if (setUseGPUCallback != null)
                        {
                            setUseGPUCallback(gpu.UseGPU);
                        }
                        else
                        {
                            AppGlobalSettings.XChatGPTUseGPU = true;
                        }
                    }),
                    new WinUI3Helper.DialogButtonAction("IXREVIK_Code_UseCPU".Translate(), () =>
                    {
                        gpu.UseGPU = false;// use CPU instead
                    }));
            }
        }
        await httpStartServer.StartServerAsync();
    }

    /// <summary>
    /// Returns a stream session at once and generates in the background. It streams pieces from the
    /// local server's SignalR hub into the session, posts the ask request, and passes the final
    /// text to FinishedCallback. It clears IsResponding whatever happens.
    /// </summary>
    public IAsyncEnumerable<string> AskAsync(string prompt, string path)
    {
        try
        {
            using var __ = customEvent.StartOp("Llama2ChatPageViewModel_AskAsync");

            var content = new WordsIAsyncEnumerable.WordsIAsyncEnumerator();
            var session = new WordsIAsyncEnumerable(content);

            if (File.Exists(path))
            {
                // Humanizer converts the byte length: a model file over 7 GB, such as 8 GB, uses
                // the long stop time, while smaller or missing files use the normal one.
                if (new FileInfo(path).Length.Bytes().Gigabytes > 7)
                {
                    content.StopSeconds = AppGlobalSettings.XChatGPTChatLLMStopSecondsLong;
                }
                else
                {
                    content.StopSeconds = AppGlobalSettings.XChatGPTChatLLMStopSeconds;
                }
            }
            else
            {
                content.StopSeconds = AppGlobalSettings.XChatGPTChatLLMStopSeconds;
            }

            this.IsResponding = true;
            // Uses the source PromptMessage just created, so StopRespondingCommand can cancel the
            // wait below.
            var cancellation = _currentMessageCancellationSource ?? new CancellationTokenSource();
            this.RelativeProgress?.Start();
            _ = Task.Run(async () =>
            {
                var dict = new Dictionary<string, string>
                {
                    { "PromptText", prompt },
                    { "SessionID", this.SessionID },
                };

                var sw = Stopwatch.StartNew();
                // Disposed when the answer arrives, when it comes back empty, or on error. It
                // clears IsResponding, stops the progress bar and tracks the AskLLM event with
                // whatever data has been gathered so far.
                var running = new SafeDisposableAction(() =>
                {
                    IOC.RunAtUI(new Action(() =>
                    {
                        this.IsResponding = false;
                        RelativeProgress?.Stop();
                        customEvent.TrackEvent("AskLLM", dict);
                    }));
                });

                HubConnection connection = null;
                try
                {
                    #region
                    connection = new HubConnectionBuilder()
                    .WithUrl($"{GlobalApp.Host}/api/chatHub", Microsoft.AspNetCore.Http.Connections.HttpTransportType.WebSockets) // Specify WebSocket transport
                    .Build();

                    // Request-specific id: only hub messages whose user equals this id are
                    // appended to this stream.
                    var sid = Guid.NewGuid().ToString();
                    connection.On<string,string>("ReceiveMessage", (user, message) =>
                    {
                        if(sid ==user)
                        {
                            IOC.RunAtUI(() =>
                            {
                                content.AddItem(message);
                            });
                        }
                    });

                    // The connection starts before the ask request is posted, so pieces pushed
                    // during generation find the handler already registered.
                    await connection.StartAsync();

                    var modelParams = default(string);
                    if(AppGlobalSettings.XChatGPTChatLLMModelParamsEnabled)
                    {
                        // Model parameters are sent as a JSON string only when enabled; otherwise
                        // null is sent.
                        modelParams = new
                        {
                            AppGlobalSettings.XChatGPTChatLLMModelParamsContextSize,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsMainGpu ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsGpuLayerCount,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsSeed ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsUseFp16Memory ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsUseMemorymap,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsUseMemoryLock ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsPerplexity ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsThreads ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsBatchThreads ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsBatchSize ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsEmbeddingMode ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsMulMatQ,
                        AppGlobalSettings.XChatGPTChatLLMModelParamsVocabOnly}.ToJSONString();
                    }

                    // The request carries SessionID and the hub id. WaitAsync stops waiting when
                    // the shared token is cancelled, which sends control to the catch block.
                    var result = await Extension.PostUrlStringAsync($"{GlobalApp.Host}/api/llama/ask?id={this.SessionID}&sid={sid}", new AskBody(path,
                        String.Empty, prompt,
                        AppGlobalSettings.XChatGPTChatLLMInferenceParams,
                        AppGlobalSettings.XChatGPTChatLLMInferenceParamsPromptTemplate2,
                        AppGlobalSettings.XChatGPTChatLLMInferenceParamsAntiPromptsTrim2,
                        AppGlobalSettings.XChatGPTChatLLMInferenceParamsAntiPrompts2,
                        modelParams,
                        null, false).ToJSONString(), false, TimeSpan.FromSeconds(AppGlobalSettings.XChatGPTChatLLMTimeoutSeconds)).WaitAsync(cancellation.Token);

                    if (result.IsNotEmptyItems())
                    {
                        IOC.RunAtUI(new Action(() =>
                        {
                            // The server returns the final text as a JSON string. It is decoded on
                            // the UI thread and handed to FinishedCallback, which PromptMessage
                            // set when the stream became ready.
                            var tmsg = result.FromJSONObject<string>();
                            dict["ResponseText"] = tmsg;
                            dict["takeseconds"] = sw.Elapsed.TotalSeconds.ToString();
                            running?.Dispose();
                            session.FinishedCallback?.Invoke(tmsg);
                        }));
                    }
                    else
                    {
                        running?.Dispose();
                    }

                    await connection.StopAsync();
                    await connection.DisposeAsync();

                    #endregion
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    running?.Dispose();
                }
                finally
                {
                    // Disposal is repeated here to cover the error path, and IsResponding is
                    // cleared whatever happened.
                    if (connection != null)
                    {
                        try
                        {
                            await connection.DisposeAsync();
                        }
                        catch (Exception ex)
                        {
                            customEvent.TrackError(ex);
                        }
                    }
                    IOC.RunAtUI(() =>
                    {
                        this.IsResponding = false;
                    });
                }
            });
            return session;
        }
        catch (Exception)
        {
            // Setup errors only break into an attached debugger; the caller gets null.
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        return null;
    }

    /// <summary>
    /// Same shape as AskAsync, but the answer comes from agentic_http_server, which LoadAsync
    /// creates only in agent mode. The callback receives pieces directly, and on success
    /// FinishedCallback gets the JSON text of true. Its token source is its own, not the shared
    /// one.
    /// </summary>
    public IAsyncEnumerable<string> AskClaudeAsync(string prompt, string path, Action<bool, string> callback)
    {
        try
        {
            using var __ = customEvent.StartOp("Llama2ChatPageViewModel_AskClaudeAsync");

            var content = new WordsIAsyncEnumerable.WordsIAsyncEnumerator();
            var session = new WordsIAsyncEnumerable(content);

            if (File.Exists(path))
            {
                if (new FileInfo(path).Length.Bytes().Gigabytes > 7)
                {
                    content.StopSeconds = AppGlobalSettings.XChatGPTChatLLMStopSecondsLong;
                }
                else
                {
                    content.StopSeconds = AppGlobalSettings.XChatGPTChatLLMStopSeconds;
                }
            }
            else
            {
                content.StopSeconds = AppGlobalSettings.XChatGPTChatLLMStopSeconds;
            }

            this.IsResponding = true;
            var cancellation = new CancellationTokenSource();
            this.RelativeProgress?.Start();
            _ = Task.Run(async () =>
            {
                var dict = new Dictionary<string, string>
                {
                    { "PromptText", prompt },
                    { "SessionID", this.SessionID },
                };

                var sw = Stopwatch.StartNew();
                var running = new SafeDisposableAction(() =>
                {
                    IOC.RunAtUI(new Action(() =>
                    {
                        this.IsResponding = false;
                        RelativeProgress?.Stop();
                        customEvent.TrackEvent("AskLLM", dict);
                    }));
                });

                try
                {
                    #region
                    var sid = Guid.NewGuid().ToString();

                    // If agentic_http_server was never created, the resulting exception is tracked
                    // and the running state released.
                    var result = await this.agentic_http_server.AskAsync(prompt, callback);

                    if (result == true)
                    {
                        IOC.RunAtUI(new Action(() =>
                        {
                            var tmsg = result.ToJSONString();
                            dict["ResponseText"] = tmsg;
                            dict["takeseconds"] = sw.Elapsed.TotalSeconds.ToString();
                            running?.Dispose();
                            session.FinishedCallback?.Invoke(tmsg);
                        }));
                    }
                    else
                    {
                        running?.Dispose();
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    customEvent.TrackError(ex);
                    running?.Dispose();
                }
                finally
                {
                    IOC.RunAtUI(() =>
                    {
                        this.IsResponding = false;
                    });
                }
            });
            return session;
        }
        catch (Exception)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        return null;
    }
}
