namespace WhisperUI;

public static partial class NativeResource
{
    /// <summary>The demo face photo the face blend page's "Try demo" button loads as the source.</summary>
    public static string FaceFusion_demo_jpg => Path.Combine(appxFolder, "facefusion", "demo.jpg");

    /// <summary>The demo video the face blend page's "Try demo" button loads as the target.</summary>
    public static string FaceFusion_demo_mp4 => Path.Combine(appxFolder, "facefusion", "demo.mp4");
}
