/*
 * Exercises four tool pages through their view models against the real file system: the OTP
 * authenticator's code generation, otpauth URI parsing and JSON store, the disk analyzer's scan,
 * sort and navigation, the in-memory file vault and RAM disk, and the disk benchmark. A helper
 * class points local app data at a per-process temp folder, makes fresh folders and files of given
 * sizes, and polls until background work ends. Scans and benchmarks run in the background, so the
 * tests that start them wait on IsScanning or IsRunning before reading results. OTP tests that
 * touch the store file hold one lock and reset the file first.
 */
using bosxixi.Toolkit14;
using System.Runtime.CompilerServices;
using Xunit;

namespace WhisperUI.Tests;

/// <summary>
/// Helpers shared by the test classes below; its module initializer runs once when the assembly
/// loads, before any test.
/// </summary>
static class VaultOtpDiskEnvironment
{
    /// <summary>Keeps the files the jobs write under LocalApplicationData in a folder of the test run.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // The process id keeps concurrent runs apart; on Unix .NET resolves LocalApplicationData
        // from XDG_DATA_HOME, so the OTP store lands under this folder.
        var data = Path.Combine(Path.GetTempPath(), "whisperui-localdata-" + Environment.ProcessId);
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
    }

    internal static string NewFolder()
    {
        // A new GUID per call gives each test an empty folder, so a scan or benchmark sees only
        // what that test wrote.
        var dir = Path.Combine(Path.GetTempPath(), "whisperui-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    internal static void WriteFile(string path, int size)
    {
        // Creates missing parent folders first, so nested paths such as docs/sub/x.log can be
        // written in one call; the contents are zero bytes and only the size matters.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, new byte[size]);
    }

    internal static void WaitUntil(Func<bool> done, int seconds = 20)
    {
        // Polls every 20 ms and throws TimeoutException once the deadline passes, so a hung
        // background job fails the test instead of blocking it; benchmark tests pass 60 or 180
        // seconds.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            Thread.Sleep(20);
        }
    }
}

public class OtpAuthenticatorTests
{
    // RFC 4226 / RFC 6238 test secrets, Base32-encoded.
    const string Sha1Secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ"; // "12345678901234567890"
    const string Sha256Secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZA"; // 32 bytes
    const string Sha512Secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNA"; // 64 bytes

    /// <summary>
    /// Serializes the tests that read or rewrite the one store file, since a new view model reads
    /// whatever the file holds.
    /// </summary>
    static readonly object StoreLock = new();

