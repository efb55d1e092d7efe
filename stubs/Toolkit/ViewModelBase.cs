// Stand-in for the maker's toolkit: the view model base the program's view models derive from.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace bosxixi.Toolkit14
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        readonly SynchronizationContext? _context = SynchronizationContext.Current;
        bool _isBusy;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Raises PropertyChanged on the thread that created the view model.</summary>
        public bool UseLocalDispather { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(nameof(IsBusy), ref _isBusy, value);
        }

        public virtual Task LoadAsync() => Task.CompletedTask;

        /// <summary>Sets IsBusy until the returned object is disposed.</summary>
        public IDisposable MakeBusy()
        {
            IsBusy = true;
            return new Busy(this);
        }

        public bool Set<T>(string propertyName, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
            => Set(propertyName!, ref field, value);

        public bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
            => Set(propertyName!, ref field, value);

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames) OnPropertyChanged(name);
        }

        public virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            var args = new PropertyChangedEventArgs(propertyName);
            if (UseLocalDispather && _context != null && SynchronizationContext.Current != _context)
                _context.Post(_ => handler(this, args), null);
            else
                handler(this, args);
        }

        sealed class Busy(ViewModelBase owner) : IDisposable
        {
            public void Dispose() => owner.IsBusy = false;
        }
    }
}
