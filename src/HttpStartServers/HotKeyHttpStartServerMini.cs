namespace WhisperUI.HttpStartServers;

/// <summary>
/// Reports the global push-to-talk hotkey as a signal ("signal received" when pressed). A global
/// hotkey needs the Windows keyboard hook; without it no signal comes.
/// </summary>
public class HotKeyHttpStartServerMini : IDisposable
{
    public static HotKeyHttpStartServerMini Instance;

    public event EventHandler<string> SignalReceived;

    public HotKeyHttpStartServerMini()
    {
        Instance = this;
    }

    public Task StartServerAsync()
    {
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
