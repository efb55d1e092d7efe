using System.Runtime.InteropServices;

namespace WhisperUI.HttpStartServers;

/// <summary>
/// Reports global hotkeys as signals. Off Windows each of the CustomConfigs is grabbed on the X
/// server's root window (libX11), and each press raises SignalReceived with the config's Signal.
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

    volatile bool running;
    Thread listener;

    /// <summary>Grabs the hotkeys on a connection of its own; done when they are grabbed.</summary>
    public Task StartServerAsync()
    {
        if (OperatingSystem.IsWindows() || CustomConfigs.Length == 0 || running) return Task.CompletedTask;
        var grabbed = new TaskCompletionSource();
        running = true;
        listener = new Thread(() => Listen(grabbed)) { IsBackground = true, Name = "Hotkeys" };
        listener.Start();
        return grabbed.Task;
    }

    const int KeyPress = 2;
    const uint ShiftMask = 1, LockMask = 2, ControlMask = 4, Mod1Mask = 8, Mod2Mask = 16, Mod4Mask = 64;

    void Listen(TaskCompletionSource grabbed)
    {
        var display = XOpenDisplay(null);
        if (display == 0)
        {
            running = false;
            grabbed.SetResult();
            return;
        }
        var root = XDefaultRootWindow(display);
        var keys = CustomConfigs.Select(c => (code: (uint)XKeysymToKeycode(display, KeySym(c.Key)), modifiers: Modifiers(c.ModifierKeys), c.Signal)).ToArray();
        // Caps Lock and Num Lock on or off: each is a grab of its own.
        uint[] locks = [0, LockMask, Mod2Mask, LockMask | Mod2Mask];
        foreach (var key in keys)
            foreach (var lockState in locks)
                XGrabKey(display, (int)key.code, key.modifiers | lockState, root, false, 1, 1);
        XSync(display, false);
        grabbed.SetResult();

        var xEvent = Marshal.AllocHGlobal(192);
        while (running)
        {
            if (XPending(display) == 0)
            {
                Thread.Sleep(50);
                continue;
            }
            XNextEvent(display, xEvent);
            if (Marshal.ReadInt32(xEvent, 0) != KeyPress) continue;
            // XKeyEvent: state at byte 80, keycode at byte 84.
            var state = (uint)Marshal.ReadInt32(xEvent, 80) & ~(LockMask | Mod2Mask);
            var code = (uint)Marshal.ReadInt32(xEvent, 84);
            foreach (var key in keys.Where(k => k.code == code && k.modifiers == state))
                SignalReceived?.Invoke(this, key.Signal);
        }
        foreach (var key in keys)
            foreach (var lockState in locks)
                XUngrabKey(display, (int)key.code, key.modifiers | lockState, root);
        XCloseDisplay(display);
        Marshal.FreeHGlobal(xEvent);
    }

    /// <summary>The X keysym of a Windows virtual-key code: letters, F1 to F24, and digits and space (the same codes).</summary>
    static nuint KeySym(int virtualKey) => virtualKey switch
    {
        >= 0x41 and <= 0x5A => (nuint)(virtualKey + 0x20),
        >= 0x70 and <= 0x87 => (nuint)(0xFFBE + virtualKey - 0x70),
        _ => (nuint)virtualKey,
    };

    /// <summary>The X modifier mask of the Windows flags MOD_ALT 1, MOD_CONTROL 2, MOD_SHIFT 4, MOD_WIN 8.</summary>
    static uint Modifiers(int[] flags) => (flags ?? []).Aggregate(0u, (mask, flag) => mask | flag switch
    {
        1 => Mod1Mask,
        2 => ControlMask,
        4 => ShiftMask,
        8 => Mod4Mask,
        _ => 0u,
    });

    const string LibX11 = "libX11.so.6";
    [DllImport(LibX11)] static extern nint XOpenDisplay(string name);
    [DllImport(LibX11)] static extern nuint XDefaultRootWindow(nint display);
    [DllImport(LibX11)] static extern byte XKeysymToKeycode(nint display, nuint keysym);
    [DllImport(LibX11)] static extern int XGrabKey(nint display, int keycode, uint modifiers, nuint window, bool ownerEvents, int pointerMode, int keyboardMode);
    [DllImport(LibX11)] static extern int XUngrabKey(nint display, int keycode, uint modifiers, nuint window);
    [DllImport(LibX11)] static extern int XSync(nint display, bool discard);
    [DllImport(LibX11)] static extern int XPending(nint display);
    [DllImport(LibX11)] static extern int XNextEvent(nint display, nint xEvent);
    [DllImport(LibX11)] static extern int XCloseDisplay(nint display);

    public void Dispose()
    {
        running = false;
        listener?.Join();
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
