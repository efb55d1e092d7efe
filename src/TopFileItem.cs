namespace WhisperUI
{
    /// <summary>
    /// One of the largest files found by a disk scan.
    /// </summary>
    public class TopFileItem
    {
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }

        public string SizeDisplay => DiskFolderItem.FormatBytes(Size);
    }
}
