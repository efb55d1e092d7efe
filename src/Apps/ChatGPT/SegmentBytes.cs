/*
 * Plain data shape for a transcript: a language plus segments, each with string start and end
 * times, text and an untyped lines value.
 */
namespace WhisperUI.Apps.ChatGPT
{
    public class SegmentBytes
    {
        public SegmentBytes.Segment[] segments { get; set; }

        public string language { get; set; }

        public class Segment
        {
            public string startTime { get; set; }

            public string endTime { get; set; }

            public string text { get; set; }

            public object lines { get; set; }
        }
    }

}
