/*
 * Runs a loopback-only TCP line protocol that lets a local tool send text into the app and read
 * JSON lines back, and it starts only when SX_DEBUG_TCP is exactly "1". TryStart builds one
 * process-wide instance under _instanceLock. Start opens the listener and runs AcceptLoop on the
 * thread pool, and AcceptLoop hands each accepted connection to its own HandleClient task. Only
 * the newest connection is held in _activeClient and _activeWriter, so replies from every handler
 * and all BroadcastEvent output go to that client, always under _lock. HandleClient answers PING,
 * QUIT and STATUS and passes any other line to the sendMessage delegate.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WhisperUI
{
    public class DebugTcpServer
    {
        /// <summary>
        /// Null means not started. Start uses it as its running check, and Stop sets it back to
        /// null.
        /// </summary>
        private TcpListener _listener;
        private readonly int _port;
        /// <summary>
        /// Receives each line that is not a command, and its int result is echoed to the client as
        /// an info JSON line.
        /// </summary>
        private readonly Func<string, int> _sendMessage;
        /// <summary>
        /// A nonzero return means busy. STATUS maps it to JSON true or false, and a null delegate
        /// counts as 0.
        /// </summary>
        private readonly Func<int> _isBusy;
        /// <summary>
        /// One token is shared by the accept loop and every client handler, and Stop cancels it.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Holds the newest accepted connection. HandleClient's cleanup compares against it by
        /// reference, so an older client closing does not tear down a newer client's writer.
        /// </summary>
        private TcpClient _activeClient;
        /// <summary>
        /// Writes UTF-8 with AutoFlush off, so every write in this class is followed by an explicit
        /// Flush inside _lock.
        /// </summary>
        private StreamWriter _activeWriter;
        /// <summary>
        /// Guards _activeClient and _activeWriter, because accepting, client handlers,
        /// BroadcastEvent and Stop run on different threads.
        /// </summary>
        private readonly object _lock = new();

        // Singleton — only one instance per process
        private static DebugTcpServer _instance;
        /// <summary>
        /// Serializes TryStart's check-and-create and Stop's clearing of _instance.
        /// </summary>
        private static readonly object _instanceLock = new();

        // Event fired when any client sends a debug command
        public static event Action<string> OnMessageReceived;
        // Global busy probe
        public static Func<int> GlobalIsBusy { get; set; }

        /// <summary>
        /// The delegates read the static members at call time, so handlers added to
        /// OnMessageReceived or a GlobalIsBusy set later still take effect. With no subscriber a
        /// message is dropped and 0 is still reported.
        /// </summary>
        public static void StartGlobal()
        {
            TryStart(
                sendMessage: msg => { OnMessageReceived?.Invoke(msg); return 0; },
                isBusy: () => GlobalIsBusy?.Invoke() ?? 0
            );
        }

        public DebugTcpServer(int port, Func<string, int> sendMessage, Func<int> isBusy)
        {
            _port = port;
            _sendMessage = sendMessage;
            _isBusy = isBusy;
        }

        /// <summary>
        /// Null until TryStart succeeds, and null again after Stop runs on that instance.
        /// </summary>
        public static DebugTcpServer Instance => _instance;

        /// <summary>
        /// Start the debug TCP server if SX_DEBUG_TCP=1 and not already running.
        /// sendMessage: delegate that handles a chat message and returns a result code
        /// isBusy: delegate that returns 1/0
        /// </summary>
        public static DebugTcpServer TryStart(Func<string, int> sendMessage, Func<int> isBusy)
        {
            // The check is an exact string comparison, so "true" or " 1" leaves the server off;
            // null is returned and _instance is not touched.
            if (Environment.GetEnvironmentVariable("SX_DEBUG_TCP") != "1") return null;

            lock (_instanceLock)
            {
                // A later call gets the first server back, and the delegates passed in that later
                // call are not used.
                if (_instance != null)
                {
                    SxDebugLog.Log("TCP", "Debug server already running — returning existing instance");
                    return _instance;
                }

                // The port defaults to 19222 and is overridden only when SX_DEBUG_TCP_PORT parses
                // as an int; for example "abc" keeps 19222 and "20000" gives 20000.
                int port = 19222;
                var portEnv = Environment.GetEnvironmentVariable("SX_DEBUG_TCP_PORT");
                if (portEnv != null && int.TryParse(portEnv, out int p))
                    port = p;

                var server = new DebugTcpServer(port, sendMessage, isBusy);
                // Start runs before _instance is set, so if the listener cannot bind, the
                // exception leaves TryStart and _instance stays null.
                server.Start();
                _instance = server;
                return server;
            }
        }

        public void Start()
        {
            if (_listener != null) return; // already running

            _cts = new CancellationTokenSource();
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            SxDebugLog.Log("TCP", $"Debug server listening on port {_port}");
            // The task is not awaited, and the token is captured now for the whole loop.
            _ = Task.Run(() => AcceptLoop(_cts.Token));
        }

        public void Stop()
        {
            // Cancelling first lets loops that check the token exit on their next pass.
            _cts?.Cancel();
            lock (_lock)
            {
                // Disposing the writer and client closes the socket, which ends the active
                // handler's pending read.
                _activeWriter?.Dispose();
                _activeClient?.Dispose();
                _activeWriter = null;
                _activeClient = null;
            }
            try { _listener?.Stop(); } catch { }
            _listener = null;
            // The singleton is cleared only if it is this instance, so stopping a separately
            // constructed server leaves the global one registered.
            lock (_instanceLock) { if (_instance == this) _instance = null; }
            SxDebugLog.Log("TCP", "Debug server stopped");
        }

        /// <summary>
        /// Push a JSON event to the connected client.
        /// </summary>
        public void BroadcastEvent(string json)
        {
            // The lock keeps event lines from interleaving with command replies written by
            // HandleClient.
            lock (_lock)
            {
                // With no connected client the event is dropped, and the caller gets no signal.
                if (_activeWriter == null) return;
                try
                {
                    // WriteLine adds a newline as the message delimiter, so json must be a single
                    // line for a client that reads line by line.
                    _activeWriter.WriteLine(json);
                    _activeWriter.Flush();
                }
                catch { }
            }
        }

        private async Task AcceptLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // The accept call is not given the token, so cancellation alone does not end a
                    // wait here.
                    var client = await _listener.AcceptTcpClientAsync();
                    var endpoint = client.Client.RemoteEndPoint?.ToString() ?? "unknown";
                    SxDebugLog.Log("TCP", $"Client connected: {endpoint}");

                    // A new connection replaces the previous one. Disposing the old writer and
                    // client closes that socket, which ends the old handler's read loop.
                    lock (_lock)
                    {
                        _activeWriter?.Dispose();
                        _activeClient?.Dispose();
                        _activeClient = client;
                        // UTF8Encoding(false) writes no byte-order mark, so the first bytes the
                        // client receives are the JSON text.
                        _activeWriter = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = false };
                    }

                    // Handle this client in its own task — keep accepting new connections
                    _ = Task.Run(() => HandleClient(client, ct));
                }
                catch (ObjectDisposedException) { break; }
                catch (OperationCanceledException) { break; }
                catch (Exception ex)
                {
                    SxDebugLog.Log("TCP", $"Accept error: {ex.Message}");
                    // Waiting one second after an unexpected error keeps the loop from spinning,
                    // and the delay stops when the token is cancelled.
                    await Task.Delay(1000, ct);
                }
            }
        }

        /// <summary>
        /// Reads commands from its own client but writes replies through _activeWriter, the newest
        /// connection's writer.
        /// </summary>
        private async Task HandleClient(TcpClient client, CancellationToken ct)
        {
            var endpoint = client.Client.RemoteEndPoint?.ToString() ?? "unknown";
            try
            {
                // Disposing the reader at the end also disposes the network stream under it.
                using var reader = new StreamReader(client.GetStream(), Encoding.UTF8);

                // Send greeting
                lock (_lock)
                {
                    _activeWriter?.WriteLine("{\"type\":\"info\",\"content\":\"scorpiox debug server connected\"}");
                    _activeWriter?.Flush();
                }

                // Command loop
                while (!ct.IsCancellationRequested && client.Connected)
                {
                    var line = await reader.ReadLineAsync();
                    if (line == null) break; // EOF / disconnected
                    // Lines are trimmed and compared case-insensitively, so "  ping " gets PONG.
                    line = line.Trim();
                    if (string.IsNullOrEmpty(line)) continue;

                    SxDebugLog.Log("TCP", $"Recv: {line}");

                    if (line.Equals("PING", StringComparison.OrdinalIgnoreCase))
                    {
                        lock (_lock) { _activeWriter?.WriteLine("PONG"); _activeWriter?.Flush(); }
                    }
                    else if (line.Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                    {
                        // Leaving the loop runs the finally block, which disposes this client only
                        // if it is still the active one.
                        break;
                    }
                    else if (line.Equals("STATUS", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any nonzero value counts as busy; for example 2 gives "busy":true.
                        var busy = _isBusy?.Invoke() ?? 0;
                        lock (_lock) { _activeWriter?.WriteLine($"{{\"type\":\"status\",\"busy\":{(busy != 0 ? "true" : "false")}}}"); _activeWriter?.Flush(); }
                    }
                    else
                    {
                        // Treat as chat message
                        try
                        {
                            // Runs synchronously on this handler's task. Exceptions are caught
                            // below and sent to the client as error JSON.
                            int result = _sendMessage(line);
                            SxDebugLog.Log("TCP", $"sx_send returned: {result}");
                            lock (_lock) { _activeWriter?.WriteLine($"{{\"type\":\"info\",\"content\":\"sx_send returned {result}\"}}"); _activeWriter?.Flush(); }
                        }
                        catch (Exception ex)
                        {
                            SxDebugLog.Log("TCP", $"sx_send error: {ex.Message}");
                            // The message is escaped so quotes or newlines in it still form a
                            // valid JSON string value.
                            lock (_lock) { _activeWriter?.WriteLine($"{{\"type\":\"error\",\"content\":\"{EscapeJson(ex.Message)}\"}}"); _activeWriter?.Flush(); }
                        }
                    }
                }
            }
            catch (IOException) { /* client disconnected */ }
            catch (Exception ex)
            {
                SxDebugLog.Log("TCP", $"Client error: {ex.Message}");
            }
            finally
            {
                SxDebugLog.Log("TCP", $"Client disconnected: {endpoint}");
                lock (_lock)
                {
                    // The reference check skips cleanup when a newer connection has already
                    // replaced this one.
                    if (_activeClient == client)
                    {
                        _activeWriter?.Dispose();
                        _activeClient?.Dispose();
                        _activeWriter = null;
                        _activeClient = null;
                    }
                }
            }
        }

        /// <summary>
        /// Backslashes are escaped first so the backslashes added for quotes are not doubled. For
        /// example a"b\c becomes a\"b\\c, null gives an empty string, and other control characters
        /// such as tab pass through unchanged.
        /// </summary>
        private static string EscapeJson(string s) =>
            s?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") ?? "";
    }
}
