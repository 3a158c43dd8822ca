/*
 * Logs each popup button navigation request and passes it to the subscribers of
 * NavigationRequested. Navigate drops null requests and logs the action and target. It then raises
 * the event. When nothing is subscribed, the request is only logged.
 */
using System;
using GameLauncher.Models.LauncherPopup;
using Microsoft.Extensions.Logging;

namespace GameLauncher.Services.LauncherPopup
{
    public sealed class LauncherPopupNavigationRequest
    {
        public required PopupButtonAction Action { get; init; }
        /// <summary>
        /// Nullable, and passed to handlers exactly as given; Navigate never inspects it.
        /// </summary>
        public string? TargetValue { get; init; }
    }

    /// <summary>
    /// Fires navigation requests from popup CTA buttons for local or external launcher handling.
    /// </summary>
    public sealed class LauncherNavigationService : ILauncherNavigationService
    {
        private readonly ILogger<LauncherNavigationService> _logger;

        public event EventHandler<LauncherPopupNavigationRequest>? NavigationRequested;

        public LauncherNavigationService(ILogger<LauncherNavigationService> logger)
        {
            _logger = logger;
        }

        public void Navigate(LauncherPopupNavigationRequest request)
        {
            if (request == null) return;

            _logger.LogInformation(
                "[LauncherNavigation] Navigation requested Action={Action} Target={Target}",
                request.Action, request.TargetValue);

            // Handlers run synchronously on the caller's thread before Navigate returns, so an
            // exception thrown by a handler propagates to the caller.
            NavigationRequested?.Invoke(this, request);
        }
    }
}
