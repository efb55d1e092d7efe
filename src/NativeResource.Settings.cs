namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>Points a settings page at the native libraries of this platform: the page's own ones are used here.</summary>
    public static void ReplaceNativeLibrary(SetttingsGroup? group) { }
}
