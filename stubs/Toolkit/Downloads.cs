// Stand-in for the maker's toolkit: the members the download pages call.

namespace bosxixi.Toolkit14
{
    /// <summary>Lets a caller in at most once per interval for each key.</summary>
    public static class RateLimitor
    {
        static readonly Dictionary<string, DateTime> last = new();

        public static bool CanEnter(string key, TimeSpan interval)
        {
            lock (last)
            {
                var now = DateTime.UtcNow;
                if (last.TryGetValue(key, out var time) && now - time < interval) return false;
                last[key] = now;
                return true;
            }
        }
    }

    /// <summary>An app promoted on a home page; opening it launches its Uri.</summary>
    public interface IPromoteAppItem
    {
        string Uri { get; }
    }

    /// <summary>A group header of a grouped home list.</summary>
    public interface IDGroupContainer
    {
        string? IDGroups { get; }
    }

    /// <summary>
    /// A server run as a system service by the service wrapper. No wrapper is installed on this
    /// system: IsInstalledAsync answers false, and Start runs the program as a child process.
    /// </summary>
    public class serviceworker : Inssm
    {
        readonly string serviceName, fileName, arguments;

        public serviceworker(string serviceName, string fileName, string arguments)
        {
            this.serviceName = serviceName;
            this.fileName = fileName;
            this.arguments = arguments;
        }

        public Task<bool> IsInstalledAsync() => Task.FromResult(false);

        public Task Start(Action<SystemProcessRunner.ProcessRunnerResult> callback)
        {
            var process = System.Diagnostics.Process.Start(fileName, arguments);
            callback?.Invoke(new SystemProcessRunner.ProcessRunnerResult { ExitCode = process.HasExited ? process.ExitCode : 0, Output = serviceName });
            return Task.CompletedTask;
        }
    }
}
