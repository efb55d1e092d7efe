namespace WhisperUI;

/// <summary>A server that starts nothing: used where no local model server is wanted.</summary>
public class NoOpHttpStartServer : IHttpStartServer
{
    public Inssm GetCreateNssm() => null;
    public Task StartServerAsync() => Task.CompletedTask;
    public Task TryStartAsync(Action<SystemProcessRunner.ProcessRunnerResult> callback) => Task.CompletedTask;
    public Task CancelAsync() => Task.CompletedTask;
    public void Dispose() { }
}
