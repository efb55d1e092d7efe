namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>The speakers' pictures shipped with the program.</summary>
    public static string[] ttsspeakersavatars
    {
        get
        {
            var folder = Path.Combine(appxFolder, "ttsspeakersavatars");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : [];
        }
    }

    /// <summary>The folder of country flag pictures, named by country.</summary>
    public static string getFlagFolder() => Path.Combine(appxFolder, "flags");
}
