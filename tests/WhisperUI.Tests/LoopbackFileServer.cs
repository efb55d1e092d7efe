/*
 * Runs an HttpListener on a free loopback port and serves in-memory files to download tests. The
 * constructor starts the listener and a background accept loop, and each request is served on its
 * own task from the _files map. Dispose cancels the loop and closes the listener. Range headers
 * get 206 partial answers, and ChunkSize with ChunkDelayMs slow the body so a download can be cut
 * off and resumed. ResumedRequests counts the resumed ranges.
 */
using System.Net;
using System.Net.Sockets;

namespace WhisperUI.Tests;

/// <summary>
/// A small HTTP server on 127.0.0.1 for the download tests: serves the files it is given (with
/// Range requests), slowly when asked, and answers 500 on /error and below.
/// </summary>
sealed class LoopbackFileServer : IDisposable
{
    readonly HttpListener _listener = new();
    readonly Dictionary<string, byte[]> _files = new();
    readonly CancellationTokenSource _stop = new();

    public LoopbackFileServer()
    {
        // A TcpListener bound to port 0 lets the OS choose a free port. The port is freed again
        // and then given to the HttpListener prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Address + "/");
        _listener.Start();
        _ = Task.Run(LoopAsync);
    }

    public string Address { get; }

    /// <summary>Bytes sent per chunk and the pause between chunks (0: all at once).</summary>
    public int ChunkSize { get; set; } = 64 * 1024;
    public int ChunkDelayMs { get; set; }

    /// <summary>How many requests asked for a range that starts past 0.</summary>
    public int ResumedRequests;

    public string Add(string name, byte[] content, string? urlPath = null)
    {
        // Keys carry a leading slash to match Url.AbsolutePath. Adding under an existing path
        // replaces its content.
        _files["/" + (urlPath ?? name)] = content;
        return Address + "/" + (urlPath ?? name);
    }

    public static byte[] RandomBytes(int length)
    {
        var bytes = new byte[length];
        // Seeding Random with the length makes the bytes the same on each call with that length.
        new Random(length).NextBytes(bytes);
        return bytes;
    }

    async Task LoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() => ServeAsync(context));
        }
    }

    async Task ServeAsync(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = context.Request.Url!.AbsolutePath;
            // Any path that begins with /error, such as /error/x, gets 500 before the file lookup.
            if (path.StartsWith("/error")) { response.StatusCode = 500; response.Close(); return; }
            if (!_files.TryGetValue(path, out var content)) { response.StatusCode = 404; response.Close(); return; }

            long start = 0, end = content.Length - 1;
            var range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                // For "bytes=100-", parts is ["100", ""], so start is 100 and end stays at the
                // last byte. For "bytes=0-9", end becomes the smaller of the last index and 9.
                var parts = range["bytes=".Length..].Split('-');
                start = long.Parse(parts[0]);
                if (parts[1].Length > 0) end = Math.Min(end, long.Parse(parts[1]));
                if (start > 0) Interlocked.Increment(ref ResumedRequests);
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {start}-{end}/{content.Length}");
            }
            response.AddHeader("Accept-Ranges", "bytes");
            response.ContentType = path.EndsWith(".xml") ? "application/rss+xml" : path.EndsWith(".srt") ? "text/plain" : path.EndsWith(".html") ? "text/html" : "video/mp4";
            // Both ends are inclusive: start 100 and end 199 give a length of 100.
            response.ContentLength64 = end - start + 1;
            if (context.Request.HttpMethod == "HEAD") { response.Close(); return; }
            // Each ChunkSize piece is flushed so the client receives it at once. Cancellation from
            // Dispose is checked between chunks.
            for (var offset = start; offset <= end && !_stop.IsCancellationRequested; offset += ChunkSize)
            {
                var count = (int)Math.Min(ChunkSize, end - offset + 1);
                await response.OutputStream.WriteAsync(content.AsMemory((int)offset, count));
                await response.OutputStream.FlushAsync();
                if (ChunkDelayMs > 0) await Task.Delay(ChunkDelayMs);
            }
            response.Close();
        }
        catch
        {
            // On any failure the connection is aborted rather than closed, so the client sees a
            // broken transfer instead of a short body.
            response.Abort();
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Close();
    }
}