    /// <summary>
    /// The store file the view model reads and writes, resolved under the temp folder set by the
    /// module initializer.
    /// </summary>
    static string StorageFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "otp-accounts.json");

    [Fact]
    public void AddedAccountShowsTheTotpCodeOfTheCurrentStepAndIsStoredForTheNextStart()
    {
        lock (StoreLock)
        {
            // Starting from no file means no accounts, so HasAccounts is false and Export has
            // nothing to export.
            File.Delete(StorageFile);
            var vm = new DesktopOTPAuthenticatorPageViewModel();
            Assert.False(vm.HasAccounts);
            // Export's message stays on screen past the timer's ticks.
            vm.ExportCommand.Execute(null);
            Thread.Sleep(1500);
            Assert.Equal("DesktopOTPAuthenticator_NothingToExport".Translate(), vm.StatusText);

            // The page's timer walks the accounts on the UI thread: change them there too.
            IOC.RunAtUI(() => vm.AddAccount("ACME", "alice@example.com", Sha1Secret, 8, 30, "SHA1"));

            // The loop repeats until the time step read before and after GenerateCode agree, so
            // the code is known to belong to step even if a 30-second boundary passes mid-call;
            // for example, at Unix time 1700000009 the step is 1700000009 / 30 = 56666666.
            var added = Assert.Single(vm.Accounts);
            long step;
            do
            {
                step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
                added.GenerateCode();
            } while (step != DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
            // A TOTP code is the HOTP code with the counter set to the time step, so an HOTP item
            // with the same secret, digits and counter must show the same code.
            var sameStepAsHotp = new OTPAccountItem { Secret = Sha1Secret, Digits = 8, OtpType = "hotp", Counter = step };
            sameStepAsHotp.GenerateCode();
            Assert.Equal(sameStepAsHotp.CurrentCode, added.CurrentCode);
            Assert.True(vm.HasAccounts);

            // A fresh view model reads the saved file, proving AddAccount persisted the issuer,
            // account name, secret and digits.
            var reloaded = new DesktopOTPAuthenticatorPageViewModel();
            var stored = Assert.Single(reloaded.Accounts);
            Assert.Equal(("ACME", "alice@example.com", Sha1Secret, 8), (stored.Issuer, stored.AccountName, stored.Secret, stored.Digits));

            // RFC 6238 vector: T = 59 s is time step 1.
            stored.OtpType = "hotp";
            stored.Counter = 1;
            stored.GenerateCode();
            Assert.Equal("94287082", stored.CurrentCode);
            // Eight digits are shown as two groups of four separated by a space.
            Assert.Equal("9428 7082", stored.FormattedCode);

            // Deleting through the item's own command removes it from the view model that loaded
            // it and from the file, as the third, fresh view model shows.
            IOC.RunAtUI(() => stored.DeleteCommand.Execute(null));
            Assert.Empty(reloaded.Accounts);
            Assert.Empty(new DesktopOTPAuthenticatorPageViewModel().Accounts);
        }
    }

    [Theory]
    [InlineData(0, "755224")]
    [InlineData(1, "287082")]
    [InlineData(2, "359152")]
    [InlineData(3, "969429")]
    [InlineData(4, "338314")]
    [InlineData(5, "254676")]
    [InlineData(6, "287922")]
    [InlineData(7, "162583")]
    [InlineData(8, "399871")]
    [InlineData(9, "520489")]
    public void HotpCodeFollowsTheCounter(long counter, string expected)
    {
        // Digits is not set, so the default of six digits applies; each counter value gives its
        // own code.
        var item = new OTPAccountItem { Secret = Sha1Secret, OtpType = "hotp", Counter = counter };
        item.GenerateCode();
        Assert.Equal(expected, item.CurrentCode);
    }

    [Theory]
    [InlineData(Sha256Secret, "SHA256", 1L, "46119246")]
    [InlineData(Sha512Secret, "SHA512", 1L, "90693936")]
    [InlineData(Sha1Secret, "sha1", 37037036L, "07081804")]
    public void Rfc6238VectorsForEachAlgorithm(string secret, string algorithm, long step, string expected)
    {
        // Algorithm names are matched without regard to case, as the lowercase sha1 row shows;
        // each row's secret is sized for its hash.
        var item = new OTPAccountItem { Secret = secret, Digits = 8, Algorithm = algorithm, OtpType = "hotp", Counter = step };
        item.GenerateCode();
        Assert.Equal(expected, item.CurrentCode);
    }

    [Fact]
    public void SecretWithoutBase32LettersGivesAnErrorCode()
    {
        // None of these characters is in the Base32 alphabet, so decoding fails and the code reads
        // ERROR.
        var item = new OTPAccountItem { Secret = "0189!" };
        item.GenerateCode();
        Assert.Equal("ERROR", item.CurrentCode);
    }

    [Fact]
    public void OtpAuthUriGivesIssuerAccountAndParameters()
    {
        // The label's issuer prefix, percent-decoded, wins over the issuer parameter; the
        // algorithm is upper-cased and the absent period defaults to 30.
        var a = DesktopOTPAuthenticatorPageViewModel.ParseOtpAuthUri(
            "otpauth://hotp/ACME%20Co:john@example.com?secret=JBFHX9CSUMMI2IFV&issuer=Other&digits=8&counter=42&algorithm=sha256");
        Assert.Equal(("ACME Co", "john@example.com", "JBFHX9CSUMMI2IFV"), (a.Issuer, a.AccountName, a.Secret));
        Assert.Equal(("hotp", 8, 30, "SHA256", 42L), (a.OtpType, a.Digits, a.Period, a.Algorithm, a.Counter));

        // Without a label prefix the issuer parameter is used; without either, the issuer falls
        // back to the account name.
        var noPrefix = DesktopOTPAuthenticatorPageViewModel.ParseOtpAuthUri("otpauth://totp/bob?secret=ABC&issuer=Site&period=60");
        Assert.Equal(("Site", "bob", 60), (noPrefix.Issuer, noPrefix.AccountName, noPrefix.Period));
        Assert.Equal("bob", DesktopOTPAuthenticatorPageViewModel.ParseOtpAuthUri("otpauth://totp/bob?secret=ABC").Issuer);
    }

    [Theory]
    [InlineData("not a uri")]
    [InlineData("https://totp/alice?secret=ABC")]
    public void TextThatIsNotAnOtpAuthUriIsRejected(string text)
    {
        // Both plain text and a URI with another scheme give null rather than a partial account.
        Assert.Null(DesktopOTPAuthenticatorPageViewModel.ParseOtpAuthUri(text));
    }

    [Fact]
    public void BadOrMissingNumbersFallBackToSixDigitsAndThirtySeconds()
    {
        // A non-numeric digits value and a negative period are replaced by the defaults 6 and 30,
        // and a missing algorithm becomes SHA1.
        var a = DesktopOTPAuthenticatorPageViewModel.ParseOtpAuthUri("otpauth://totp/x?secret=ABC&digits=eight&period=-5");
        Assert.Equal((6, 30, "SHA1"), (a.Digits, a.Period, a.Algorithm));
    }

    [Fact]
    public void ExportedUriParsesBackToTheSameAccount()
    {
        var original = new OTPAccountItem
        {
            Issuer = "My Bank", AccountName = "me@x.org", Secret = "JBSW Y3DP", Digits = 8,
            Period = 60, Algorithm = "SHA512", OtpType = "hotp", Counter = 7
        };
        // The round trip keeps the space and at sign in the label and every parameter, but the
        // space inside the secret is dropped, giving JBSWY3DP.
        var uri = DesktopOTPAuthenticatorPageViewModel.BuildOtpAuthUri(original);
        var back = DesktopOTPAuthenticatorPageViewModel.ParseOtpAuthUri(uri);
        Assert.Equal(("My Bank", "me@x.org", "JBSWY3DP", 8, 60, "SHA512", "hotp", 7L),
            (back.Issuer, back.AccountName, back.Secret, back.Digits, back.Period, back.Algorithm, back.OtpType, back.Counter));
    }

    [Fact]
    public void SearchShowsMatchingAccountsAndClearingItShowsAllAgain()
    {
        lock (StoreLock)
        {
            File.Delete(StorageFile);
            var vm = new DesktopOTPAuthenticatorPageViewModel();
            IOC.RunAtUI(() =>
            {
                // The search matches issuer or account name without regard to case: "git" keeps
                // the first and third accounts, in the order they were added.
                vm.AddAccount("GitHub", "dev", Sha1Secret);
                vm.AddAccount("Google", "mail", Sha1Secret);
                vm.AddAccount("Bank", "github-user", Sha1Secret);
                vm.SearchText = "git";
            });
            Assert.Equal(new[] { "GitHub", "Bank" }, vm.Accounts.Select(a => a.Issuer));
            IOC.RunAtUI(() => vm.SearchText = "");
            Assert.Equal(3, vm.Accounts.Count);

            // An account added while a search hides others is saved beside them.
            IOC.RunAtUI(() =>
            {
                vm.SearchText = "git";
                vm.AddAccount("GitLab", "ops", Sha1Secret);
                vm.SearchText = "";
            });
            // Clearing the search restores the full list in insertion order with the later account
            // last, and a fresh view model finds all four in the file.
            Assert.Equal(new[] { "GitHub", "Google", "Bank", "GitLab" }, vm.Accounts.Select(a => a.Issuer));
            Assert.Equal(4, new DesktopOTPAuthenticatorPageViewModel().Accounts.Count);
            File.Delete(StorageFile);
        }
    }

    [Fact]
    public void UnreadableStoreIsKeptAsideWhenANewAccountIsSaved()
    {
        lock (StoreLock)
        {
            // The store holds text that is not JSON before the view model loads it.
            File.WriteAllText(StorageFile, "not json");
            var vm = new DesktopOTPAuthenticatorPageViewModel();
            IOC.RunAtUI(() => vm.AddAccount("ACME", "alice", Sha1Secret));

            // On save the unreadable file is kept aside as a .bak copy with its text unchanged,
            // and the new store holds only the added account.
            var kept = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(StorageFile)!, "otp-accounts.json.*.bak"));
            Assert.Equal("not json", File.ReadAllText(kept));
            Assert.Single(new DesktopOTPAuthenticatorPageViewModel().Accounts);
            // Removes both files so later tests start without them.
            File.Delete(kept);
            File.Delete(StorageFile);
        }
    }
}

