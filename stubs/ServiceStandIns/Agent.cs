// Stand-in of the model endpoints behind the Scorpiox engine (libsx), which POSTs OpenAI-style
// chat completions to {OPENAI_BASE_URL}/chat/completions, here /v1/chat/completions.
// - Quick translator ("Translate the following [from X] to Y. Output ONLY the translation:\n\n<text>"):
//   translated offline by Debian's apertium when the language pair is installed, else a plain
//   stand-in answer: the text marked with the target language, "[fr] <text>", saying so.
// - Coding agent (requests that offer the engine's Bash tool): a request to list files / run a
//   command / ask the user becomes a tool call (Bash with the command, or AskUser) in OpenAI
//   tool_calls shape; after the tool result the answer reports it. Anything else gets the plain
//   answer of the shared chat route.
using System.Diagnostics;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class TranslatorChatResponder : IChatResponder
{
    static readonly Regex Prompt = new(@"^Translate the following (?:from (?<src>.+?) )?to (?<dst>.+?)\. Output ONLY the translation:\n\n(?<text>.*)$", RegexOptions.Singleline);

    public string? Answer(ChatRequest request)
    {
        var m = Prompt.Match(request.LastUser);
        if (!m.Success) return null;
        var text = m.Groups["text"].Value;
        var dst = Language(m.Groups["dst"].Value);
        var src = m.Groups["src"].Success ? Language(m.Groups["src"].Value) : null;
        var translated = src == null || dst == null ? null : Apertium(src.ThreeLetterISOLanguageName + "-" + dst.ThreeLetterISOLanguageName, text);
        return translated ?? $"[{dst?.TwoLetterISOLanguageName ?? m.Groups["dst"].Value}] {text}\n(stand-in translation: no offline {m.Groups["src"].Value} to {m.Groups["dst"].Value} translator here)";
    }

    /// <summary>The language of an English language name ("French" → fr/fra).</summary>
    static CultureInfo? Language(string name) => CultureInfo.GetCultures(CultureTypes.NeutralCultures)
        .FirstOrDefault(c => c.EnglishName == name || c.EnglishName == name.Split(" (")[0]);

    /// <summary>The text translated by apertium's pair (e.g. eng-spa), or null when it's not installed.</summary>
    static string? Apertium(string pair, string text)
    {
        try
        {
            var psi = new ProcessStartInfo("apertium") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add("-u");
            psi.ArgumentList.Add(pair);
            using var p = Process.Start(psi)!;
            p.StandardInput.Write(text);
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode == 0 && output.Trim().Length > 0 ? output.Trim() : null;
        }
        catch (System.ComponentModel.Win32Exception) { return null; }
    }
}

public class CodingAgentStandIn : IStandIn
{
    public void Map(WebApplication app)
    {
        app.Use(async (http, next) =>
        {
            if (http.Request.Method != "POST" || http.Request.Path != "/v1/chat/completions") { await next(); return; }
            http.Request.EnableBuffering();
            var body = JsonNode.Parse(await new StreamReader(http.Request.Body, leaveOpen: true).ReadToEndAsync());
            http.Request.Body.Position = 0;
            var tools = body?["tools"]?.AsArray();
            if (tools == null || !tools.Any(t => t?["function"]?["name"]?.GetValue<string>() == "Bash")) { await next(); return; }
            var message = Answer(body!["messages"]!.AsArray());
            if (message == null) { await next(); return; }
            await http.Response.WriteAsJsonAsync(new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString("N"),
                ["object"] = "chat.completion",
                ["model"] = body["model"]?.GetValue<string>(),
                ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = message["tool_calls"] != null ? "tool_calls" : "stop" }),
                ["usage"] = new JsonObject { ["prompt_tokens"] = body.ToJsonString().Length / 4, ["completion_tokens"] = message.ToJsonString().Length / 4 }
            });
        });
    }

    /// <summary>A tool call, or the report of a tool's result; null for the plain chat answer.</summary>
    static JsonObject? Answer(JsonArray messages)
    {
        var last = messages.Last()!;
        if (last["role"]?.GetValue<string>() == "tool")
        {
            var result = last["content"]?.GetValue<string>() ?? "";
            var answer = last["name"]?.GetValue<string>() == "AskUser"
                ? "You answered: " + result
                : "The command finished. Its output:\n" + result;
            return new JsonObject { ["role"] = "assistant", ["content"] = answer };
        }
        var text = last["content"] is JsonValue v ? v.GetValue<string>() : "";
        var call = ToToolCall(text.Trim());
        if (call == null) return null;
        return new JsonObject
        {
            ["role"] = "assistant",
            ["content"] = null,
            ["tool_calls"] = new JsonArray(new JsonObject
            {
                ["id"] = "call_" + Guid.NewGuid().ToString("N")[..8],
                ["type"] = "function",
                ["function"] = new JsonObject { ["name"] = call.Value.Name, ["arguments"] = call.Value.Arguments.ToJsonString() }
            })
        };
    }

    static (string Name, JsonObject Arguments)? ToToolCall(string text)
    {
        var list = Regex.Match(text, @"^(?:list|show)\s+(?:the\s+)?files(?:\s+(?:in|of|under)\s+(?<dir>.+?))?\.?$", RegexOptions.IgnoreCase);
        if (list.Success)
            return ("Bash", new JsonObject { ["command"] = "ls -la" + (list.Groups["dir"].Success ? " '" + list.Groups["dir"].Value.Trim('"', '\'').Replace("'", "'\\''") + "'" : "") });
        var run = Regex.Match(text, @"^(?:run|execute|\$)\s*:?\s+(?<cmd>.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (run.Success) return ("Bash", new JsonObject { ["command"] = run.Groups["cmd"].Value.Trim().Trim('`') });
        var ask = Regex.Match(text, @"^ask me\s+(?<q>[^\[]+?)\s*(?:\[(?<opts>[^\]]*)\])?$", RegexOptions.IgnoreCase);
        if (ask.Success)
        {
            var args = new JsonObject { ["question"] = ask.Groups["q"].Value.Trim() };
            if (ask.Groups["opts"].Success)
                args["options"] = new JsonArray(ask.Groups["opts"].Value.Split(',').Select(o => (JsonNode?)JsonValue.Create(o.Trim())).ToArray());
            return ("AskUser", args);
        }
        return null;
    }
}
