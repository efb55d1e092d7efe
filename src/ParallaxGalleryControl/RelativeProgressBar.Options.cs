namespace ParallaxGalleryControl;

public sealed partial class RelativeProgressBar
{
    /// <summary>Set by pages that show the bar's animation over the whole window; kept for them.</summary>
    public bool ShowXamlRootAnimation { get; set; }
}
