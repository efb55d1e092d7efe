// Stand-ins of the outside services the program calls, which can't be had. One loopback web
// server; each service is a class implementing IStandIn (its routes), found by reflection.
// Chat completions (POST /v1/chat/completions, OpenAI shape) are answered by the first
// IChatResponder that answers the request; they compute the answer from the request.
using System.Text.Json.Nodes;

namespace ServiceStandIns;

public interface IStandIn
{
    void Map(WebApplication app);
}

public interface IChatResponder
{
    /// <summary>The answer to the conversation, or null when this responder doesn't handle it.</summary>
    string? Answer(ChatRequest request);
}

/// <summary>A chat completion request: its messages (role, text, attached data URLs).</summary>
public record ChatRequest(string? Model, IReadOnlyList<ChatMessage> Messages)
{
    public string System => string.Join("\n", Messages.Where(m => m.Role == "system").Select(m => m.Text));
    public string LastUser => Messages.LastOrDefault(m => m.Role == "user")?.Text ?? string.Empty;
}

public record ChatMessage(string Role, string Text, IReadOnlyList<string> DataUrls);

public static class StandInServer
{
    /// <summary>Starts the server on 127.0.0.1 at the port (0: any free port) and returns it.</summary>
    public static async Task<WebApplication> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        foreach (var type in typeof(StandInServer).Assembly.GetTypes()
                     .Where(t => typeof(IStandIn).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
            ((IStandIn)Activator.CreateInstance(type)!).Map(app);
        app.MapPost("/v1/chat/completions", async (HttpRequest http) =>
        {
            var body = JsonNode.Parse(await new StreamReader(http.Body).ReadToEndAsync())!;
            var request = ParseChat(body);
            var answer = Responders.Select(r => r.Answer(request)).FirstOrDefault(a => a != null)
                         ?? "I am a stand-in of the chat service and have no answer for: " + request.LastUser;
            return Results.Json(new
            {
                id = Guid.NewGuid().ToString("N"),
                @object = "chat.completion",
                model = request.Model,
                choices = new[] { new { index = 0, message = new { role = "assistant", content = answer }, finish_reason = "stop" } },
                usage = new { prompt_tokens = request.Messages.Sum(m => m.Text.Length / 4), completion_tokens = answer.Length / 4 }
            });
        });
        await app.StartAsync();
        return app;
    }

    /// <summary>The address the server listens on, e.g. http://127.0.0.1:5199.</summary>
    public static string Address(this WebApplication app) => app.Urls.First();

    static readonly IChatResponder[] Responders = typeof(StandInServer).Assembly.GetTypes()
        .Where(t => typeof(IChatResponder).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
        .Select(t => (IChatResponder)Activator.CreateInstance(t)!).ToArray();

    static ChatRequest ParseChat(JsonNode body)
    {
        var messages = new List<ChatMessage>();
        foreach (var m in body["messages"]?.AsArray() ?? new JsonArray())
        {
            var role = m?["role"]?.GetValue<string>() ?? "user";
            var content = m?["content"];
            if (content is JsonArray parts)
            {
                var text = string.Join("\n", parts.Where(p => p?["type"]?.GetValue<string>() == "text").Select(p => p!["text"]!.GetValue<string>()));
                var urls = parts.Where(p => p?["type"]?.GetValue<string>() == "image_url").Select(p => p!["image_url"]!["url"]!.GetValue<string>()).ToList();
                messages.Add(new ChatMessage(role, text, urls));
            }
            else messages.Add(new ChatMessage(role, content?.GetValue<string>() ?? string.Empty, []));
        }
        return new ChatRequest(body["model"]?.GetValue<string>(), messages);
    }
}
