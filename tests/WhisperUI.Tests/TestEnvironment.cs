using System.Runtime.CompilerServices;

// The tools share the program's settings (service addresses, app identity): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WhisperUI.Tests;

static class TestEnvironment
{
    /// <summary>Keeps the settings of a test run in a folder of its own.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var folder = Path.Combine(Path.GetTempPath(), "whisperui-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("WHISPERUI_DATA_DIR", folder);
        AllowUiObjects();
    }

    /// <summary>
    /// View models hold brushes, bitmaps, media sources and DispatcherTimers, which Uno makes only
    /// with a running host: lets test threads act as its UI thread, runs dispatcher work on the
    /// pool in order, and registers the host's image decoder.
    /// </summary>
    static void AllowUiObjects()
    {
        var dispatcher = typeof(Microsoft.UI.Dispatching.DispatcherQueue).Assembly.GetType("Uno.UI.Dispatching.NativeDispatcher")!;
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        dispatcher.GetField("HasThreadAccessOverride", flags)!.SetValue(null, new Func<bool>(() => !offUiThread));
        var dispatch = dispatcher.GetField("DispatchOverride", flags)!;
        var run = typeof(TestEnvironment).GetMethod(nameof(RunOnPool), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!;
        dispatch.SetValue(null, Delegate.CreateDelegate(dispatch.FieldType, run.MakeGenericMethod(dispatch.FieldType.GetGenericArguments()[1])));
        // Images are decoded by the codec the host registers: Skia's.
        var codecs = System.Reflection.Assembly.Load("Uno.UI.Composition.Drawing").GetType("Uno.UI.Composition.Drawing.ImageEncoderDecoder")!;
        var skia = System.Reflection.Assembly.Load("Uno.UI.Composition.Skia").GetType("Uno.UI.Composition.Drawing.SkiaImageDecoderBackend")!;
        codecs.GetField("_current", flags)!.SetValue(null, Activator.CreateInstance(skia, true));
        // ApplicationData (settings and folders) needs the package the app's host sets up at start.
        typeof(Windows.ApplicationModel.Package).GetMethod("SetEntryAssembly", flags)!.Invoke(null, new object[] { typeof(App).Assembly });
    }

    static readonly object DispatchGate = new();
    static Task lastDispatched = Task.CompletedTask;
    [ThreadStatic] static bool offUiThread;

    /// <summary>
    /// Runs work as a page's Task.Run does, on a thread that is not the UI thread while the program's
    /// dispatcher is set, so what it hands to IOC.RunAtUI runs on another thread; waits for that too.
    /// </summary>
    internal static void OffTheUiThread(Action work)
    {
        var accessor = IOC.Container.GetInstance<bosxixi.Toolkit14.IDispatcherAccessor>();
        accessor.Dispatcher = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
        var thread = new Thread(() => { offUiThread = true; work(); });
        thread.Start();
        thread.Join();
        accessor.Dispatcher = null;
        Task queued;
        lock (DispatchGate) queued = lastDispatched;
        queued.Wait();
    }

    /// <summary>Runs dispatcher work on the pool one item at a time, in the order queued, as the UI thread would.</summary>
    static void RunOnPool<TPriority>(Action work, TPriority priority)
    {
        lock (DispatchGate)
            lastDispatched = lastDispatched.ContinueWith(_ => work(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
    }
}
