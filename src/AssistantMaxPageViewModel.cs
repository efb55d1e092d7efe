/*
 * Runs the AssistantMax chat against an AgenticTerminalHttpStartServer. LoadAsync starts the
 * server once and sets IsReady. SendMessageAsync posts the user bubble and streams the agent's
 * thinking and answer bubbles through AskAsync's callback, with askVersion tying each ask to its
 * callbacks so StopResponding can abandon a running ask without waiting for it. Recording feeds
 * the transcribed speech into CurrentMessage and sends it, and attachments only add a path to the
 * message text. Every bubble goes through AddMessage, which adds it on the UI thread.
 */
using System.Collections.ObjectModel;
using Apps.ChatGPT.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Platform.Shared.Views;
using WhisperUI.HttpStartServers;

namespace WhisperUI;

/// <summary>
/// Chat with a terminal agent: LoadAsync creates an agent instance, each message is asked of it,
/// and its replies (thinking steps, answers, HTML) come in as chat bubbles.
/// </summary>
[Singleton]
public partial class AssistantMaxPageViewModel : ViewModelBase
{
    AgenticTerminalHttpStartServer? server;
    /// <summary>
    /// Bumped by each ask and by StopResponding; an ask whose captured number no longer matches is
    /// stale, and its output is dropped.
    /// </summary>
    int askVersion;
    readonly IRecordClient recordClient;
    readonly IListenClient listenClient;

    public AssistantMaxPageViewModel(IRecordClient recordClient, IListenClient listenClient)
    {
        this.recordClient = recordClient;
        this.listenClient = listenClient;
        SendMessageCommand = new SimpleCommand(async _ => await SendMessageAsync());
        StopRespondingCommand = new SimpleCommand(_ => StopResponding());
        ClearChatCommand = new SimpleCommand(_ => { ChatMessages.Clear(); Templates.Clear(); });
        AddAttachmentCommand = new SimpleCommand(async _ => await PickAttachmentAsync());
        RecordCommand = new SimpleCommand(async _ => await RecordAsync());
        // HTML pages the agent sends through the static event arrive as "Page" bubbles with the
        // html role, independent of any ask.
        AgenticTerminalHttpStartServer.HtmlChanged += (_, html) => AddMessage("Page", html, "\uE774", Colors.CornflowerBlue, "html");
    }

    public SimpleCommand SendMessageCommand { get; }
    public SimpleCommand StopRespondingCommand { get; }
    public SimpleCommand ClearChatCommand { get; }
    public SimpleCommand AddAttachmentCommand { get; }
    public SimpleCommand RecordCommand { get; }

    public Action? ScrollToBottomCallback { get; set; }
    public Func<XamlRoot>? GetXamlRootCallback { get; set; }
    public IRelativeProgressBar? RelativeProgress { get; set; }

    public ObservableCollection<AssistantMaxChatMessage> ChatMessages { get; } = new();
    public ObservableCollection<string> Templates { get; } = new();

    string _currentMessage = string.Empty;
    public string CurrentMessage { get => _currentMessage; set => Set(ref _currentMessage, value); }

    bool _isReady;
    public bool IsReady { get => _isReady; set => Set(ref _isReady, value); }

    bool _isResponding;
    public bool IsResponding { get => _isResponding; set => Set(ref _isResponding, value); }

    public bool IsRecording => recordClient.IsRecording;
    public bool IsNotRecording => !IsRecording;
    public bool HasDictationPageViewModel => false;

    bool _isIndexing;
    public bool IsIndexing { get => _isIndexing; set => Set(ref _isIndexing, value); }
    string _indexingStatus = string.Empty;
    public string IndexingStatus { get => _indexingStatus; set => Set(ref _indexingStatus, value); }
    double _indexingProgress;
    public double IndexingProgress { get => _indexingProgress; set => Set(ref _indexingProgress, value); }
    public double IndexingProgressMin { get; set; }
    public double IndexingProgressMax { get; set; } = 100;

    /// <summary>Creates the agent instance (once); the chat is ready when the service gave one.</summary>
    public override async Task LoadAsync()
    {
        // The server object is created once and kept; when it isn't ready, a later call tries
        // StartServerAsync again on the same object.
        if (server?.IsReady == true) return;
        server ??= new AgenticTerminalHttpStartServer();
        await server.StartServerAsync();
        IsReady = server.IsReady;
        if (!IsReady)
            AddMessage("Error", $"The terminal service at {server.Host} didn't start a session.", "\uE783", Colors.Red, "error");
    }