public class FastDiskAnalyzerTests
{
    /// <summary>
    /// Builds 26 files in 2 folders: big.bin of 100000 bytes at the root, 24 notes of 1000 + 10·i
    /// bytes (1000 to 1230, together 26760) in docs, and a 5000-byte log in docs/sub.
    /// </summary>
    static string MakeTree()
    {
        var root = VaultOtpDiskEnvironment.NewFolder();
        VaultOtpDiskEnvironment.WriteFile(Path.Combine(root, "big.bin"), 100_000);
        for (int i = 0; i < 24; i++)
            VaultOtpDiskEnvironment.WriteFile(Path.Combine(root, "docs", $"note{i:D2}.txt"), 1000 + i * 10);
        VaultOtpDiskEnvironment.WriteFile(Path.Combine(root, "docs", "sub", "x.log"), 5000);
        return root;
    }

    static void Scan(FastDiskAnalyzerPageViewModel vm, string path)
    {
        // The drive item's root path may be any folder; the scan runs in the background, so the
        // helper waits until IsScanning clears.
        vm.SelectedDrive = new DriveInfoItem { RootPath = path, DisplayName = path };
        vm.ScanCommand.Execute(null);
        VaultOtpDiskEnvironment.WaitUntil(() => !vm.IsScanning);
    }

