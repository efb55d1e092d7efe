/*
 * Process-wide helpers shared by the UI: a window reference used to give file pickers an owner, a
 * per-user finder cache, an RPC secret and port, and wrappers for opening files, showing text in
 * Notepad and remembering folders. Most methods test AppGlobalSettings platform flags first,
 * taking a plain path or settings route on macOS Skia, iOS or non-Windows hosts and the Windows
 * storage APIs otherwise. Window must be assigned before the picker Initialize extensions run, or
 * InitializeCore leaves the pickers without an owner window.
 */
using System.Diagnostics;
using System.Threading;
using bosxixi.Toolkit14;
using MoviesFinder;
using SystemExtension = System.SystemExtension;
using Windows.UI.Notifications;
using Microsoft.Win32;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using WhisperUI;
namespace WhisperUI;

public static class GlobalApp
{
    public static string Host;
    /// <summary>
    /// Parses the same fixed string on every read, so every access returns an equal value.
    /// </summary>
    public static Guid CurrentGuid => Guid.Parse("00000000-0000-0000-0000-000000000002");
    /// <summary>
    /// Read by InitializeCore to obtain a native window handle; while null, picker initialization
    /// is skipped.
    /// </summary>
    public static Object Window;
    /// <summary>
    /// Custom TimeSpan format with escaped separators; 1 h 2 min 3 s 4 ms formats as 01:02:03.004.
    /// </summary>
    public const string TIMESPANFORMAT = @"hh\:mm\:ss\.fff";
    /// <summary>
    /// Keyed by "UserID_ProfileID", holding one finder per user and profile pair.
    /// </summary>
    private static ConcurrentDictionary<string, FinderServiceX> _cachedFinder = new();

    /// <summary>
    /// For user 5 and profile 2 the key is "5_2"; the first read creates the finder, later reads
    /// reuse it. Under concurrent first reads the factory may run more than once, but only one
    /// stored instance is returned.
    /// </summary>
    public static FinderServiceX Finder =>
        _cachedFinder.GetOrAdd($"{AppGlobalSettings.UserID}_{AppGlobalSettings.ProfileID}", _ => FinderServiceX.Create(
            AppGlobalSettings.UserID, AppGlobalSettings.ProfileID));

    public static FontFamily SymbolFontFamily =>
        Microsoft.UI.Xaml.Application.Current.Resources["SymbolThemeFontFamily"] as FontFamily;
    

    public static ResourceDictionary Resources => Application.Current.Resources;

    /// <summary>
    /// The three Initialize overloads all route to InitializeCore so each picker kind is bound to
    /// the app window the same way.
    /// </summary>
    public static void Initialize(this Windows.Storage.Pickers.FileOpenPicker picker)
        => InitializeCore(picker);

    public static void Initialize(this Windows.Storage.Pickers.FileSavePicker picker)
        => InitializeCore(picker);

    public static void Initialize(this Windows.Storage.Pickers.FolderPicker picker)
        => InitializeCore(picker);

