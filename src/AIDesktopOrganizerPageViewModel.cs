/*
 * Drives a page that scans a folder, asks an organizer service for an AI-written plan, runs the
 * chosen file moves or copies, and can reverse the last run. Choosing a folder or the desktop sets
 * SelectedFolderPath and calls ScanCurrentFolderAsync, which fills ScannedFiles and discards any
 * earlier plan. GeneratePlanCommand sends a snapshot of ScannedFiles to the service, and
 * ParseOrganizationPlan turns the JSON in the reply into PlannedOperations. ExecutePlanCommand
 * runs the selected operations and pushes one undo batch, which UndoLastCommand pops before
 * rescanning. Generation and execution each replace _cancellationTokenSource, which CancelCommand
 * cancels, and every step reports through ChatMessages.
 */
using Humanizer;
using System.Collections.ObjectModel;
using WhisperUI.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;

namespace WhisperUI;

/// <summary>
/// One entry in the chat list; AddChatMessage sets Role to "user" only when the header is "You",
/// and to "assistant" for every other header.
/// </summary>
public class OrganizerChatMessage
{
    public string Header { get; set; }
    public string Content { get; set; }
    public string Icon { get; set; }
    public SolidColorBrush IconColor { get; set; }
    public string Timestamp { get; set; }
    public string Role { get; set; }
}

/// <summary>
/// One row of a parsed plan, which starts selected and "Pending"; ExecutePlanCommand sets Status to
/// "Done" or "Failed" as each row runs.
/// </summary>
public class PlannedOperation : ViewModelBase
{
    public string FileName { get; set; }
    public string SourcePath { get; set; }
    public string DestinationFolder { get; set; }
    public string Reason { get; set; }
    /// <summary>
    /// ExecutePlanCommand treats only "copy" (case-insensitive) as a copy, so any other value,
    /// including unknown words, runs as a move.
    /// </summary>
    public string Operation { get; set; } = "move";

    private bool _isSelected = true;
    public bool IsSelected
    {
        get => _isSelected;
        set => Set(nameof(IsSelected), ref _isSelected, value);
    }

    private string _status = "Pending";
    public string Status
    {
        get => _status;
        // StatusIcon and StatusColor are computed from Status and have no fields of their own, so
        // they must be raised here or bound icons would not refresh.
        set
        {
            Set(nameof(Status), ref _status, value);
            RaisePropertyChanged(nameof(StatusIcon));
            RaisePropertyChanged(nameof(StatusColor));
        }
    }

    /// <summary>
    /// Any status other than Done, Failed or Skipped, including the initial "Pending", falls to the
    /// default glyph.
    /// </summary>
    public string StatusIcon => Status switch
    {
        "Done" => "\uE73E",
        "Failed" => "\uE711",
        "Skipped" => "\uE72B",
        _ => "\uE768"
    };

    /// <summary>
    /// A new brush is built on every read, with the same fallback rule as StatusIcon.
    /// </summary>
    public SolidColorBrush StatusColor => Status switch
    {
        "Done" => new SolidColorBrush(Microsoft.UI.Colors.LimeGreen),
        "Failed" => new SolidColorBrush(Microsoft.UI.Colors.OrangeRed),
        "Skipped" => new SolidColorBrush(Microsoft.UI.Colors.Gray),
        _ => new SolidColorBrush(Microsoft.UI.Colors.DodgerBlue)
    };
}

/// <summary>
/// Holds the folder, scan results, parsed plan, chat log and a stack of undo batches; all command
/// logic is wired in InitCommands.
/// </summary>
[Singleton]
public class AIDesktopOrganizerPageViewModel : ViewModelBase
{
    private readonly ICustomEvent customEvent;
    private readonly IAIDesktopOrganizerService organizerService;

    #region Properties

    public INavigation Navigation { get; }
    public IRelativeProgressBar RelativeProgress { get; set; }

    private string _selectedFolderPath = string.Empty;
    public string SelectedFolderPath
    {
        get => _selectedFolderPath;
        // HasSelectedFolder and FolderDisplayName derive from this path, so both are raised with
        // it; for "C:\\Work\\Inbox" the display name is "Inbox".
        set
        {
            Set(nameof(SelectedFolderPath), ref _selectedFolderPath, value);
            RaisePropertyChanged(nameof(HasSelectedFolder));
            RaisePropertyChanged(nameof(FolderDisplayName));
        }
    }