    /// <summary>Asks the agent the current message; its replies are added as they come.</summary>
    public async Task SendMessageAsync()
    {
        var message = CurrentMessage?.Trim();
        // Empty text, a missing server, a chat that isn't ready or an ask already running leave
        // everything unchanged.
        if (string.IsNullOrEmpty(message) || !IsReady || IsResponding || server == null) return;

        CurrentMessage = string.Empty;
        AddMessage("You", message, "\uE77B", Colors.LimeGreen, "user");
        IsResponding = true;
        RelativeProgress?.Start();
        // For example, with askVersion at 3 this ask gets 4; a stop during the ask makes
        // askVersion 5, so its callbacks and the ending below are ignored.
        var version = ++askVersion;
        var answered = await server.AskAsync(message, (isThinking, text) =>
        {
            if (version != askVersion) return;
            if (isThinking)
                AddMessage("Thinking", text, "\uE7BA", Colors.Gray, "thinking", "Consolas", 13);
            else
                AddMessage("Assistant", text, "\uE99A", Colors.CornflowerBlue, "assistant");
        });
        // A stopped ask returns here, because StopResponding has already cleared IsResponding and
        // cancelled the progress bar, and a newer ask may now own them.
        if (version != askVersion) return;
        if (!answered)
            AddMessage("Error", "The terminal service didn't answer.", "\uE783", Colors.Red, "error");
        IsResponding = false;
        RelativeProgress?.Stop();
    }

    /// <summary>Starts a recording, or stops the running one: its words become the message and are sent.</summary>
    async Task RecordAsync()
    {
        try
        {
            // One command toggles: a running recording is stopped, otherwise a new one starts with
            // a callback that receives the recorded file.
            if (recordClient.IsRecording)
                await recordClient.StopRecordingAsync();
            else
                await recordClient.StartRecordingAsync(async file =>
                {
                    RaisePropertyChanged(nameof(IsRecording));
                    RaisePropertyChanged(nameof(IsNotRecording));
                    // The transcript replaces whatever was typed and is sent at once;
                    // SendMessageAsync still skips it when it is empty or an ask is running.
                    CurrentMessage = await listenClient.TranscribeAsync(file);
                    await SendMessageAsync();
                });
        }
        catch (Exception ex)
        {
            AddMessage("Error", ex.Message, "\uE783", Colors.Red, "error");
        }
        // Raised after the start or stop so the record buttons bound to IsRecording and
        // IsNotRecording switch.
        RaisePropertyChanged(nameof(IsRecording));
        RaisePropertyChanged(nameof(IsNotRecording));
    }

    void StopResponding()
    {
        // Only invalidates the current ask; the server call itself keeps running until it returns.
        askVersion++;
        IsResponding = false;
        RelativeProgress?.Cancel();
    }

    /// <summary>Names the file or folder in the message, for the agent to work on.</summary>
    public Task TryAddStorageItem(IStorageItem item)
    {
        // Appends with one space, so "summarize" plus "C:\a.txt" gives "summarize C:\a.txt"; blank
        // text is replaced by the path.
        CurrentMessage = string.IsNullOrWhiteSpace(CurrentMessage) ? item.Path : CurrentMessage.TrimEnd() + " " + item.Path;
        return Task.CompletedTask;
    }

    async Task PickAttachmentAsync()
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        picker.FileTypeFilter.Add("*");
        // A desktop WinUI picker must be tied to the main window's handle before it can be shown.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSingleFileAsync();
        if (file != null) await TryAddStorageItem(file);
    }

    void AddMessage(string header, string content, string icon, Windows.UI.Color color, string role, string fontFamily = "Segoe UI", double fontSize = 14)
    {
        // AskAsync callbacks and the HtmlChanged event may run off the UI thread, so the
        // collection change and the scroll are marshalled to it.
        IOC.RunAtUI(() =>
        {
            ChatMessages.Add(PowerShellChatMessage.Create<AssistantMaxChatMessage>(header, content, icon, color, role, fontFamily, fontSize));
            ScrollToBottomCallback?.Invoke();
        });
    }
}
