namespace WhisperUI;

/// <summary>One folder or file of a disk scan, with its totals and children.</summary>
public class ScanNode
{
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }
    public int FileCount { get; set; }
    public int FolderCount { get; set; }
    public bool IsDirectory { get; set; }
    public List<ScanNode> Children { get; set; } = new();
}
