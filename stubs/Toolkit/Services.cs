// Stand-in for the maker's toolkit: logging of events and errors (to the debug output), the
// UI dispatcher holder, and the attribute that marks view models kept as one instance.
using System.Diagnostics;

namespace bosxixi.Toolkit14
{
    public interface ICustomEvent
    {
        void TrackEvent(string name, IDictionary<string, string>? properties = null);
        void TrackError(Exception exception, IDictionary<string, string>? properties = null);
        IDisposable StartOp(string name);
    }

    public class CustomEvent : ICustomEvent
    {
        public void TrackEvent(string name, IDictionary<string, string>? properties = null)
            => Debug.WriteLine($"event {name} {string.Join(", ", properties ?? new Dictionary<string, string>())}");

        public void TrackError(Exception exception, IDictionary<string, string>? properties = null)
            => Debug.WriteLine($"error {exception}");

        public IDisposable StartOp(string name)
        {
            var watch = Stopwatch.StartNew();
            return new Op(() => Debug.WriteLine($"op {name} {watch.ElapsedMilliseconds} ms"));
        }

        sealed class Op(Action end) : IDisposable
        {
            public void Dispose() => end();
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
