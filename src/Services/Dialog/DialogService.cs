/*
 * Routes every dialog request onto the Avalonia UI thread and shows it over the best available
 * owner window. Message, error and warning calls all go through ShowLauncherAlertAsync, with
 * errors and warnings sharing the Alert type. Confirmation calls return the user's yes or no
 * choice, and one overload swaps the button labels before showing the dialog. GetOwner picks the
 * owner at the moment each dialog is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GameLauncher.Views.Dialogs;

namespace GameLauncher.Services.Dialog
{
    /// <summary>
    /// Shows the launcher's own alert and confirm dialogs over the active window, from any thread.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task ShowMessageAsync(string title, string message) => ShowLauncherAlertAsync(title, message, LauncherAlertType.Info);

        public Task ShowLauncherAlertAsync(string title, string message, LauncherAlertType type = LauncherAlertType.Alert)
            => OnUiThread(() => LauncherAlertDialog.ShowAlertAsync(GetOwner(), title, message, type));

        public Task ShowErrorAsync(string title, string message) => ShowLauncherAlertAsync(title, message, LauncherAlertType.Alert);

        public Task ShowWarningAsync(string title, string message) => ShowLauncherAlertAsync(title, message, LauncherAlertType.Alert);

        public Task<bool> ShowConfirmationAsync(string title, string message)
            => OnUiThread(() => LauncherConfirmDialog.ShowConfirmAsync(GetOwner(), title, message));

        public Task<bool> ShowConfirmationAsync(string title, string message, string positiveButton, string negativeButton)
        {
            return OnUiThread(async () =>
            {
                var owner = GetOwner();
                // Without an owner the custom labels are dropped and the plain confirm dialog is
                // shown instead.
                if (owner == null)
                    return await LauncherConfirmDialog.ShowConfirmAsync(null, title, message);

                var dialog = new LauncherConfirmDialog();
                dialog.SetMessage(title, message);
                // Buttons are found by name; if either is missing, its default label stays.
                if (dialog.FindControl<Button>("YesButton") is { } yes) yes.Content = positiveButton;
                if (dialog.FindControl<Button>("NoButton") is { } no) no.Content = negativeButton;
                return await dialog.ShowDialog<bool>(owner);
            });
        }

        /// <summary>The focused launcher window, else the main window; null before any window exists.</summary>
        private static Window? GetOwner()
        {
            // Any lifetime other than classic desktop yields no owner.
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                return null;
            // ShowDialog needs a visible owner; a hidden (tray) main window gets an ownerless dialog.
            return desktop.Windows.FirstOrDefault(w => w.IsActive && w.IsVisible)
                ?? (desktop.MainWindow is { IsVisible: true } main ? main : desktop.Windows.FirstOrDefault(w => w.IsVisible));
        }

        /// <summary>
        /// On the UI thread the dialog starts directly; elsewhere InvokeAsync runs it there, and
        /// the returned task completes with the dialog's own result.
        /// </summary>
        private static Task<T> OnUiThread<T>(Func<Task<T>> show)
            => Dispatcher.UIThread.CheckAccess() ? show() : Dispatcher.UIThread.InvokeAsync(show);

        private static Task OnUiThread(Func<Task> show)
            => Dispatcher.UIThread.CheckAccess() ? show() : Dispatcher.UIThread.InvokeAsync(show);
    }
}
