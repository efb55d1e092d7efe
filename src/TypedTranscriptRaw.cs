/*
 * Data shape for a transcript: a language plus an array of segments, each holding float start and
 * end times, text, and word entries with their own times.
 */
namespace WhisperUI
{
    public class TypedTranscriptRaw
    {
        public SegmentRaw[] segments { get; set; }
        public string language { get; set; }

        public class SegmentRaw
        {
            public float start { get; set; }
            public float end { get; set; }
            public string text { get; set; }
            public SegmentWord[] words { get; set; }
        }

        public class SegmentWord
        {
            public float start { get; set; }
            public float end { get; set; }
            public string word { get; set; }
        }
    }
}
