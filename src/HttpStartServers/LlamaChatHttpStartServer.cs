/*
 * The local LLM server the chat pages talk to, on loopback at GlobalApp.Host:
 *   GET  /api/llama/paths   the .gguf model files it can answer with (JSON array of paths)
 *   hub  /api/chatHub       ReceiveMessage(sid, word) for each word of an answer
 *   POST /api/llama/ask?id={session}&sid={stream}   body AskBody; returns the full answer as a JSON string
 * Answers come from the chat service (IChatbotService), one conversation per session id, and are
 * sent to the hub word by word, at a model's pace, before the full answer is returned.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WhisperUI.Services;

namespace WhisperUI.HttpStartServers;

public class LlamaChatHttpStartServer : IHttpStartServer, ICanUseGPU
{
    private WebApplication _app;
    private readonly ConcurrentDictionary<string, IChatbotService> _conversations = new ConcurrentDictionary<string, IChatbotService>();

    public bool UseGPU { get; set; }

    public class ChatHub : Microsoft.AspNetCore.SignalR.Hub
    {
    }

    public Inssm GetCreateNssm()
    {
        return null;
    }

    public async Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback)
    {
        await StartServerAsync();
        callback?.Invoke(new SystemProcessRunner.ProcessRunnerResult { ExitCode = 0, Output = GlobalApp.Host });
    }

    public async Task CancelAsync()
    {
        if (_app != null)
        {
            await _app.StopAsync();
        }
    }

    public async Task StartServerAsync()
    {
        if (_app != null)
        {
            // Already running: the chat pages talk to it, whatever server set the host since.
            GlobalApp.Host = _app.Urls.First();
            return;
        }

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        var app = builder.Build();

        app.UseWebSockets();
        app.MapHub<ChatHub>("/api/chatHub");
        // No model file: an empty answer, which the page reads as "no model yet".
        app.MapGet("/api/llama/paths", () => GetModelPaths() is { Length: > 0 } paths ? Results.Json(paths) : Results.Text(string.Empty));
        app.MapPost("/api/llama/ask", async (string id, string sid, AskBody body, IHubContext<ChatHub> hub) =>
        {
            // The page sends the current model's folder: the model is the picked file in it.
            var modelFile = Directory.Exists(body.ModelPath) ? AppGlobalSettings.GetLlamaModelPath : body.ModelPath;
            var model = modelFile.IsNotEmptyItems() ? new FileInfo(modelFile).Name : "none";
            var system = body.SystemPrompt.IfEmptyUse($"You are the local language model {model}, answering the user in a chat.");
            var chat = _conversations.GetOrAdd(id ?? string.Empty, _ => IOC.Container.GetInstance<IChatbotService>());
            var answer = await chat.SendCompletionAsync(body.Prompt, system, null, true);

            var words = System.Text.RegularExpressions.Regex.Matches(answer, @"\S+\s*");
            foreach (System.Text.RegularExpressions.Match word in words)
            {
                await hub.Clients.All.SendAsync("ReceiveMessage", sid, word.Value);
                // A model's pace: each word reaches the page before the next one and before the full answer.
                await Task.Delay(20);
            }
            return Results.Json(answer);
        });

        await app.StartAsync();
        _app = app;
        GlobalApp.Host = app.Urls.First();
    }

    private static string[] GetModelPaths()
    {
        var paths = new List<string>();
        var current = AppGlobalSettings.GetLlamaModelPath;
        if (current.IsNotEmptyItems())
        {
            paths.Add(current);
        }
        if (Directory.Exists(AppGlobalSettings.LlamaModelsFolder))
        {
            paths.AddRange(Directory.GetFiles(AppGlobalSettings.LlamaModelsFolder, "*.gguf", SearchOption.AllDirectories).Except(paths));
        }
        return paths.ToArray();
    }

    public void Dispose()
    {
        _app?.DisposeAsync().AsTask().Wait();
        _app = null;
    }
}
