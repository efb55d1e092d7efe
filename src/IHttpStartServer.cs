namespace WhisperUI;

/// <summary>
/// A local server the program starts and talks to over HTTP; when started, its address is in
/// GlobalApp.Host (or Host).
/// </summary>
public interface IHttpStartServer : IDisposable
{
    /// <summary>The installed service wrapper of the server, or null when there is none.</summary>
    Inssm GetCreateNssm();
    Task StartServerAsync();
    Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback);
    Task CancelAsync();
}
