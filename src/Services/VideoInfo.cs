namespace WhisperUI.Services
{
    /// <summary>What AskTube knows of a loaded video.</summary>
    public class VideoInfo
    {
        public string Title { get; set; }
        public string Channel { get; set; }
        public string Duration { get; set; }
        public long ViewCount { get; set; }
        public string Description { get; set; }
        public string UploadDate { get; set; }
        public List<string> Subtitles { get; set; }
    }
}
