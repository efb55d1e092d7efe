namespace WhisperUI;

public static class MessageItemExtension
{
    extension(MessageItem item)
    {
        /// <summary>Whether the bubble is still being filled from the model's answer.</summary>
        public bool HasMessageGenerator => item.MessageGenerator != null;
    }
}
