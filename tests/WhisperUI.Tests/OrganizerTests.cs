/*
 * Drives the desktop organizer view model end to end against the server that AIToolsStandIn
 * starts. Each view-model test scans a fresh temp folder, asks for a plan, runs it and sometimes
 * undoes it, waiting on StatusMessage prefixes because the commands finish in the background.
 * AIToolsStandIn is a collection fixture shared by every class in its collection, and because it
 * writes the global ChatbotServiceUrl, that collection runs without parallelization. The last two
 * tests call the organizer service's ExecuteFileOperationAsync directly, without a plan, to check
 * name clashes and failure results.
 */
using bosxixi.Toolkit14;
using Microsoft.AspNetCore.Builder;
using ServiceStandIns;
using WhisperUI.Services;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>One stand-in server for the AI tool tests; they run alone, since the chat address is a global setting.</summary>
public sealed class AIToolsStandIn : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync and stopped in DisposeAsync; it is null until xUnit has run
    /// InitializeAsync.
    /// </summary>
    WebApplication app = null!;
    public string Url { get; private set; } = "";

    public async Task InitializeAsync()
    {
        app = await StandInServer.StartAsync();
        Url = app.Address();
    }

    public Task DisposeAsync() => app.StopAsync();

    /// <summary>Points the program's chat service at the stand-in.</summary>
    public void Use() => AppGlobalSettings.ChatbotServiceUrl = Url;

    /// <summary>
    /// Each call makes a uniquely named folder under the temp path, so tests never see each other's
    /// files; nothing here deletes the folders.
    /// </summary>
    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "aitools-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Polls condition every 20 ms until it returns true. The condition is checked before the
    /// deadline, so one that is already true returns at once; after seconds (180 by default) a
    /// TimeoutException ends the test.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int seconds = 180)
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
/// Every class tagged with this collection name shares one AIToolsStandIn and runs one at a time,
/// so one test cannot redirect ChatbotServiceUrl while another is using it.
/// </summary>
[CollectionDefinition(nameof(AIToolsStandIn), DisableParallelization = true)]
public class AIToolsStandInCollection : ICollectionFixture<AIToolsStandIn> { }

[Collection(nameof(AIToolsStandIn))]
public class AIDesktopOrganizerTests(AIToolsStandIn standIn)
{
    /// <summary>
    /// Resolves the view model's three dependencies from the IOC container, so the tests run on the
    /// same service registrations as the program.
    /// </summary>
    static AIDesktopOrganizerPageViewModel NewViewModel() => new(
        IOC.Container.GetInstance<INavigation>(),
        IOC.Container.GetInstance<ICustomEvent>(),
        IOC.Container.GetInstance<IAIDesktopOrganizerService>());

