using Microsoft.UI.Xaml.Media.Imaging;

namespace WhisperUI;

/// <summary>
/// One input picture of AI PhotoOps: its path, the name shown under it and its thumbnail.
/// </summary>
public class InputImageItem
{
    public string FilePath { get; set; }
    public string FileName { get; set; }
    public BitmapImage Thumbnail { get; set; }
}
