/*
 * Implements ICommand around either a synchronous Action or an asynchronous Func<Task>; each
 * constructor sets exactly one of them and rejects null. CanExecute uses the optional predicate,
 * and with no predicate it always returns true. The command parameter is ignored everywhere.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Threading;

namespace GameLauncher.Helpers
{
    public class SimpleCommand : System.Windows.Input.ICommand
    {
        private readonly Action? _execute;
        private readonly Func<Task>? _executeAsync;
        private readonly Func<bool>? _canExecute;

        public event EventHandler? CanExecuteChanged;

        public SimpleCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public SimpleCommand(Func<Task> executeAsync, Func<bool>? canExecute = null)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter)
        {
            return _canExecute?.Invoke() ?? true;
        }

        /// <summary>
        /// Because this is async void, Execute returns at the first await and the caller cannot
        /// await it or catch exceptions from the delegate.
        /// </summary>
        public async void Execute(object? parameter)
        {
            if (_executeAsync != null)
            {
                await _executeAsync();
            }
            else
            {
                _execute?.Invoke();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            // The event is posted, so handlers run later on the Avalonia UI thread even when this
            // is called from a background thread.
            Dispatcher.UIThread.Post(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }
    }
}