    [Fact]
    public void ScanOfAFolderGivesItsSizeTreeTopFilesAndTotalsByExtension()
    {
        var root = MakeTree();
        var vm = new FastDiskAnalyzerPageViewModel();

        Scan(vm, root);

        Assert.Equal(string.Format("FastDiskAnalyzer_ScanComplete".Translate(), root), vm.StatusText);
        // 26 files and 2 folders, matching the tree built above.
        Assert.Equal(string.Format("FastDiskAnalyzer_FilesAndFolders".Translate(), "26", "2"), vm.TotalFilesDisplay);

        // docs totals 26760 + 5000 = 31760 bytes and the root 131760; items are listed largest
        // first.
        Assert.Equal(new[] { ("big.bin", 100_000L, false), ("docs", 31_760L, true) },
            vm.FolderItems.Select(f => (f.Name, f.Size, f.IsDirectory)));
        Assert.Equal(Path.Combine(root, "docs"), vm.FolderItems[1].FullPath);
        // big.bin's share is 100000 / 131760 × 100 ≈ 75.9 percent of the scanned total.
        Assert.Equal(100_000 / 131_760.0 * 100, vm.FolderItems[0].Percentage, 6);

        // Top files are capped at 20: big.bin, x.log, then the 18 largest notes, 1230 down to
        // 1060.
        Assert.Equal(20, vm.TopFiles.Count);
        Assert.Equal((Path.Combine(root, "big.bin"), "big.bin", 100_000L), (vm.TopFiles[0].FullPath, vm.TopFiles[0].FileName, vm.TopFiles[0].Size));
        Assert.Equal(("x.log", 5000L), (vm.TopFiles[1].FileName, vm.TopFiles[1].Size));
        Assert.Equal(Enumerable.Range(0, 18).Select(i => 1230L - i * 10), vm.TopFiles.Skip(2).Select(t => t.Size));

        // Extension totals are ordered by size, and their percents add up to 100.
        Assert.Equal(new[] { (".bin", 100_000L, 1), (".txt", 26_760L, 24), (".log", 5000L, 1) },
            vm.FileTypeStats.Select(s => (s.Category, s.TotalSize, s.FileCount)));
        Assert.Equal(100.0, vm.FileTypeStats.Sum(s => s.Percent), 6);

        vm.SelectedFolderItem = vm.FolderItems[1];
        // The handler acts on SelectedFolderItem, so null sender and arguments are enough to
        // descend into docs.
        vm.OnItemDoubleTapped(null!, null!);
        // docs lists sub plus the 24 notes; sub's 5000 bytes put it first.
        Assert.Equal(25, vm.FolderItems.Count);
        Assert.Equal(("sub", 5000L, 1), (vm.FolderItems[0].Name, vm.FolderItems[0].Size, vm.FolderItems[0].FileCount));
        // Going up shows the root listing again, largest first.
        vm.NavigateUpCommand.Execute(null);
        Assert.Equal("big.bin", vm.FolderItems[0].Name);
    }

