/*
 * Gives the locations of aria2c's files under the app data folder and makes sure on each read that
 * they exist: the aria2 folder, its Downloads folder, an empty session file and a default config.
 * That config keeps the RPC listener local, loads and saves the session file, and downloads into
 * Downloads.
 */
namespace WhisperUI;

/// <summary>Where the program keeps the files of its bundled tools.</summary>
public static partial class FileSystemService
{
    public record Aria2cFileLocations(string Folder, string ConfFile, string SessionFile, string DownloadFolder);

    /// <summary>aria2c's folder under the app data: its config (written with defaults when missing), session and default download folder.</summary>
    public static Aria2cFileLocations Aria2cLocations
    {
        get
        {
            var folder = Directory.CreateDirectory(Path.Combine(SettingsAccessor.AppDataFolder, "aria2")).FullName;
            var locations = new Aria2cFileLocations(folder, Path.Combine(folder, "aria2.conf"), Path.Combine(folder, "aria2.session"),
                Directory.CreateDirectory(Path.Combine(folder, "Downloads")).FullName);
            // The session file is created empty so that the config's input-file entry names an
            // existing file.
            if (!File.Exists(locations.SessionFile)) File.WriteAllText(locations.SessionFile, string.Empty);
            // The config is only written when it is missing, so edits to it persist, and changing
            // these defaults leaves an existing config as it is.
            if (!File.Exists(locations.ConfFile))
            {
                File.WriteAllLines(locations.ConfFile, new[]
                {
                    $"dir={locations.DownloadFolder}",
                    "enable-rpc=true",
                    "rpc-allow-origin-all=true",
                    "rpc-listen-all=false",
                    "rpc-listen-port=6800",
                    "rpc-secret=replaced-at-start",
                    "continue=true",
                    "max-concurrent-downloads=5",
                    "max-connection-per-server=8",
                    "min-split-size=1M",
                    "file-allocation=none",
                    "auto-file-renaming=true",
                    $"input-file={locations.SessionFile}",
                    $"save-session={locations.SessionFile}",
                    "save-session-interval=60",
                    "bt-save-metadata=true",
                    "seed-time=0",
                });
            }
            return locations;
        }
    }
}
