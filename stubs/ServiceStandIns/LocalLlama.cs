// Stand-in of the local language model (a .gguf run by llama.cpp) behind the chat pages' local
// server: the model can't run here, so the answer says so and repeats what it was asked, computed
// from the request (model name from the system message, the user's words counted and quoted).
using System.Text.RegularExpressions;

namespace ServiceStandIns;

public class LocalLlamaChatResponder : IChatResponder
{
    public string? Answer(ChatRequest request)
    {
        var model = Regex.Match(request.System, @"You are the local language model (\S+), answering");
        if (!model.Success) return null;
        var text = request.LastUser.Trim();
        var words = Regex.Matches(text, @"\S+").Count;
        var turn = request.Messages.Count(m => m.Role == "user");
        return $"I am a stand-in of the local model {model.Groups[1].Value}, which can't run here. " +
               $"Your message {turn} has {words} words: \"{text}\"";
    }
}
