using System.Runtime.CompilerServices;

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
    /// View models hold brushes, bitmaps and DispatcherTimers, which Uno makes only on the UI thread
    /// of a running host: lets test threads act as that thread and runs dispatcher work on the pool.
    /// </summary>
    static void AllowUiObjects()
    {
        var dispatcher = typeof(Microsoft.UI.Dispatching.DispatcherQueue).Assembly.GetType("Uno.UI.Dispatching.NativeDispatcher")!;
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        dispatcher.GetField("HasThreadAccessOverride", flags)!.SetValue(null, new Func<bool>(() => true));
        var dispatch = dispatcher.GetField("DispatchOverride", flags)!;
        var run = typeof(TestEnvironment).GetMethod(nameof(RunOnPool), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!;
        dispatch.SetValue(null, Delegate.CreateDelegate(dispatch.FieldType, run.MakeGenericMethod(dispatch.FieldType.GetGenericArguments()[1])));
        // ApplicationData (settings and folders) needs the package the app's host sets up at start.
        typeof(Windows.ApplicationModel.Package).GetMethod("SetEntryAssembly", flags)!.Invoke(null, new object[] { typeof(App).Assembly });
    }

    static void RunOnPool<TPriority>(Action work, TPriority priority) => ThreadPool.QueueUserWorkItem(_ => work());
}
