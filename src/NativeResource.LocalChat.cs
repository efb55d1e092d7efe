namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>Points the settings group's native library entries at this build's libraries; the groups here name none.</summary>
    public static void ReplaceNativeLibrary(this SetttingsGroup settings)
    {
    }
}
