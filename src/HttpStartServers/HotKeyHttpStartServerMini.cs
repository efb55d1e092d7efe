namespace WhisperUI.HttpStartServers;

/// <summary>
/// Reports the global push-to-talk hotkey as a signal ("signal received" when pressed). A global
/// hotkey needs the Windows keyboard hook; without it no signal comes.
/// </summary>
public class HotKeyHttpStartServerMini : IDisposable
{
    public static HotKeyHttpStartServerMini Instance;

    public event EventHandler<string> SignalReceived;

    /// <summary>A hotkey to register: key code, modifier flags, beep, and the signal it sends.</summary>
    public class HotkeyConfig
    {
        public int Key { get; set; }
        public int[] ModifierKeys { get; set; }
        public bool Beep { get; set; }
        public string Signal { get; set; }
    }

    public HotkeyConfig[] CustomConfigs { get; private set; } = [];

    public HotKeyHttpStartServerMini()
    {
        Instance = this;
    }

    public void SetCustomConfigs(HotkeyConfig[] configs)
    {
        CustomConfigs = configs;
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
