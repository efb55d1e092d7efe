/*
 * Talks to a remote terminal agent over HTTP: StartServerAsync creates an instance and stores its
 * id, and AskAsync posts messages to it. While an ask runs, a background loop polls the instance's
 * messages every 500 ms for up to 30 seconds, and messages in the ask response are handled the
 * same way. Both paths share _polledHashes, so each message id is delivered once: HTML goes to the
 * static HtmlChanged event, other text to the caller's callback with its thinking flag.
 */
using bosxixi.Toolkit14;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace WhisperUI.HttpStartServers;

public class AgenticTerminalHttpStartServer : IHttpStartServer
{
    /// <summary>
    /// The 30-minute timeout lets a long ask request stay open well past the 30-second polling
    /// window.
    /// </summary>
    private readonly HttpClient _httpClient = new HttpClient
    {
        Timeout = TimeSpan.FromMinutes(30)
    };
    private string _apiBaseUrl => AppGlobalSettings.AgenticTerminalApiUrl;
    /// <summary>
    /// Delivered message ids; never cleared, so an id seen in an earlier ask is skipped in later
    /// ones too.
    /// </summary>
    private readonly ConcurrentDictionary<string, bool> _polledHashes = new ConcurrentDictionary<string, bool>();
    private string _instanceId;

    public string Host => _apiBaseUrl;
    
    /// <summary>
    /// True only after StartServerAsync reads an instanceId from a successful create response;
    /// AskAsync refuses to run before then.
    /// </summary>
    public bool IsReady => !string.IsNullOrEmpty(_instanceId);

    /// <summary>
    /// Static, so subscribers receive HTML from every instance of this class.
    /// </summary>
    public static event EventHandler<string> HtmlChanged;
    
    public void Dispose()
    {
    }

    /// <summary>
    /// Always returns null, so this class supplies no service wrapper; Dispose, CancelAsync and
    /// TryStartAsync likewise do nothing.
    /// </summary>
    public Inssm GetCreateNssm()
    {
        return null;
    }

    public async Task CancelAsync()
    {
    }

    public async Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback)
    {
        
    }

    public async Task StartServerAsync()
    {
        try
        {
            // A failed status leaves _instanceId unchanged and exceptions only reach the console,
            // so callers should check IsReady.
            var response = await _httpClient.PostAsync($"{_apiBaseUrl}/api/terminal/instances", null);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var doc = JsonDocument.Parse(content);
                _instanceId = doc.RootElement.GetProperty("instanceId").GetString();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to create instance: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns true only when the ask POST succeeds; no instance, a failed status or any exception
    /// yields false. Replies may reach callback or HtmlChanged both during and after the call.
    /// </summary>
    public async Task<bool> AskAsync(string message, Action<bool,string> callback)
    {
        if (string.IsNullOrEmpty(_instanceId))
        {
            return false;
        }

        try
        {
            var payload = new { message = message };
            var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");

            // Bounds the polling loop; its token also cancels in-flight poll requests and the 500
            // ms delay.
            var pollingCts = new CancellationTokenSource(TimeSpan.FromSeconds(30));

            // Started before the ask POST so replies produced while that POST is still open are
            // picked up early.
            _ = Task.Run(async () =>
            {
                while (!pollingCts.Token.IsCancellationRequested)
                {
                    try
                    {
                        var pollResponse = await _httpClient.GetAsync($"{_apiBaseUrl}/api/terminal/instances/{_instanceId}/messages", pollingCts.Token);
                        if (pollResponse.IsSuccessStatusCode)
                        {
                            var pollContent = await pollResponse.Content.ReadAsStringAsync();
                            var pollDoc = JsonDocument.Parse(pollContent);
                            
                            foreach (var msgItem in pollDoc.RootElement.EnumerateArray())
                            {
                                if (msgItem.TryGetProperty("id", out var idElement) &&
                                    msgItem.TryGetProperty("isThinking", out var isThinkingElement) &&
                                    msgItem.TryGetProperty("message", out var messageElement))
                                {
                                    string hash = idElement.GetString();
                                    // TryAdd succeeds only for an unseen id, so whichever path
                                    // sees a message first delivers it and the other skips it.
                                    if (_polledHashes.TryAdd(hash, true))
                                    {
                                        string text = messageElement.GetString();
                                        if (!string.IsNullOrEmpty(text))
                                        {
                                            // A non-null result marks the text as HTML; that
                                            // returned string is raised instead of calling back.
                                            var html = await StringLanguageDetector.IsHtmlString(text);
                                            if (html != null)
                                            {
                                                HtmlChanged?.Invoke(this, html);
                                            }
                                            else
                                            {
                                                callback?.Invoke(isThinkingElement.GetBoolean(), text);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    // Sits outside the try, so when the token fires, the cancellation exception
                    // from this delay ends the loop.
                    await Task.Delay(500, pollingCts.Token);
                }
            }, pollingCts.Token);

            var response = await _httpClient.PostAsync($"{_apiBaseUrl}/api/terminal/instances/{_instanceId}/ask", content);
            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                var doc = JsonDocument.Parse(responseContent);
                
                // Messages returned with the ask response get the same dedupe and routing as
                // polled ones.
                if (doc.RootElement.TryGetProperty("messages", out var messages))
                {
                    foreach (var msgItem in messages.EnumerateArray())
                    {
                        if (msgItem.TryGetProperty("id", out var idElement) &&
                            msgItem.TryGetProperty("isThinking", out var isThinkingElement) &&
                            msgItem.TryGetProperty("message", out var messageElement))
                        {
                            string hash = idElement.GetString();
                            if (_polledHashes.TryAdd(hash, true))
                            {
                                string text = messageElement.GetString();
                                if (!string.IsNullOrEmpty(text))
                                {
                                    var html = await StringLanguageDetector.IsHtmlString(text);
                                    if (html != null)
                                    {
                                        HtmlChanged?.Invoke(this, html);
                                    }
                                    else
                                    {
                                        callback?.Invoke(isThinkingElement.GetBoolean(), text);
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Ask failed: {ex.Message}");
        }
        
        return false;
    }
}
