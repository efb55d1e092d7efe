namespace WhisperUI
{
    /// <summary>
    /// A drive the disk analyzer can scan.
    /// </summary>
    public class DriveInfoItem
    {
        public string DriveLetter { get; set; }
        public string DisplayName { get; set; }
        public string DriveType { get; set; }
        public long TotalSize { get; set; }
        public long FreeSpace { get; set; }
        public string RootPath { get; set; }

        public override string ToString() => DisplayName;
    }
}
