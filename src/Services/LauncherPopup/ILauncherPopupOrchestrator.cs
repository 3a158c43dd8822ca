/*
 * Shows the startup popups over a given owner window; an optional token cancels the wait.
 */
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;

namespace GameLauncher.Services.LauncherPopup
{
    public interface ILauncherPopupOrchestrator
    {
        Task ShowStartupPopupsAsync(Window ownerWindow, CancellationToken ct = default);
    }
}
