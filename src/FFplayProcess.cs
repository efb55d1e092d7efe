namespace WhisperUI;

/// <summary>
/// Plays one media file with ffplay, where Windows.Media.Playback has no backend (off Windows):
/// a process per file; pausing stops the process, resuming continues it, stopping ends it.
/// </summary>
public sealed class FFplayProcess
{
    [DllImport("libc", SetLastError = true)]
    static extern int kill(int pid, int sig);

    const int SIGCONT = 18, SIGSTOP = 19;

    Process _process;
    bool _paused;

    public bool IsRunning => _process is { HasExited: false };

    public bool IsPlaying => IsRunning && !_paused;

    /// <summary>Starts playing the file (ending what played before); volume 0..100; video shows a window.</summary>
    public Process Start(string path, int volume, bool video = false)
    {
        Stop();
        var psi = new ProcessStartInfo(NativeResource.FindTool("ffplay")) { UseShellExecute = false, RedirectStandardError = true };
        foreach (var a in new[] { "-autoexit", "-loglevel", "error", "-volume", Math.Clamp(volume, 0, 100).ToString() }) psi.ArgumentList.Add(a);
        if (!video) psi.ArgumentList.Add("-nodisp");
        psi.ArgumentList.Add(path);
        _paused = false;
        _process = Process.Start(psi);
        _process.ErrorDataReceived += (_, e) => { if (e.Data != null) SxDebugLog.Log("ffplay", e.Data); };
        _process.BeginErrorReadLine();
        return _process;
    }

    /// <summary>Plays the file to its end (or until cancelled); true when it played through.</summary>
    public async Task<bool> PlayToEndAsync(string path, int volume, CancellationToken token)
    {
        var p = Start(path, volume);
        try { await p.WaitForExitAsync(token); }
        catch (OperationCanceledException) { Stop(); return false; }
        return p.ExitCode == 0;
    }

    public void Pause()
    {
        if (IsRunning && !_paused && kill(_process.Id, SIGSTOP) == 0) _paused = true;
    }

    /// <summary>Continues a paused file; false when nothing was paused.</summary>
    public bool Resume()
    {
        if (!IsRunning || !_paused) return false;
        kill(_process.Id, SIGCONT);
        _paused = false;
        return true;
    }

    public void Stop()
    {
        var p = _process;
        _process = null;
        _paused = false;
        if (p is { HasExited: false })
        {
            try { p.Kill(); } catch (InvalidOperationException) { }
        }
    }
}
