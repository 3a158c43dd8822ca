using System.Threading.Tasks;

namespace GameLauncher.Services.UI
{
    /// <summary>
    /// Service for managing UI thread operations and dispatching
    /// </summary>
    public interface IUIThreadService
    {
        /// <summary>
        /// Runs the action without waiting. Use an async overload to await completion.
        /// </summary>
        void RunOnUIThread(System.Action action);
        Task RunOnUIThreadAsync(System.Action action);
        /// <summary>
        /// This overload awaits an async function on the UI thread.
        /// </summary>
        Task RunOnUIThreadAsync(System.Func<Task> function);
    }
}
