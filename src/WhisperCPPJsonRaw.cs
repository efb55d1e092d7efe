/*
 * Data shape for a transcript: a result holding the language and an array of transcription pieces,
 * each with text and a from/to offset pair.
 */
namespace WhisperUI
{
    public class WhisperCPPJsonRaw
    {
        public Result result { get; set; }
        public Transcription[] transcription { get; set; }

        public class Result
        {
            public string language { get; set; }
        }

        public class Transcription
        {
            public Offsets offsets { get; set; }
            public string text { get; set; }
        }

        public class Offsets
        {
            /// <summary>
            /// Offsets are integers, unlike the float times in TypedTranscriptRaw.
            /// </summary>
            public int from { get; set; }
            public int to { get; set; }
        }
    }
}