    public bool HasSelectedFolder => !string.IsNullOrEmpty(SelectedFolderPath);
    public string FolderDisplayName => string.IsNullOrEmpty(SelectedFolderPath) ? "" : Path.GetFileName(SelectedFolderPath);

    private string _userInstruction = string.Empty;
    public string UserInstruction
    {
        get => _userInstruction;
        set => Set(nameof(UserInstruction), ref _userInstruction, value);
    }

    /// <summary>
    /// Read only when ScanCurrentFolderAsync calls the service, so toggling it takes effect on the
    /// next scan, for example through ScanFolderCommand.
    /// </summary>
    private bool _includeSubfolders;
    public bool IncludeSubfolders
    {
        get => _includeSubfolders;
        set => Set(nameof(IncludeSubfolders), ref _includeSubfolders, value);
    }

    private string _statusMessage = string.Empty;
    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            Set(nameof(StatusMessage), ref _statusMessage, value);
            RaisePropertyChanged(nameof(HasStatusMessage));
        }
    }
    public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

    private int _fileCount;
    public int FileCount
    {
        get => _fileCount;
        set
        {
            Set(nameof(FileCount), ref _fileCount, value);
            RaisePropertyChanged(nameof(FileCountDisplay));
        }
    }
    /// <summary>
    /// Empty at zero so the label disappears rather than showing "0 files".
    /// </summary>
    public string FileCountDisplay => FileCount > 0 ? $"{FileCount} files" : "";

    private int _operationCount;
    public int OperationCount
    {
        get => _operationCount;
        set
        {
            Set(nameof(OperationCount), ref _operationCount, value);
            RaisePropertyChanged(nameof(OperationCountDisplay));
            RaisePropertyChanged(nameof(HasOperations));
        }
    }
    /// <summary>
    /// Set only from PlannedOperations.Count after plan generation, or reset to zero by a scan or
    /// ClearCommand.
    /// </summary>
    public string OperationCountDisplay => OperationCount > 0 ? $"{OperationCount} operations planned" : "";
    public bool HasOperations => OperationCount > 0;

    private int _progressValue;
    public int ProgressValue
    {
        get => _progressValue;
        set => Set(nameof(ProgressValue), ref _progressValue, value);
    }

    /// <summary>
    /// Placeholder until ExecutePlanCommand sets it to the number of selected operations.
    /// </summary>
    private int _progressMax = 100;
    public int ProgressMax
    {
        get => _progressMax;
        set => Set(nameof(ProgressMax), ref _progressMax, value);
    }

    private bool _showProgress;
    public bool ShowProgress
    {
        get => _showProgress;
        set => Set(nameof(ShowProgress), ref _showProgress, value);
    }

    private bool _hasPlan;
    public bool HasPlan
    {
        get => _hasPlan;
        set => Set(nameof(HasPlan), ref _hasPlan, value);
    }

    private bool _canUndo;
    public bool CanUndo
    {
        get => _canUndo;
        set => Set(nameof(CanUndo), ref _canUndo, value);
    }

    private string _planSummary = string.Empty;
    public string PlanSummary
    {
        get => _planSummary;
        set => Set(nameof(PlanSummary), ref _planSummary, value);
    }

    /// <summary>
    /// Filled only by ScanCurrentFolderAsync; ParseOrganizationPlan resolves file names from the AI
    /// reply against this list.
    /// </summary>
    public ObservableCollection<FileOrganizationItem> ScannedFiles { get; } = new();
    public ObservableCollection<PlannedOperation> PlannedOperations { get; } = new();
    public ObservableCollection<OrganizerChatMessage> ChatMessages { get; } = new();

    #endregion

    /// <summary>
    /// Used only as a gate in SelectFolderCommand: when it returns a root, the picker is tied to
    /// App.MainWindow's handle, not to the root itself.
    /// </summary>
    public Func<Microsoft.UI.Xaml.XamlRoot> GetXamlRootCallback;
    /// <summary>
    /// Invoked after scan, plan and execution messages are added so the view can reveal the newest
    /// entry.
    /// </summary>
    public Action ScrollToBottomCallback;

    // Undo stack: list of (destination, origin) pairs per execution batch
    private readonly Stack<List<(string CurrentPath, string OriginalPath)>> _undoStack = new();

    /// <summary>
    /// Created anew at the start of each plan generation and each execution; scans and undo never
    /// check it, so CancelCommand does not stop them.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    #region Commands

    /// <summary>
    /// Public fields assigned in InitCommands, so they are null until the constructor has run.
    /// </summary>
    public SimpleCommand SelectFolderCommand;
    public SimpleCommand ScanFolderCommand;
    public SimpleCommand GeneratePlanCommand;
    public SimpleCommand ExecutePlanCommand;
    public SimpleCommand CancelCommand;
    public SimpleCommand ClearCommand;
    public SimpleCommand SelectAllCommand;
    public SimpleCommand DeselectAllCommand;
    public SimpleCommand UndoLastCommand;
    public SimpleCommand BrowseDesktopCommand;

    #endregion

    public AIDesktopOrganizerPageViewModel(
        INavigation navigation,
        ICustomEvent customEvent,
        IAIDesktopOrganizerService organizerService)
    {
        Navigation = navigation;
        this.customEvent = customEvent;
        this.organizerService = organizerService;
        UseLocalDispather = false;

        // Must run in the constructor because the commands are fields, not properties built on
        // demand.
        InitCommands();
    }

    private void InitCommands()
    {
        SelectFolderCommand = new SimpleCommand(async _ =>
        {
            try
            {
                var folderPicker = new FolderPicker();
                folderPicker.SuggestedStartLocation = PickerLocationId.Desktop;
                // A folder picker needs a non-empty type filter; "*" accepts every type.
                folderPicker.FileTypeFilter.Add("*");

                if (GetXamlRootCallback?.Invoke() is not null)
                {
                    // In a desktop WinUI app a picker must be initialized with a window handle
                    // before it is shown.
                    var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
                    WinRT.Interop.InitializeWithWindow.Initialize(folderPicker, hwnd);
                }

                var folder = await folderPicker.PickSingleFolderAsync();
                // A cancelled pick returns null, leaving the current folder and scan untouched.
                if (folder is not null)
                {
                    SelectedFolderPath = folder.Path;
                    await ScanCurrentFolderAsync();
                }
            }
            catch (Exception ex)
            {
                AddChatMessage("System", $"Error selecting folder: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
            }
        });

        BrowseDesktopCommand = new SimpleCommand(async _ =>
        {
            try
            {
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // If the desktop folder does not exist nothing changes and no message is shown.
                if (Directory.Exists(desktopPath))
                {
                    SelectedFolderPath = desktopPath;
                    await ScanCurrentFolderAsync();
                }
            }
            catch (Exception ex)
            {
                AddChatMessage("System", $"Error accessing desktop: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
            }
        });

        ScanFolderCommand = new SimpleCommand(async _ =>
        {
            if (!HasSelectedFolder) return;
            await ScanCurrentFolderAsync();
        });

        GeneratePlanCommand = new SimpleCommand(async _ =>
        {
            // A plan needs scanned files, because ParseOrganizationPlan looks up each named file
            // in ScannedFiles.
            if (!HasSelectedFolder || ScannedFiles.Count == 0) return;

            // Both scopes end when the handler returns, including on the early return after an
            // empty reply.
            using var busy = MakeBusy();
            using var op = customEvent.StartOp(nameof(AIDesktopOrganizerPageViewModel) + "_" + nameof(GeneratePlanCommand));
            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                RelativeProgress?.Start();

                StatusMessage = "Analyzing files with AI...";

                try
                {
                    // The echoed text falls back to a default sentence, but the service still
                    // receives UserInstruction as entered, even when blank.
                    AddChatMessage("You", string.IsNullOrWhiteSpace(UserInstruction) ? "Organize these files into logical categories" : UserInstruction,
                                   "\uE77B", Microsoft.UI.Colors.DodgerBlue);

                    // The snapshot keeps the list passed to the service fixed while the call is
                    // awaited.
                    var filesToOrganize = ScannedFiles.ToList();
                    var aiResponse = await organizerService.GenerateOrganizationPlanAsync(
                        SelectedFolderPath,
                        filesToOrganize,
                        UserInstruction,
                        _cancellationTokenSource.Token);

                    // A null or empty reply ends the run here, leaving PlannedOperations and
                    // HasPlan as they were.
                    if (string.IsNullOrEmpty(aiResponse))
                    {
                        AddChatMessage("AI", "Failed to generate an organization plan. Please try again.", "\uE799", Microsoft.UI.Colors.OrangeRed);
                        StatusMessage = "Plan generation failed";
                        return;
                    }

                    // Parsing runs before the raw reply is shown, so any parse warning appears
                    // above the AI text in the chat.
                    ParseOrganizationPlan(aiResponse);
                    AddChatMessage("AI", aiResponse, "\uE799", Microsoft.UI.Colors.MediumPurple);

                    ScrollToBottomCallback?.Invoke();
                    StatusMessage = $"Plan ready: {PlannedOperations.Count} operations";
                    OperationCount = PlannedOperations.Count;
                    // A reply that yields no usable operations leaves HasPlan false even though
                    // generation succeeded.
                    HasPlan = PlannedOperations.Count > 0;
                }
                catch (OperationCanceledException)
                {
                    // Raised when CancelCommand cancels the token passed to the service.
                    StatusMessage = "Plan generation cancelled";
                    AddChatMessage("System", "Operation cancelled by user.", "\uE783", Microsoft.UI.Colors.Gray);
                }
                catch (Exception ex)
                {
                    StatusMessage = $"Error: {ex.Message}";
                    AddChatMessage("System", $"Error generating plan: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
                    op.AddUpdate("error", ex.Message);
                }
                finally
                {
                    // Stopped in every outcome, including the early return for an empty reply.
                    RelativeProgress?.Stop();
                }
            }
            finally { }
        });

        ExecutePlanCommand = new SimpleCommand(async _ =>
        {
            // Guard only on the planned count; an all-deselected plan is handled below with a
            // message.
            if (PlannedOperations.Count == 0) return;

            using var busy = MakeBusy();
            using var op = customEvent.StartOp(nameof(AIDesktopOrganizerPageViewModel) + "_" + nameof(ExecutePlanCommand));
            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                RelativeProgress?.Start();

                var selectedOps = PlannedOperations.Where(o => o.IsSelected).ToList();
                if (selectedOps.Count == 0)
                {
                    AddChatMessage("System", "No operations selected. Select at least one operation to execute.", "\uE783", Microsoft.UI.Colors.Orange);
                    // This return happens before the inner try, whose finally would otherwise stop
                    // the progress indicator.
                    RelativeProgress?.Stop();
                    return;
                }

                ShowProgress = true;
                ProgressMax = selectedOps.Count;
                ProgressValue = 0;
                StatusMessage = $"Executing 0/{selectedOps.Count} operations...";

                // Track for undo
                var undoBatch = new List<(string CurrentPath, string OriginalPath)>();

                int successCount = 0;
                int failCount = 0;

                try
                {
                    foreach (var plannedOp in selectedOps)
                    {
                        // Cancellation is checked only between operations; the file operation call
                        // receives no token, so one in progress always finishes.
                        _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                        // With folder "C:\\Work", destination "Images" and file "a.png" this gives
                        // "C:\\Work\\Images\\a.png"; a rooted destination folder would make
                        // Path.Combine drop the earlier parts, which the next check rejects.
                        var destPath = Path.Combine(SelectedFolderPath, plannedOp.DestinationFolder, plannedOp.FileName);

                        // Both ends are checked again at run time; a rejected row still advances
                        // progress so the counter reaches the total.
                        if (!IsWithinFolder(SelectedFolderPath, destPath) || !IsWithinFolder(SelectedFolderPath, plannedOp.SourcePath))
                        {
                            plannedOp.Status = "Failed";
                            failCount++;
                            AddChatMessage("System", $"Failed: {plannedOp.FileName} - path is outside the selected folder", "\uE783", Microsoft.UI.Colors.OrangeRed);
                            ProgressValue++;
                            StatusMessage = $"Executing {ProgressValue}/{selectedOps.Count} operations...";
                            continue;
                        }

                        // The destination folder name doubles as the category recorded on the
                        // operation.
                        var operation = new FileOperation
                        {
                            SourcePath = plannedOp.SourcePath,
                            DestinationPath = destPath,
                            OperationType = string.Equals(plannedOp.Operation, "copy", StringComparison.OrdinalIgnoreCase) ? FileOperationType.Copy : FileOperationType.Move,
                            Category = plannedOp.DestinationFolder
                        };

                        var result = await organizerService.ExecuteFileOperationAsync(operation);

                        if (result.Success)
                        {
                            plannedOp.Status = "Done";
                            successCount++;
                            // A copy is recorded with a null original, which tells UndoLastCommand
                            // to delete the copy instead of moving it back.
                            undoBatch.Add((result.Operation.DestinationPath, operation.OperationType == FileOperationType.Copy ? null : result.Operation.SourcePath));
                        }
                        else
                        {
                            plannedOp.Status = "Failed";
                            failCount++;
                            AddChatMessage("System", $"Failed: {plannedOp.FileName} - {result.ErrorMessage}", "\uE783", Microsoft.UI.Colors.OrangeRed);
                        }

                        ProgressValue++;
                        StatusMessage = $"Executing {ProgressValue}/{selectedOps.Count} operations...";
                    }

                    // Store undo batch
                    if (undoBatch.Count > 0)
                    {
                        // Only successful operations enter the batch, and an all-failed run pushes
                        // nothing and leaves CanUndo unchanged.
                        _undoStack.Push(undoBatch);
                        CanUndo = true;
                    }

                    var summary = $"Organization complete: {successCount} succeeded, {failCount} failed";
                    StatusMessage = summary;
                    AddChatMessage("AI", summary, "\uE73E", Microsoft.UI.Colors.LimeGreen);
                    ScrollToBottomCallback?.Invoke();

                    op.AddUpdate("success_count", successCount.ToString());
                    op.AddUpdate("fail_count", failCount.ToString());
                }
                catch (OperationCanceledException)
                {
                    StatusMessage = "Execution cancelled";
                    AddChatMessage("System", $"Cancelled. {successCount} operations completed before cancellation.", "\uE783", Microsoft.UI.Colors.Orange);
                }
                catch (Exception ex)
                {
                    StatusMessage = $"Error: {ex.Message}";
                    AddChatMessage("System", $"Execution error: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
                    op.AddUpdate("error", ex.Message);
                }
                finally
                {
                    // Runs after success, cancellation or error, so the bar never stays visible
                    // after a run.
                    ShowProgress = false;
                    RelativeProgress?.Stop();
                }
            }
            finally { }
        });

        CancelCommand = new SimpleCommand(_ =>
        {
            // Does nothing before the first generation or execution; after a run ends it cancels
            // an already finished source without effect.
            _cancellationTokenSource?.Cancel();
        });

        ClearCommand = new SimpleCommand(_ =>
        {
            // The selected folder and the undo stack are kept, so UndoLastCommand still works
            // after clearing.
            ScannedFiles.Clear();
            PlannedOperations.Clear();
            ChatMessages.Clear();
            FileCount = 0;
            OperationCount = 0;
            HasPlan = false;
            PlanSummary = string.Empty;
            StatusMessage = string.Empty;
            UserInstruction = string.Empty;
        });

        SelectAllCommand = new SimpleCommand(_ =>
        {
            // Selection only affects which rows ExecutePlanCommand runs; the plan itself is
            // unchanged.
            foreach (var op in PlannedOperations)
                op.IsSelected = true;
        });

        DeselectAllCommand = new SimpleCommand(_ =>
        {
            foreach (var op in PlannedOperations)
                op.IsSelected = false;
        });

        // Reverses batches newest first, one batch per invocation, because _undoStack is last-in
        // first-out.
        UndoLastCommand = new SimpleCommand(async _ =>
        {
            if (_undoStack.Count == 0) return;

            using var busy = MakeBusy();
            try
            {
                RelativeProgress?.Start();
                StatusMessage = "Undoing last operation batch...";

                // The batch is popped before processing, so entries that fail here are not retried
                // by a later undo.
                var batch = _undoStack.Pop();
                int undoCount = 0;

                foreach (var (currentPath, originalPath) in batch)
                {
                    try
                    {
                        // Entries whose file no longer exists at its new location are skipped
                        // silently and not counted as restored.
                        if (File.Exists(currentPath))
                        {
                            if (originalPath is null)
                            {
                                File.Delete(currentPath);
                                undoCount++;
                                continue;
                            }

                            // The original directory is recreated in case it was removed after the
                            // move.
                            var originalDir = Path.GetDirectoryName(originalPath);
                            if (!Directory.Exists(originalDir))
                                Directory.CreateDirectory(originalDir);

                            // File.Move throws if a file already exists at the original path; the
                            // catch below reports it and carries on with the next entry.
                            File.Move(currentPath, originalPath);
                            undoCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        AddChatMessage("System", $"Undo failed for {Path.GetFileName(currentPath)}: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
                    }
                }

                // Clean up empty category folders
                try
                {
                    // Takes the parent folder of each moved file, for example "C:\\Work\\Images"
                    // from "C:\\Work\\Images\\a.png"; only that level is removed, and only when it
                    // holds no files and no folders.
                    var rootDirs = batch.Select(b => Path.GetDirectoryName(b.CurrentPath)).Distinct(StringComparer.OrdinalIgnoreCase);
                    foreach (var dir in rootDirs)
                    {
                        if (Directory.Exists(dir) && Directory.GetFiles(dir).Length == 0 && Directory.GetDirectories(dir).Length == 0)
                            Directory.Delete(dir);
                    }
                }
                catch { /* best effort */ }

                // Stays true while older batches remain on the stack.
                CanUndo = _undoStack.Count > 0;
                StatusMessage = $"Undo complete: {undoCount} files restored";
                AddChatMessage("AI", $"Undo complete: {undoCount} files moved back to original locations.", "\uE7A7", Microsoft.UI.Colors.DodgerBlue);

                // Rescanning refreshes ScannedFiles and also discards the current plan, since its
                // source paths may no longer be valid.
                await ScanCurrentFolderAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = $"Undo error: {ex.Message}";
                AddChatMessage("System", $"Undo error: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
            }
            finally
            {
                RelativeProgress?.Stop();
            }
        });
    }

    /// <summary>
    /// Clears scan results and any plan before the service call, so a failed scan leaves empty
    /// lists rather than stale entries from another folder.
    /// </summary>
    private async Task ScanCurrentFolderAsync()
    {
        using var busy = MakeBusy();
        try
        {
            RelativeProgress?.Start();
            StatusMessage = "Scanning folder...";
            ScannedFiles.Clear();
            PlannedOperations.Clear();
            HasPlan = false;
            OperationCount = 0;

            try
            {
                var files = await organizerService.ScanFolderAsync(SelectedFolderPath, IncludeSubfolders);
                foreach (var f in files)
                    ScannedFiles.Add(f);

                FileCount = files.Count;
                StatusMessage = $"Found {files.Count} files in {Path.GetFileName(SelectedFolderPath)}";

                // Add chat message about scanned files
                var grouped = files.GroupBy(f => f.Category).OrderByDescending(g => g.Count());
                // Builds a count per category, largest first; three Images and one Documents file
                // give "Images: 3, Documents: 1".
                var summary = string.Join(", ", grouped.Select(g => $"{g.Key}: {g.Count()}"));
                AddChatMessage("AI", $"Scanned {files.Count} files.\nCategories: {summary}", "\uE8B7", Microsoft.UI.Colors.MediumPurple);

                ScrollToBottomCallback?.Invoke();
            }
            catch (Exception ex)
            {
                StatusMessage = $"Scan error: {ex.Message}";
                AddChatMessage("System", $"Error scanning folder: {ex.Message}", "\uE783", Microsoft.UI.Colors.OrangeRed);
            }
            finally
            {
                RelativeProgress?.Stop();
            }
        }
        finally { }
    }

    /// <summary>
    /// Cuts from the first '{' to the last '}' so prose or code fences around the JSON are dropped;
    /// "Plan: {...} Done" parses as "{...}". Expects "plan_summary" and an "operations" array whose
    /// items carry "source", "destination_folder", "operation" and "reason".
    /// </summary>
    private void ParseOrganizationPlan(string aiResponse)
    {
        // Cleared first, so a reply that fails to parse leaves an empty plan.
        PlannedOperations.Clear();

        try
        {
            // Extract JSON from response
            var jsonStr = aiResponse;
            var jsonStart = aiResponse.IndexOf('{');
            var jsonEnd = aiResponse.LastIndexOf('}');

            if (jsonStart >= 0 && jsonEnd > jsonStart)
                jsonStr = aiResponse[jsonStart..(jsonEnd + 1)];

            using var doc = System.Text.Json.JsonDocument.Parse(jsonStr);
            var root = doc.RootElement;

            // GetString throws InvalidOperationException for a non-string value, which the
            // JsonException catch below does not handle; it reaches the general catch in
            // GeneratePlanCommand.
            if (root.TryGetProperty("plan_summary", out var summary))
                PlanSummary = summary.GetString() ?? "";

            if (root.TryGetProperty("operations", out var ops) && ops.ValueKind == System.Text.Json.JsonValueKind.Array)
            {
                foreach (var op in ops.EnumerateArray())
                {
                    var sourceName = op.TryGetProperty("source", out var s) ? s.GetString() : null;
                    var destFolder = op.TryGetProperty("destination_folder", out var d) ? d.GetString() : null;
                    // A missing "operation" defaults to "move"; a JSON null yields null, which is
                    // also mapped to "move" when the row is built.
                    var opType = op.TryGetProperty("operation", out var t) ? t.GetString() : "move";
                    var reason = op.TryGetProperty("reason", out var r) ? r.GetString() : "";

                    // Items without a source name or destination folder are dropped silently; the
                    // source path comes from a case-insensitive name match in ScannedFiles, else
                    // from joining the name onto the selected folder.
                    if (!string.IsNullOrEmpty(sourceName) && !string.IsNullOrEmpty(destFolder))
                    {
                        // Find the actual source path
                        var sourceFile = ScannedFiles.FirstOrDefault(f =>
                            f.FileName.Equals(sourceName, StringComparison.OrdinalIgnoreCase))?.FullPath
                            ?? Path.Combine(SelectedFolderPath, sourceName);

                        // Rows are kept only if both ends resolve inside the selected folder,
                        // using the same Combine as ExecutePlanCommand, and the source file still
                        // exists on disk.
                        if (IsWithinFolder(SelectedFolderPath, sourceFile)
                            && IsWithinFolder(SelectedFolderPath, Path.Combine(SelectedFolderPath, destFolder, sourceName))
                            && File.Exists(sourceFile))
                        {
                            PlannedOperations.Add(new PlannedOperation
                            {
                                FileName = sourceName,
                                SourcePath = sourceFile,
                                DestinationFolder = destFolder,
                                Operation = opType ?? "move",
                                Reason = reason ?? "",
                                IsSelected = true
                            });
                        }
                    }
                }
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // If JSON parsing fails, ask user to retry with clearer instructions
            AddChatMessage("System", "Could not parse AI plan as structured data. Review the AI response and try again with clearer instructions.", "\uE783", Microsoft.UI.Colors.Orange);
        }
    }

    /// <summary>
    /// GetFullPath resolves ".." segments before comparing, so "C:\\Work\\..\\Other\\a" is
    /// rejected; the appended separator stops "C:\\Work2\\a" from passing as inside "C:\\Work". The
    /// comparison ignores case, the folder itself does not count as inside, and any path error
    /// returns false.
    /// </summary>
    private static bool IsWithinFolder(string baseFolder, string path)
    {
        try
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
                basePath += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The timestamp is local time in 24-hour form, and each call adds a new brush built from the
    /// given color.
    /// </summary>
    private void AddChatMessage(string header, string content, string icon, Windows.UI.Color color)
    {
        ChatMessages.Add(new OrganizerChatMessage
        {
            Header = header,
            Content = content,
            Icon = icon,
            IconColor = new SolidColorBrush(color),
            Timestamp = DateTime.Now.ToString("HH:mm:ss"),
            Role = header == "You" ? "user" : "assistant"
        });
    }
}