    [Fact]
    public void SortToggleListsSmallestFirst()
    {
        var vm = new FastDiskAnalyzerPageViewModel();
        Scan(vm, MakeTree());
        // One toggle flips to ascending order: docs (31760) before big.bin (100000).
        vm.SortBySizeCommand.Execute(null);
        Assert.Equal(new[] { "docs", "big.bin" }, vm.FolderItems.Select(f => f.Name));
    }

    [Fact]
    public void DeletedFileStaysGoneWhenTheListIsSortedAgain()
    {
        var root = MakeTree();
        var vm = new FastDiskAnalyzerPageViewModel();
        Scan(vm, root);
        File.Delete(Path.Combine(root, "big.bin"));
        // RefreshAfterDelete drops the file from the kept scan results, so re-sorting, which
        // rebuilds the list, does not bring it back.
        vm.RefreshAfterDelete(Path.Combine(root, "big.bin"));
        vm.SortBySizeCommand.Execute(null);
        Assert.Equal(new[] { ("docs", 31_760L) }, vm.FolderItems.Select(f => (f.Name, f.Size)));
    }

    [Fact]
    public void ScanOfAMissingFolderFailsToStart()
    {
        var vm = new FastDiskAnalyzerPageViewModel();
        // A root path that does not exist fails before any scan, leaving the list empty.
        Scan(vm, Path.Combine(VaultOtpDiskEnvironment.NewFolder(), "missing"));
        Assert.Equal("FastDiskAnalyzer_FailedToStart".Translate(), vm.StatusText);
        Assert.Empty(vm.FolderItems);
    }

    [Fact]
    public void ScanWithoutDriveOrFolderAsksForOne()
    {
        // With no drive or folder selected the command only sets a prompt.
        var vm = new FastDiskAnalyzerPageViewModel { SelectedDrive = null };
        vm.ScanCommand.Execute(null);
        Assert.Equal("FastDiskAnalyzer_PleaseSelect".Translate(), vm.StatusText);
    }

    [Fact]
    public void CancelledScanReportsCancelledAndShowsNoResult()
    {
        var root = VaultOtpDiskEnvironment.NewFolder();
        // 4000 one-byte files in 40 folders make the scan long enough for the cancel issued right
        // after start to land mid-scan.
        for (int d = 0; d < 40; d++)
            for (int f = 0; f < 100; f++)
                VaultOtpDiskEnvironment.WriteFile(Path.Combine(root, $"d{d}", $"f{f}.dat"), 1);
        var vm = new FastDiskAnalyzerPageViewModel();
        vm.SelectedDrive = new DriveInfoItem { RootPath = root };

        vm.ScanCommand.Execute(null);
        vm.CancelScanCommand.Execute(null);
        VaultOtpDiskEnvironment.WaitUntil(() => !vm.IsScanning);

        // A cancelled scan publishes neither the folder list nor the top files.
        Assert.Equal("FastDiskAnalyzer_Cancelled".Translate(), vm.StatusText);
        Assert.Empty(vm.FolderItems);
        Assert.Empty(vm.TopFiles);
    }
}

