/*
 * Builds one OpenAI-style chat request per call, posts it and returns the text of the first
 * choice. The message list is the system message, then the stored turns when useStoredConversation
 * is set, then the new user turn. Only calls with that flag read or extend the per-instance
 * conversation, and they extend it only after a reply has been parsed, so the history lasts as
 * long as the service instance.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace WhisperUI.Services;

/// <summary>Sends a completion request to the chat service and returns its answer.</summary>
public interface IChatbotService
{
    Task<string> SendCompletionAsync(string userMessage, string systemMessage,
        List<(string name, byte[] content, string mimeType)>? attachments, bool useStoredConversation);
}

/// <summary>
/// Talks to an OpenAI-style chat service (POST {AppGlobalSettings.ChatbotServiceUrl}/v1/chat/completions).
/// Attachments go as data URLs; with useStoredConversation the earlier turns go along too.
/// </summary>
public class ChatbotService : IChatbotService
{
    /// <summary>
    /// Shared by every instance; the five-minute timeout covers each whole request.
    /// </summary>
    static readonly HttpClient httpClient = new() { Timeout = TimeSpan.FromMinutes(5) };
    readonly List<JsonObject> conversation = new();

    public async Task<string> SendCompletionAsync(string userMessage, string systemMessage,
        List<(string name, byte[] content, string mimeType)>? attachments, bool useStoredConversation)
    {
        var content = new JsonArray { new JsonObject { ["type"] = "text", ["text"] = userMessage } };
        // Each attachment is sent as an image_url part whatever its type, e.g. "a b.txt" as
        // text/plain gives data:text/plain;name=a%20b.txt;base64,...
        foreach (var (name, bytes, mimeType) in attachments ?? [])
            content.Add(new JsonObject
            {
                ["type"] = "image_url",
                ["image_url"] = new JsonObject { ["url"] = $"data:{mimeType};name={Uri.EscapeDataString(name)};base64,{Convert.ToBase64String(bytes)}" }
            });
        var user = new JsonObject { ["role"] = "user", ["content"] = content };

        var messages = new JsonArray { new JsonObject { ["role"] = "system", ["content"] = systemMessage } };
        if (useStoredConversation)
            foreach (var turn in conversation) messages.Add(turn.DeepClone());
        // A JsonNode can have only one parent, so clones go into the request array and the stored
        // objects stay unattached for later calls.
        messages.Add(user.DeepClone());

        var request = new JsonObject { ["model"] = AppGlobalSettings.ChatbotModel, ["messages"] = messages, ["stream"] = false };
        using var response = await httpClient.PostAsJsonAsync(
            AppGlobalSettings.ChatbotServiceUrl.TrimEnd('/') + "/v1/chat/completions", request);
        // A failing status throws here, before the conversation is touched, so a failed call
        // leaves the stored history unchanged.
        response.EnsureSuccessStatusCode();
        var body = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        var answer = body?["choices"]?[0]?["message"]?["content"]?.GetValue<string>() ?? string.Empty;

        if (useStoredConversation)
        {
            conversation.Add(user);
            conversation.Add(new JsonObject { ["role"] = "assistant", ["content"] = answer });
        }
        return answer;
    }
}
