/*
 * Declares the asynchronous dialogs the views await: messages, typed launcher alerts, errors,
 * warnings and yes/no confirmations.
 */
using System.Threading.Tasks;
using GameLauncher.Views.Dialogs;

namespace GameLauncher.Services.Dialog
{
    /// <summary>
    /// Service for displaying dialogs and notifications to the user
    /// </summary>
    public interface IDialogService
    {
        Task ShowMessageAsync(string title, string message);
        Task ShowLauncherAlertAsync(string title, string message, LauncherAlertType type = LauncherAlertType.Alert);
        Task<bool> ShowConfirmationAsync(string title, string message);
        /// <summary>
        /// Lets the caller label both buttons; like the overload above, it completes with a bool.
        /// </summary>
        Task<bool> ShowConfirmationAsync(string title, string message, string positiveButton, string negativeButton);
        Task ShowErrorAsync(string title, string message);
        Task ShowWarningAsync(string title, string message);
    }
}
