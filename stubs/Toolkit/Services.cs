// Stand-in for the maker's toolkit: logging of events and errors (to the debug output), the
// UI dispatcher holder, and the attribute that marks view models kept as one instance.
using System.Diagnostics;

namespace bosxixi.Toolkit14
{
    public interface ICustomEvent
    {
        void TrackEvent(string name, Dictionary<string, string>? properties = null);
        void TrackError(Exception exception, Dictionary<string, string>? properties = null);
        IOperation StartOp(string name);
    }

    /// <summary>A timed operation; its updates are logged with it when it ends.</summary>
    public interface IOperation : IDisposable
    {
        void AddUpdate(string key, string? value);
    }

    public static class CustomEventExtension
    {
        public static void TrackError(this Exception exception) => Debug.WriteLine($"error {exception}");
    }

    public class CustomEvent : ICustomEvent
    {
        public void TrackEvent(string name, Dictionary<string, string>? properties = null)
            => Debug.WriteLine($"event {name} {string.Join(", ", properties ?? new Dictionary<string, string>())}");

        public void TrackError(Exception exception, Dictionary<string, string>? properties = null)
            => Debug.WriteLine($"error {exception}");

        public IOperation StartOp(string name) => new Op(name);

        sealed class Op(string name) : IOperation
        {
            readonly Stopwatch _watch = Stopwatch.StartNew();
            readonly Dictionary<string, string?> _updates = new();

            public void AddUpdate(string key, string? value) => _updates[key] = value;

            public void Dispose()
                => Debug.WriteLine($"op {name} {_watch.ElapsedMilliseconds} ms {string.Join(", ", _updates)}");
        }
    }

    public interface IDispatcherAccessor
    {
        Microsoft.UI.Dispatching.DispatcherQueue? Dispatcher { get; set; }
    }

    public class DispatcherAccessor : IDispatcherAccessor
    {
        public Microsoft.UI.Dispatching.DispatcherQueue? Dispatcher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SingletonAttribute : Attribute { }
}
