using System.Windows.Input;

namespace WhisperUI
{
    /// <summary>A command that runs an action with the command parameter.</summary>
    public class SimpleCommand : ICommand
    {
        readonly Action<object?> _execute;
        readonly Func<object?, bool>? _canExecute;

        public SimpleCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace System
{
    /// <summary>A command whose parameter is of type T (a parameter of another type gives default).</summary>
    public class XamlCommand<T> : WhisperUI.SimpleCommand
    {
        public XamlCommand(Action<T?> execute, Func<T?, bool>? canExecute = null)
            : base(p => execute(p is T t ? t : default),
                   canExecute == null ? null : p => canExecute(p is T t ? t : default))
        {
        }

        /// <summary>A command that can run when every condition holds; re-asked when one of the owner's named properties changes.</summary>
        public XamlCommand(Action<T?> execute, ComponentModel.INotifyPropertyChanged owner, string[] propertyNames, Func<object?, bool>[] canExecutes)
            : base(p => execute(p is T t ? t : default), p => canExecutes.All(c => c(p)))
        {
            owner.PropertyChanged += (_, e) =>
            {
                if (propertyNames.Contains(e.PropertyName)) RaiseCanExecuteChanged();
            };
        }
    }
}
