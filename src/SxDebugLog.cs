namespace WhisperUI;

/// <summary>The program's debug log: tagged lines to the debug output and to a log file.</summary>
public static class SxDebugLog
{
    static readonly object _lock = new();

    public static string GetLogPath() => Path.Combine(SettingsAccessor.AppDataFolder, "sx-debug.log");

    public static void Log(string tag, string message)
    {
        var line = $"{DateTime.Now:HH:mm:ss.fff} [{tag}] {message}";
        Debug.WriteLine(line);
        lock (_lock) File.AppendAllText(GetLogPath(), line + Environment.NewLine);
    }
}