public class DramFileVaultTests
{
    [Fact]
    public void FilesPutInTheVaultAreListedExportedRemovedAndWiped()
    {
        var dir = VaultOtpDiskEnvironment.NewFolder();
        var a = Path.Combine(dir, "a.txt");
        var b = Path.Combine(dir, "b.bin");
        File.WriteAllText(a, "secret notes");
        File.WriteAllBytes(b, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
        var vm = new DRAMFileVaultPageViewModel();
        vm.StartVault();
        try
        {
            Assert.True(vm.IsVaultRunning);
            // AddFile returns a positive id on success and a negative one on failure.
            Assert.True(vm.AddFile(a) > 0);
            Assert.True(vm.AddFile(b) > 0);

            // Entries keep the order they were added in; a.txt holds 12 bytes.
            Assert.Equal(new[] { ("a.txt", 12L), ("b.bin", 3000L) }, vm.Entries.Select(e => (e.Name, e.Size)));
            Assert.True(vm.HasEntries);
            // 12 + 3000 = 3012 bytes, and 3012 / 1024 ≈ 2.94 KB of a 4.00 GB capacity with 2
            // entries; UsedPercent divides by 4 GiB, 4294967296 bytes.
            Assert.Equal(string.Format("DRAMFileVault_CapacityText".Translate(), "2.94 KB", "4.00 GB", 2), vm.CapacityText);
            Assert.Equal(3012 / 4294967296.0 * 100, vm.UsedPercent, 9);

            var exported = Path.Combine(dir, "out.bin");
            // ExportEntry returns 0 on success and writes the stored bytes back unchanged.
            Assert.Equal(0, vm.ExportEntry(vm.Entries[1].Id, exported));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(exported));

            // RemoveCommand takes the entry to remove as its parameter.
            vm.RemoveCommand.Execute(vm.Entries[0]);
            Assert.Equal("b.bin", Assert.Single(vm.Entries).Name);

            vm.AddFile(a);
            // Wiping clears every entry and resets the usage figure to zero.
            vm.WipeAllCommand.Execute(null);
            Assert.Empty(vm.Entries);
            Assert.False(vm.HasEntries);
            Assert.Equal(0, vm.UsedPercent);
        }
        finally { vm.ShutdownVault(); }
        Assert.False(vm.IsVaultRunning);
    }

    [Fact]
    public void AddingAMissingFileStartsTheVaultAndReportsTheError()
    {
        var vm = new DRAMFileVaultPageViewModel();
        try
        {
            // Adding to a vault that was not started starts it; the failure gives a negative id
            // and a status naming the file.
            var id = vm.AddFile(Path.Combine(VaultOtpDiskEnvironment.NewFolder(), "missing.txt"));
            Assert.True(id < 0);
            Assert.True(vm.IsVaultRunning);
            Assert.StartsWith("Add failed: ", vm.StatusText);
            Assert.Contains("missing.txt", vm.StatusText);
            Assert.Empty(vm.Entries);
        }
        finally { vm.ShutdownVault(); }
    }

    [Fact]
    public void ExportOfAnUnknownEntryFailsWithTheReason()
    {
        var vm = new DRAMFileVaultPageViewModel();
        vm.StartVault();
        try
        {
            // The page exports off the UI thread and shows the reason on it.
            int rc = 0;
            TestEnvironment.OffTheUiThread(() => rc = vm.ExportEntry(9999, Path.Combine(VaultOtpDiskEnvironment.NewFolder(), "x")));
            Assert.NotEqual(0, rc);
            // The vault's reason text is formatted into the translated failure message.
            Assert.Equal(string.Format("DRAMFileVault_ExportFailed".Translate(), "no entry with id 9999"), vm.StatusText);
        }
        finally { vm.ShutdownVault(); }
    }

