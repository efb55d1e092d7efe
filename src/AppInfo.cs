namespace WhisperUI;

/// <summary>
/// The app identity, which picks the sub-app (AppGlobalSettings.Is...App). It comes from the
/// command-line argument --app=NAME or the environment variable WHISPERUI_APP.
/// </summary>
public static class AppInfo
{
    static string? _packageFamilyName;

    public static string PackageFamilyName
    {
        get => _packageFamilyName ??= Environment.GetCommandLineArgs()
                   .FirstOrDefault(a => a.StartsWith("--app=", StringComparison.Ordinal))?["--app=".Length..]
               ?? Environment.GetEnvironmentVariable("WHISPERUI_APP")
               ?? string.Empty;
        set => _packageFamilyName = value;
    }

    public static string PackageDisplayName => PackageFamilyName.Split('_')[0];
}