    /// <summary>
    /// Sets the folder, runs the scan command, then blocks until StatusMessage starts with "Found",
    /// the prefix a finished scan reports; callers get a view model ready for GeneratePlan.
    /// </summary>
    static AIDesktopOrganizerPageViewModel ScannedFolder(string dir)
    {
        var vm = NewViewModel();
        vm.SelectedFolderPath = dir;
        vm.ScanFolderCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => vm.StatusMessage.StartsWith("Found"));
        return vm;
    }

    /// <summary>
    /// Returns once StatusMessage no longer starts with "Analyzing"; HasPlan and StatusMessage then
    /// tell success from failure.
    /// </summary>
    static void GeneratePlan(AIDesktopOrganizerPageViewModel vm)
    {
        vm.GeneratePlanCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => !vm.StatusMessage.StartsWith("Analyzing"));
    }

    [Fact]
    public void FolderIsOrganizedByThePlanAndUndone()
    {
        // Point the chat service at this fixture's server before any view model talks to it.
        standIn.Use();
        var dir = AIToolsStandIn.NewFolder();
        foreach (var name in new[] { "report.pdf", "notes.txt", "todo.txt", "photo.png" })
            File.WriteAllText(Path.Combine(dir, name), name);
        var vm = ScannedFolder(dir);
        Assert.Equal(4, vm.FileCount);

        GeneratePlan(vm);
        Assert.True(vm.HasPlan, vm.StatusMessage);
        Assert.Equal(4, vm.OperationCount);
        // Four files with three extensions (pdf, txt twice, png) give four operations into three
        // folders named after the upper-case extension.
        Assert.StartsWith("Stand-in plan: 4 files grouped by extension into 3 folders", vm.PlanSummary);

        vm.ExecutePlanCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => vm.StatusMessage.StartsWith("Organization complete"));
        Assert.Equal("Organization complete: 4 succeeded, 0 failed", vm.StatusMessage);
        Assert.Equal("notes.txt", File.ReadAllText(Path.Combine(dir, "TXT files", "notes.txt")));
        Assert.True(File.Exists(Path.Combine(dir, "TXT files", "todo.txt")));
        Assert.True(File.Exists(Path.Combine(dir, "PDF files", "report.pdf")));
        Assert.True(File.Exists(Path.Combine(dir, "PNG files", "photo.png")));
        // Nothing is left at the top level, so all four files moved.
        Assert.Empty(Directory.GetFiles(dir));
        Assert.True(vm.CanUndo);

        // As the asserts below show, undo moves the files back, removes the folders the plan
        // created and rescans, hence the wait for "Found".
        vm.UndoLastCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => vm.StatusMessage.StartsWith("Found"));
        Assert.Equal(new[] { "notes.txt", "photo.png", "report.pdf", "todo.txt" },
            Directory.GetFiles(dir).Select(Path.GetFileName).Order());
        Assert.Empty(Directory.GetDirectories(dir));
        Assert.False(vm.CanUndo);
    }

    [Fact]
    public void UndoKeepsTheUsersOwnEmptyFolders()
    {
        standIn.Use();
        var dir = AIToolsStandIn.NewFolder();
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "n");
        // An empty folder the user made before the scan; undo must remove only the "TXT files"
        // folder and leave this one.
        Directory.CreateDirectory(Path.Combine(dir, "Drafts"));
        var vm = ScannedFolder(dir);
        GeneratePlan(vm);
        vm.ExecutePlanCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => vm.StatusMessage.StartsWith("Organization complete"));

        vm.UndoLastCommand.Execute(null);
        AIToolsStandIn.WaitFor(() => vm.StatusMessage.StartsWith("Found"));
        Assert.True(File.Exists(Path.Combine(dir, "notes.txt")));
        Assert.Equal(new[] { "Drafts" }, Directory.GetDirectories(dir).Select(Path.GetFileName));
    }

    [Fact]
    public void PlannedFileThatIsNoLongerThereIsLeftOutOfThePlan()
    {
        standIn.Use();
        var dir = AIToolsStandIn.NewFolder();
        File.WriteAllText(Path.Combine(dir, "keep.txt"), "k");
        File.WriteAllText(Path.Combine(dir, "gone.txt"), "g");
        var vm = ScannedFolder(dir);
        // Deleted after the scan but before the plan, so the scanned list still names it and the
        // plan has to drop it.
        File.Delete(Path.Combine(dir, "gone.txt"));

        GeneratePlan(vm);
        var op = Assert.Single(vm.PlannedOperations);
        Assert.Equal("keep.txt", op.FileName);
        Assert.Equal("TXT files", op.DestinationFolder);
    }

    [Fact]
    public async Task MoveOntoAnExistingNameGetsANumberedName()
    {
        var dir = AIToolsStandIn.NewFolder();
        Directory.CreateDirectory(Path.Combine(dir, "Docs"));
        File.WriteAllText(Path.Combine(dir, "Docs", "a.txt"), "old");
        File.WriteAllText(Path.Combine(dir, "a.txt"), "new");

        // The destination already holds an a.txt with other content, so the move must pick "a
        // (1).txt" and report that path in result.Operation.
        var result = await IOC.Container.GetInstance<IAIDesktopOrganizerService>().ExecuteFileOperationAsync(new FileOperation
        {
            SourcePath = Path.Combine(dir, "a.txt"),
            DestinationPath = Path.Combine(dir, "Docs", "a.txt"),
            OperationType = FileOperationType.Move
        });

        Assert.True(result.Success);
        Assert.Equal(Path.Combine(dir, "Docs", "a (1).txt"), result.Operation.DestinationPath);
        Assert.Equal("new", File.ReadAllText(result.Operation.DestinationPath));
        Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "Docs", "a.txt")));
    }

    [Fact]
    public async Task CopyOfAMissingFileFailsWithItsMessage()
    {
        var dir = AIToolsStandIn.NewFolder();
        // The source does not exist, so the copy reports Success false with an ErrorMessage naming
        // the file, instead of throwing.
        var result = await IOC.Container.GetInstance<IAIDesktopOrganizerService>().ExecuteFileOperationAsync(new FileOperation
        {
            SourcePath = Path.Combine(dir, "none.txt"),
            DestinationPath = Path.Combine(dir, "Docs", "none.txt"),
            OperationType = FileOperationType.Copy
        });

        Assert.False(result.Success);
        Assert.Contains("none.txt", result.ErrorMessage);
    }
}
