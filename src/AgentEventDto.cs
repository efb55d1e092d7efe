/*
 * Holds one event as two settable strings, a type and content, both null until assigned.
 */
namespace WhisperUI
{
    public class AgentEventDto
    {
        public string Type { get; set; }
        public string Content { get; set; }
    }
}
