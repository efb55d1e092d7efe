/*
 * Sends a plain-language request, with the conversation so far, to the chat service under a system
 * prompt that asks for one fenced PowerShell command. It then pulls the command out of the answer
 * and shows it for review. Executing starts a PowerShell process with the command as a single
 * argument, reads both output streams while waiting, and posts the result as a chat message. Every
 * message reaches ChatMessages through AddMessage, and a generated command can be run once before
 * it is cleared.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.UI;
using WhisperUI.Services;

namespace WhisperUI;

/// <summary>
/// Turns a plain-language request into a PowerShell command through the chat service, shows it
/// for review, and runs it on request, showing its output.
/// </summary>
[Singleton]
public partial class AIPowerShellPageViewModel : ViewModelBase
{
    public const string SystemPrompt = "You are a PowerShell command generator. Answer the user's request with one PowerShell command in a ```powershell code block, and nothing else.";

    readonly IChatbotService chatbotService;
    /// <summary>
    /// Holds the request and answer history that shapes each later request; ClearHistory empties
    /// it.
    /// </summary>
    readonly AIConversationHelper conversation = new("Reply with the PowerShell command only.");
    /// <summary>
    /// Only process runs use this token; generating a command has no cancellation here.
    /// </summary>
    CancellationTokenSource? runCancellation;

    public AIPowerShellPageViewModel(IChatbotService chatbotService)
    {
        this.chatbotService = chatbotService;
        GenerateCommandCommand = new SimpleCommand(async _ => await GenerateCommandAsync(), _ => IsNotBusy);
        ExecuteCommandCommand = new SimpleCommand(async _ => await ExecuteCommandAsync(), _ => IsNotBusy);
        CopyCommandCommand = new SimpleCommand(_ => CopyCommand());
        CancelCommandCommand = new SimpleCommand(_ => CancelCommand());
        ClearHistoryCommand = new SimpleCommand(_ => ClearHistory());
    }

    public SimpleCommand GenerateCommandCommand { get; }
    public SimpleCommand ExecuteCommandCommand { get; }
    public SimpleCommand CopyCommandCommand { get; }
    public SimpleCommand CancelCommandCommand { get; }
    public SimpleCommand ClearHistoryCommand { get; }

    public IRelativeProgressBar? RelativeProgress { get; set; }
    public Action? ScrollToBottomCallback { get; set; }

    public ObservableCollection<PowerShellChatMessage> ChatMessages { get; } = new();

    string _userInput = string.Empty;
    public string UserInput { get => _userInput; set => Set(ref _userInput, value); }

    string _generatedCommand = string.Empty;
    public string GeneratedCommand { get => _generatedCommand; set => Set(ref _generatedCommand, value); }

    bool _showCommandPreview;
    public bool ShowCommandPreview { get => _showCommandPreview; set => Set(ref _showCommandPreview, value); }

    bool _runAsAdmin;
    public bool RunAsAdmin { get => _runAsAdmin; set => Set(ref _runAsAdmin, value); }

    public bool IsNotBusy => !IsBusy;

    public override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // IsNotBusy is derived from IsBusy, so its change is announced alongside.
        if (propertyName == nameof(IsBusy)) base.OnPropertyChanged(nameof(IsNotBusy));
    }

    /// <summary>Sends the request to the chat service and shows the command it answers for review.</summary>
    public async Task GenerateCommandAsync()
    {
        var request = UserInput?.Trim();
        if (string.IsNullOrEmpty(request) || IsBusy) return;

        // The input box clears and the old preview hides before the call. The request is added
        // both to the visible chat and to the history sent with later requests.
        UserInput = string.Empty;
        ShowCommandPreview = false;
        AddMessage("You", request, "\uE77B", Colors.LimeGreen, "user");
        conversation.AddMessage("user", request);

        using var busy = MakeBusy();
        RelativeProgress?.Start();
        try
        {
            var attachments = await conversation.BuildAttachments(request, 10);
            var answer = await chatbotService.SendCompletionAsync(
                conversation.BuildUserMessageWithInstruction(request, null), SystemPrompt, attachments, false);
            conversation.AddMessage("assistant", answer);
            var command = ExtractCommand(answer);
            // An answer without a fenced block is shown as plain text and leaves GeneratedCommand
            // unchanged.
            if (string.IsNullOrEmpty(command))
            {
                AddMessage("Assistant", answer, "\uE99A", Colors.CornflowerBlue, "assistant");
            }
            else
            {
                GeneratedCommand = command;
                ShowCommandPreview = true;
                AddMessage("Command", command, "\uE756", Colors.CornflowerBlue, "assistant", "Consolas", 13);
            }
            RelativeProgress?.Stop();
        }
        catch (Exception ex)
        {
            // A failed request cancels the progress bar instead of stopping it, and the request
            // stays in the history.
            RelativeProgress?.Cancel();
            AddMessage("Error", ex.Message, "\uE783", Colors.Red, "error");
        }
    }

    /// <summary>Runs the previewed command with PowerShell and shows what it printed.</summary>
    public async Task ExecuteCommandAsync()
    {
        var command = GeneratedCommand;
        if (string.IsNullOrWhiteSpace(command) || IsBusy) return;

        ShowCommandPreview = false;
        using var busy = MakeBusy();
        runCancellation = new CancellationTokenSource();
        try
        {
            var (exitCode, output) = await RunPowerShellAsync(command, runCancellation.Token);
            if (exitCode == 0)
                AddMessage("Output", output.Length == 0 ? "(no output)" : output, "\uE756", Colors.Gray, "output", "Consolas", 13);
            else
                AddMessage("Error", $"Exit code {exitCode}\n{output}".TrimEnd(), "\uE783", Colors.OrangeRed, "error", "Consolas", 13);
        }
        catch (Exception ex)
        {
            AddMessage("Error", ex.Message, "\uE783", Colors.Red, "error");
        }
        finally
        {
            // Cleared however the run ends, so a second execute returns at the blank check until a
            // new command is generated.
            GeneratedCommand = string.Empty;
        }
    }

    async Task<(int exitCode, string output)> RunPowerShellAsync(string command, CancellationToken token)
    {
        var startInfo = new ProcessStartInfo(NativeResource.PowerShellExecutable)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            Verb = RunAsAdmin ? "runas" : string.Empty,
        };
        // ArgumentList passes each item as its own argument, so the command text reaches -Command
        // whole, without manual quoting.
        foreach (var arg in new[] { "-NoProfile", "-NonInteractive", "-Command", command })
            startInfo.ArgumentList.Add(arg);

        using var process = Process.Start(startInfo)!;
        // Both streams are read before waiting, so a full output pipe can't stall the process
        // while WaitForExitAsync waits.
        var stdout = process.StandardOutput.ReadToEndAsync(token);
        var stderr = process.StandardError.ReadToEndAsync(token);
        try
        {
            await process.WaitForExitAsync(token);
        }
        catch (OperationCanceledException)
        {
            // Kill(true) ends the whole process tree. The cancellation is then rethrown, and
            // ExecuteCommandAsync shows it as an error message.
            process.Kill(true);
            throw;
        }
        var output = new StringBuilder((await stdout).TrimEnd());
        var errors = (await stderr).TrimEnd();
        // Standard error follows standard output on a new line; stdout "a\r\n" with stderr "b"
        // gives "a", a line break, then "b".
        if (errors.Length > 0) output.AppendLine().Append(errors);
        return (process.ExitCode, output.ToString().Trim());
    }

    void CopyCommand()
    {
        var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
        dataPackage.SetText(GeneratedCommand);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
    }

    void CancelCommand()
    {
        runCancellation?.Cancel();
        GeneratedCommand = string.Empty;
        ShowCommandPreview = false;
    }

    void ClearHistory()
    {
        ChatMessages.Clear();
        conversation.ClearHistory();
        // Also cancels a running command and hides any pending preview.
        CancelCommand();
    }

    /// <summary>The command in the answer's code block, or empty when the answer has none.</summary>
    public static string ExtractCommand(string answer)
    {
        // Takes the first fenced block: an optional alphanumeric language tag, a line break, then
        // text up to the next fence, with Singleline letting it span lines.
        // "```powershell\nGet-Date\n```" gives "Get-Date", while a block opened and closed on one
        // line doesn't match and gives empty.
        var match = Regex.Match(answer ?? string.Empty, @"```[a-zA-Z0-9]*\s*\n(.*?)```", RegexOptions.Singleline);
        return match.Success ? match.Groups[1].Value.Trim() : string.Empty;
    }

    void AddMessage(string header, string content, string icon, Windows.UI.Color color, string role, string fontFamily = "Segoe UI", double fontSize = 14)
    {
        // Messages are added through IOC.RunAtUI, and the scroll callback runs after each add, so
        // it sees the new message.
        IOC.RunAtUI(() =>
        {
            ChatMessages.Add(PowerShellChatMessage.Create<PowerShellChatMessage>(header, content, icon, color, role, fontFamily, fontSize));
            ScrollToBottomCallback?.Invoke();
        });
    }
}
