using Microsoft.UI.Xaml.Media.Imaging;

namespace WhisperUI;

/// <summary>
/// One picture made on the photo generator page: its place in the history, its thumbnail, the
/// image bytes and the prompt it was made from.
/// </summary>
public class ImageHistoryItem
{
    public int Index { get; set; }
    public BitmapImage Thumbnail { get; set; }
    public byte[] ImageBytes { get; set; }
    public string Prompt { get; set; }
}
