/*
 * Card data for one image in the batch resizer: the original size and file info are set once,
 * while the new size and the status raise change notifications for the bound card.
 */
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace WhisperUI;

/// <summary>One image card in the batch resizer's list.</summary>
public class BatchImageItem : ViewModelBase
{
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public int OriginalWidth { get; set; }
    public int OriginalHeight { get; set; }
    public long FileSizeBytes { get; set; }
    public BitmapImage Thumbnail { get; set; }

    private int _newWidth;
    private int _newHeight;
    /// <summary>
    /// Both setters also announce NewDimensionsText, which is computed from them.
    /// </summary>
    public int NewWidth { get => _newWidth; set { Set(ref _newWidth, value); RaisePropertyChanged(nameof(NewDimensionsText)); } }
    public int NewHeight { get => _newHeight; set { Set(ref _newHeight, value); RaisePropertyChanged(nameof(NewDimensionsText)); } }

    private string _statusIcon;
    private Brush _statusColor;
    public string StatusIcon { get => _statusIcon; set => Set(ref _statusIcon, value); }
    public Brush StatusColor { get => _statusColor; set => Set(ref _statusColor, value); }

    public string DimensionsText => $"{OriginalWidth} × {OriginalHeight}";
    public string NewDimensionsText => $"→ {NewWidth} × {NewHeight}";
    /// <summary>
    /// Below 1 MiB the size shows in KB, otherwise in MB, with at most one decimal: 512000 bytes
    /// gives "500 KB" and 1572864 gives "1.5 MB".
    /// </summary>
    public string FileSizeText => FileSizeBytes < 1024 * 1024
        ? $"{FileSizeBytes / 1024.0:0.#} KB"
        : $"{FileSizeBytes / (1024.0 * 1024.0):0.#} MB";
}
