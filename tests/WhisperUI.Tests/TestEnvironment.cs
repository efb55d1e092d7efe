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
    }
}
