/*
 * The root view model for the app. It gives every screen busy, error, success, initialized and
 * title state, ReactiveUI activation hooks and command factories. On activation, Disposables is
 * switched to that activation's set, so subscriptions, timers and commands made later end when the
 * view deactivates; Dispose releases whatever set is current then. ExecuteAsync wraps async work
 * with a reentry guard, a busy flag and error capture through HandleError, which writes the
 * message and the stack trace to the app's error log.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace GameLauncher.ViewModels.Base
{
    public abstract class ViewModelBase : ReactiveObject, IActivatableViewModel, IDisposable
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        private string? _errorMessage;
        public string? ErrorMessage
        {
            get => _errorMessage;
            set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
        }

        private string? _successMessage;
        public string? SuccessMessage
        {
            get => _successMessage;
            set => this.RaiseAndSetIfChanged(ref _successMessage, value);
        }

        private bool _isInitialized;
        public bool IsInitialized
        {
            get => _isInitialized;
            set => this.RaiseAndSetIfChanged(ref _isInitialized, value);
        }

        private string? _title;
        public string? Title
        {
            get => _title;
            set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        /// <summary>
        /// Needed for IActivatableViewModel; ReactiveUI runs the WhenActivated block below when a
        /// bound view activates.
        /// </summary>
        public ViewModelActivator Activator { get; }

        /// <summary>
        /// Starts as a set owned by the instance and is replaced on each activation; see the
        /// constructor.
        /// </summary>
        protected CompositeDisposable Disposables { get; private set; }

        protected ViewModelBase()
        {
            Activator = new ViewModelActivator();
            Disposables = new CompositeDisposable();

            this.WhenActivated(disposables =>
            {
                // From here on, DisposeWith(Disposables) calls, such as the timers in
                // SetSuccessMessage, attach to this activation's set and are released on
                // deactivation.
                Disposables = disposables;
                OnActivated(disposables);

                // Registered in the activation set, so OnDeactivated runs when ReactiveUI disposes
                // that set as the view deactivates.
                Disposable.Create(() => OnDeactivated())
                    .DisposeWith(disposables);
            });
        }

        protected virtual void OnActivated(CompositeDisposable disposables)
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// If an operation is already running, this returns at once without running the new one.
        /// Exceptions go to HandleError and are not rethrown, so callers see a completed task
        /// either way, and the finally block always resets IsBusy.
        /// </summary>
        protected async Task ExecuteAsync(Func<Task> operation, string? busyMessage = null)
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                ErrorMessage = null;
                await operation();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns default(T) when skipped because busy and when the operation throws. For an int
        /// result that is 0, so a caller cannot tell a skipped or failed run from a real 0.
        /// </summary>
        protected async Task<T?> ExecuteAsync<T>(Func<Task<T>> operation, string? busyMessage = null)
        {
            if (IsBusy) return default;

            try
            {
                IsBusy = true;
                ErrorMessage = null;
                return await operation();
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default;
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected virtual void HandleError(Exception ex)
        {
            ErrorMessage = ex.Message;
            GameLauncher.App.LogErrorToFile($"Error in {GetType().Name}: {ex.Message}\n{ex.StackTrace}");
        }

        protected void ClearMessages()
        {
            ErrorMessage = null;
            SuccessMessage = null;
        }

        /// <summary>
        /// The timer fires once. An earlier timer still clears a newer message: set A for 5 s, set
        /// B at 3 s, and B disappears at 5 s. A value of 0 or less keeps the message until it is
        /// cleared.
        /// </summary>
        protected void SetSuccessMessage(string message, int clearAfterSeconds = 5)
        {
            SuccessMessage = message;
            if (clearAfterSeconds > 0)
            {
                Observable.Timer(TimeSpan.FromSeconds(clearAfterSeconds))
                    .Subscribe(_ => SuccessMessage = null)
                    .DisposeWith(Disposables);
            }
        }

        /// <summary>
        /// A null canExecute means always enabled. Each factory ties the command's lifetime to
        /// whichever Disposables set is current when it is called.
        /// </summary>
        protected ReactiveCommand<Unit, Unit> CreateCommand(Action execute, IObservable<bool>? canExecute = null)
        {
            return ReactiveCommand.Create(execute, canExecute ?? Observable.Return(true))
                .DisposeWith(Disposables);
        }

        protected ReactiveCommand<Unit, Unit> CreateAsyncCommand(Func<Task> execute, IObservable<bool>? canExecute = null)
        {
            return ReactiveCommand.CreateFromTask(execute, canExecute ?? Observable.Return(true))
                .DisposeWith(Disposables);
        }

        protected ReactiveCommand<TParam, Unit> CreateAsyncCommand<TParam>(Func<TParam, Task> execute, IObservable<bool>? canExecute = null)
        {
            return ReactiveCommand.CreateFromTask(execute, canExecute ?? Observable.Return(true))
                .DisposeWith(Disposables);
        }

        protected ReactiveCommand<TParam, TResult> CreateAsyncCommand<TParam, TResult>(
            Func<TParam, Task<TResult>> execute,
            IObservable<bool>? canExecute = null)
        {
            return ReactiveCommand.CreateFromTask(execute, canExecute ?? Observable.Return(true))
                .DisposeWith(Disposables);
        }

        private bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls do nothing. Only the set currently held in
        /// Disposables is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                Disposables?.Dispose();
            }
            _disposed = true;
        }
    }

}
