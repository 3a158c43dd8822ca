using System;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace GameLauncher.Services.UI
{
    /// <summary>
    /// Runs work on the Avalonia UI thread, inline when already on it.
    /// </summary>
    public class UIThreadService : IUIThreadService
    {
        public void RunOnUIThread(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess()) action();
            else Dispatcher.UIThread.Post(action);
        }

        public Task RunOnUIThreadAsync(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }
            return Dispatcher.UIThread.InvokeAsync(action).GetTask();
        }

        public Task RunOnUIThreadAsync(Func<Task> function)
        {
            return Dispatcher.UIThread.CheckAccess() ? function() : Dispatcher.UIThread.InvokeAsync(function);
        }
    }
}
