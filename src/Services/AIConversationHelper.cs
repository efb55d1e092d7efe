using System.Text;

namespace WhisperUI.Services;

/// <summary>
/// Keeps a conversation's turns and hands them to the chat service: the earlier turns as an
/// attached conversation_history.txt, and each user message with the helper's instruction.
/// </summary>
public class AIConversationHelper
{
    readonly string instruction;
    readonly List<(string Role, string Content)> messages = new();

    public AIConversationHelper(string instruction) => this.instruction = instruction;

    public int MessageCount => messages.Count;

    public void AddMessage(string role, string content) => messages.Add((role, content));

    public void ClearHistory() => messages.Clear();

    /// <summary>The user message followed by the helper's instruction (and the extra one, if any).</summary>
    public string BuildUserMessageWithInstruction(string message, string? extraInstruction)
    {
        var builder = new StringBuilder(message.TrimEnd());
        builder.AppendLine().AppendLine().Append(instruction);
        if (!string.IsNullOrWhiteSpace(extraInstruction)) builder.AppendLine().Append(extraInstruction);
        return builder.ToString();
    }

    /// <summary>
    /// The last maxMessages turns before the newest one (or all but currentMessage) as
    /// conversation_history.txt; no attachment when there is no earlier turn.
    /// </summary>
    public Task<List<(string name, byte[] content, string mimeType)>> BuildAttachments(string? currentMessage, int maxMessages)
    {
        var earlier = currentMessage == null
            ? messages.Take(Math.Max(0, messages.Count - 1))
            : messages.Where(m => m.Content != currentMessage);
        var history = earlier.TakeLast(maxMessages).ToList();
        var attachments = new List<(string name, byte[] content, string mimeType)>();
        if (history.Count > 0)
        {
            var text = string.Join("\n\n", history.Select(m => $"{m.Role}: {m.Content}"));
            attachments.Add(("conversation_history.txt", Encoding.UTF8.GetBytes(text), "text/plain"));
        }
        return Task.FromResult(attachments);
    }
}
