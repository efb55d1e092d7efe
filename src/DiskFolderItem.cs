using System.ComponentModel;

namespace WhisperUI
{
    // =========================================================================
    // SCAN DATA MODELS
    // =========================================================================

    /// <summary>
    /// Represents a file or directory entry.
    /// </summary>
    public class DiskFolderItem
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public long Size { get; set; }
        public double Percentage { get; set; }
        public bool IsDirectory { get; set; }
        public int FileCount { get; set; }
        public int FolderCount { get; set; }

        /// <summary>Human-readable size string like "12.40 MB" or "1.20 GB".</summary>
        public string SizeDisplay => FormatBytes(Size);

        /// <summary>Percentage string like "45.2%".</summary>
        public string PercentDisplay => $"{Percentage:F1}%";

        /// <summary>Glyph icon for the item type.</summary>
        public string IconGlyph => IsDirectory ? "\uE8B7" : "\uE7C3";

        /// <summary>Color hex for the icon.</summary>
        public string IconColor => IsDirectory ? "#FFD700" : "#1E90FF";

        /// <summary>Item count display (e.g., "12 folders, 45 files").</summary>
        public string ItemCountDisplay => IsDirectory ? $"{FolderCount} folders, {FileCount} files" : string.Empty;

        public static string FormatBytes(long bytes)
        {
            if (bytes < 0) return "0 B";
            string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            double d = bytes;
            while (d >= 1024 && i < suffixes.Length - 1) { i++; d /= 1024; }
            return $"{d:F2} {suffixes[i]}";
        }
    }

    /// <summary>
    /// Represents statistics for one file type category.
    /// </summary>
    public class FileTypeStat
    {
        public string Category { get; set; }
        public long TotalSize { get; set; }
        public int FileCount { get; set; }
        public double Percent { get; set; }
        public string ColorHex { get; set; }

        public string SizeDisplay => DiskFolderItem.FormatBytes(TotalSize);
        public string PercentDisplay => $"{Percent:F1}%";
    }
}