    /// <summary>
    /// Null gives false. On Uno 5 macOS only a non-empty path is required; on other Uno 5 hosts the
    /// path must also exist on disk; elsewhere StorageFile.IsAvailable is used, falling back to
    /// File.Exists when that property throws NotImplementedException.
    /// </summary>
    public static bool IsAvailable(this Windows.Storage.StorageFile file)
    {
        if (file is not null)
        {
            if (AppGlobalSettings.IsUno5App)
            {
                if (AppGlobalSettings.IsSkiaMacOSApp)
                {
                    return file.Path.IsNotEmptyItems();
                }
                else
                {
                    if (file.Path.IsNotEmptyItems())
                    {
                        if (System.IO.File.Exists(file.Path))
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            try { return file.IsAvailable; }
            catch (NotImplementedException) { return System.IO.File.Exists(file.Path); }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Takes the object to bind; it gets the native handle of Window and associates it with the
    /// picker.
    /// </summary>
    public static void InitializeCore(object picker)
    {
        if (Window is not null)
        {
            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(Window);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        }
    }

    /// <summary>
    /// Created once per process from 32 cryptographically random bytes, giving 64 uppercase hex
    /// characters.
    /// </summary>
    public static string RpcSecret = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
    public static string RpcPort;

    public static async Task WriteAllTextAsync(string path, string contents,
        CancellationToken cancellationToken = default)
    {
        await File.WriteAllTextAsync(path, contents, cancellationToken);
    }

    /// <summary>
    /// Empty paths do nothing. Directories and files both launch through a URI built from the path
    /// on iOS and macOS Skia; on other hosts the path is first resolved to a StorageFolder or
    /// StorageFile and handed to the launcher.
    /// </summary>
    public static async Task OpenFileAsync(string path)
    {
        if (path.IsNotEmptyItems())
        {
            if (System.IO.Directory.Exists(path))
            {
                
                if (AppGlobalSettings.IsIOSApp || AppGlobalSettings.IsSkiaMacOSApp)
                {
                    await Windows.System.Launcher.LaunchUriAsync(new System.Uri(path));
                }
                else
                {
                    var folder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(path);
                    await Windows.System.Launcher.LaunchFolderAsync(folder);
                }
            }
            else
            {
                if (AppGlobalSettings.IsIOSApp || AppGlobalSettings.IsSkiaMacOSApp)
                {
                    await Windows.System.Launcher.LaunchUriAsync(new System.Uri(path));
                }
                else
                {
                    var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
                    await Windows.System.Launcher.LaunchFileAsync(file);
                }
            }
        }
    }

    /// <summary>
    /// False on macOS Skia; otherwise true only when notepad.exe exists at the fixed System32 path.
    /// </summary>
    public static bool HasNotepad
    {
        get
        {
            if (AppGlobalSettings.IsSkiaMacOSApp)
            {
                return false;
            }
            else
            {
                return System.IO.File.Exists(@"C:\Windows\System32\notepad.exe");
            }
        }
    }

    /// <summary>
    /// On macOS Skia the text is written to a new temporary .txt file, which is then opened through
    /// OpenFileAsync.
    /// </summary>
    public static void DisplayNotePad(this string text)
    {
        if (AppGlobalSettings.IsSkiaMacOSApp)
        {
            string fileName = SystemExtension.GetTmpFileWithExtension("txt");
            System.IO.File.WriteAllText(fileName, text);
            OpenFileAsync(fileName);
        }
        else
        {
            // On Windows, empty text returns early. Text naming an existing file opens that file
            // directly, for example "C:\log.txt"; any other text is written to a temporary file
            // first.
            if (text.IsEmptyItems())
                return;
            var notepadPath = @"C:\Windows\System32\notepad.exe";
            if (System.IO.File.Exists(text))
            {
                Process.Start(notepadPath, text);
            }
            else
            {
                var tmpFile = System.IO.Path.GetTempFileName();
                File.WriteAllText(tmpFile, text);
                Process.Start(notepadPath, tmpFile);
            }
        }
    }

    #region FutureAccessList

    /// <summary>
    /// On macOS Skia or non-Windows hosts, entries live in settings under "FutureAccessList_" plus
    /// the key, and removal stores an empty string rather than deleting the setting.
    /// </summary>
    public static void RemoveFutureAccessList(string key)
    {
        if (AppGlobalSettings.IsSkiaMacOSApp || !OperatingSystem.IsWindows())
        {
            AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_" + key, System.String.Empty);
        }
        else
        {
            Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.Remove(key);
        }
    }

    /// <summary>
    /// The two AddUpdate overloads behave alike: off Windows they store the item's path in
    /// settings, on Windows they add or replace the token in the system future-access list.
    /// </summary>
    public static void AddUpdateFutureAccessList(string key, Windows.Storage.StorageFolder value)
    {
        if (AppGlobalSettings.IsSkiaMacOSApp || !OperatingSystem.IsWindows())
        {
            AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_" + key, value.Path);
        }
        else
        {
            Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.AddOrReplace(key, value);
        }
    }

    public static void AddUpdateFutureAccessList(string key, Windows.Storage.IStorageItem value)
    {
        if (AppGlobalSettings.IsSkiaMacOSApp || !OperatingSystem.IsWindows())
        {
            AppGlobalSettings.CurrentSettingsAccessor.SetValue("FutureAccessList_" + key, value.Path);
        }
        else
        {
            Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.AddOrReplace(key, value);
        }
    }

    /// <summary>
    /// Off Windows this returns the stored path, which is empty after a removal; on Windows it
    /// returns the folder path for a token that is present in the list.
    /// </summary>
    public static async Task<string> GetFutureAccessListFolderAsync(string key)
    {
        if (AppGlobalSettings.IsSkiaMacOSApp || !OperatingSystem.IsWindows())
        {
            return AppGlobalSettings.CurrentSettingsAccessor.GetValue("FutureAccessList_" + key);
        }

        // When no entry matches, FirstOrDefault yields a default entry with a null Token instead
        // of throwing.
        if (Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList.Entries.FirstOrDefault(c =>
                c.Token == key).Token.IsNotEmptyItems())
        {
            return (await Windows.Storage.AccessCache.StorageApplicationPermissions.FutureAccessList
                .GetFolderAsync(key))?.Path;
        }

        return null;
    }

    #endregion
}