    [Fact]
    public void MountedRamDiskReportsUsedAndCapacityAndUnmountWipesIt()
    {
        // Size index 0 mounts a 1.00 GB drive shown with the letter R, and the size picker is
        // locked while it is mounted.
        var vm = new DRAMFileVaultPageViewModel { SelectedDriveSizeIndex = 0 };
        vm.MountDriveAsync().GetAwaiter().GetResult();
        Assert.True(vm.IsDriveMounted, vm.DriveStatusText);
        Assert.False(vm.IsSizePickerEnabled);
        var folder = "/dev/shm/ixrevik-ramdisk-R";
        try
        {
            Assert.Equal(string.Format("DRAMFileVault_MountedAs".Translate(), 'R', "1.00 GB"), vm.DriveStatusText);
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), new byte[1 << 20]);
            // Writing 1 << 20 bytes (1 MiB) shows as 1.00 MB used; the stats refresh in the
            // background, so the test polls for them.
            VaultOtpDiskEnvironment.WaitUntil(() => vm.DriveStatsText.StartsWith("1.00 MB / 1.00 GB"));
        }
        finally { vm.UnmountDriveAsync().GetAwaiter().GetResult(); }
        Assert.False(vm.IsDriveMounted);
        Assert.Equal("DRAMFileVault_UnmountedWiped".Translate(), vm.DriveStatusText);
        // Unmounting wipes the drive's files as well as marking it unmounted.
        Assert.False(File.Exists(Path.Combine(folder, "data.bin")));
    }
}

public class FastDiskBenchmarkTests
{
    [Fact]
    public void BenchmarkOfAFolderFillsReadAndWriteSpeedsOfAllFourTests()
    {
        var root = VaultOtpDiskEnvironment.NewFolder();
        var vm = new FastDiskBenchmarkPageViewModel
        {
            SelectedDrive = new BenchDriveItem { RootPath = root },
            SelectedSizeIndex = 0,
        };

        // Start returns with IsRunning already true; the run finishes in the background, allowed
        // up to 180 seconds.
        vm.StartCommand.Execute(null);
        Assert.True(vm.IsRunning);
        VaultOtpDiskEnvironment.WaitUntil(() => !vm.IsRunning, 180);

        Assert.Equal("FastDiskBenchmark_Complete".Translate(), vm.StatusText);
        Assert.Equal(100, vm.ProgressPercent);
        // Four rows come in a fixed order, each named by its test and detail.
        Assert.Equal(new[] { "SEQ1M Q8T1", "SEQ1M Q1T1", "RND4K Q32T1", "RND4K Q1T1" },
            vm.ResultRows.Select(r => r.TestName + " " + r.TestDetail));
        foreach (var row in vm.ResultRows)
        {
            // Every row must get a parsed speed above zero and an IOPS line for both read and
            // write.
            Assert.True(double.Parse(row.ReadMbps) > 0, row.TestName + row.TestDetail);
            Assert.True(double.Parse(row.WriteMbps) > 0, row.TestName + row.TestDetail);
            Assert.Matches(@"^\d+ IOPS$", row.ReadSub);
            Assert.Matches(@"^\d+ IOPS$", row.WriteSub);
        }
        // The benchmark's working folder under the target is left with no files.
        Assert.Empty(Directory.GetFiles(Path.Combine(root, "sxdiskbench")));
    }

    [Fact]
    public void StoppedBenchmarkReportsCancelledAndLeavesNoSpeeds()
    {
        var vm = new FastDiskBenchmarkPageViewModel
        {
            SelectedDrive = new BenchDriveItem { RootPath = VaultOtpDiskEnvironment.NewFolder() },
            SelectedSizeIndex = 0,
        };

        vm.StartCommand.Execute(null);
        // Stopping right after start cancels the run, and the rows keep the dash placeholder for
        // both speeds.
        vm.StopCommand.Execute(null);
        VaultOtpDiskEnvironment.WaitUntil(() => !vm.IsRunning, 60);

        Assert.Equal("FastDiskBenchmark_Cancelled".Translate(), vm.StatusText);
        Assert.All(vm.ResultRows, r => Assert.Equal(("—", "—"), (r.ReadMbps, r.WriteMbps)));
    }

    [Fact]
    public void BenchmarkWithoutTargetAsksForOne()
    {
        var vm = new FastDiskBenchmarkPageViewModel { SelectedDrive = null };
        vm.StartCommand.Execute(null);
        // With no target the benchmark never starts and only a prompt is shown.
        Assert.False(vm.IsRunning);
        Assert.Equal("FastDiskBenchmark_NoTarget".Translate(), vm.StatusText);
    }
}
