/*
 * Runs the startup popup sequence at most once per orchestrator instance. It loads the scheduling
 * state, fetches active popups for the configured launcher, client and current language, and
 * preloads their images in parallel. It then walks the list in order and shows each popup that the
 * scheduling service approves. Each show waits for the previous dialog to close, so popups appear
 * one at a time. Every dialog is built on the UI thread, and its view model receives the shared
 * scheduling and navigation services. Errors are written to the console or the logger and are not
 * thrown to the caller.
 */
using System.Threading;
using Avalonia.Controls;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.LauncherPopup;
using GameLauncher.Models.Patcher;
using GameLauncher.Localization;
using GameLauncher.ViewModels.Dialogs.LauncherPopupDialog;
using GameLauncher.Views.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLauncher.Services.LauncherPopup
{
    /// <summary>
    /// Runs the one-shot launcher popup flow at application startup:
    /// fetch → filter by scheduling → show eligible popups.
    /// </summary>
    public sealed class LauncherPopupOrchestrator : ILauncherPopupOrchestrator
    {
        private readonly ILauncherPopupService _popupService;
        private readonly ILauncherPopupSchedulingService _schedulingService;
        private readonly ILauncherNavigationService _navigationService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<LauncherPopupOrchestrator> _logger;

        /// <summary>
        /// 0 until the first call of ShowStartupPopupsAsync, then 1 from then on; it is only
        /// changed through Interlocked so that two concurrent callers cannot both start the flow.
        /// </summary>
        private int _executed;

        public LauncherPopupOrchestrator(
            ILauncherPopupService popupService,
            ILauncherPopupSchedulingService schedulingService,
            ILauncherNavigationService navigationService,
            IServiceProvider serviceProvider,
            ILogger<LauncherPopupOrchestrator> logger)
        {
            _popupService = popupService;
            _schedulingService = schedulingService;
            _navigationService = navigationService;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        /// <summary>
        /// Entry point called once after the main window is shown.
        /// Subsequent calls are ignored.
        /// </summary>
        public async Task ShowStartupPopupsAsync(
            Window ownerWindow,
            CancellationToken ct = default)
        {
            // Exchange returns the previous value, so only the first caller sees 0. The flag is
            // set before any work starts, so a run that fails or is cancelled is never retried on
            // this instance.
            if (Interlocked.Exchange(ref _executed, 1) == 1)
            {
                _logger.LogDebug("[LauncherPopupOrchestrator] Already executed – skipping duplicate invocation");
                return;
            }

            Console.WriteLine("[LauncherPopupOrchestrator] Starting popup orchestration");

            // Catches everything, including cancellation thrown by the fetch or a faulted image
            // preload, so the startup caller never sees an exception from this flow.
            try
            {
                // 1. Load shown state from disk
                await _schedulingService.LoadAsync().ConfigureAwait(false);

                // 2. Fetch active popups from API
                var launcherId = LauncherConfig.LAUNCHER_ID;
                // A missing client id is sent as an empty string rather than null, and the console
                // line below reports only whether it is set, never its value.
                var clientId = LauncherConfig.CLIENT_ID ?? string.Empty;

                // Language used for the API request
                var language = DesktopLocalization.CurrentLanguage ?? "en_US";

                Console.WriteLine($"[LauncherPopupOrchestrator] launcherId={launcherId}, clientId={(string.IsNullOrEmpty(clientId) ? "EMPTY" : "SET")}, lang={language}");

                var popups = await _popupService
                    .FetchActivePopupsAsync(launcherId, language, clientId, ct)
                    .ConfigureAwait(false);

                // A null result and an empty result both end the run here, before any image is
                // preloaded or any scheduling check runs.
                if (popups == null || popups.Count == 0)
                {
                    Console.WriteLine("[LauncherPopupOrchestrator] No popups to display");
                    return;
                }

                Console.WriteLine($"[LauncherPopupOrchestrator] {popups.Count} popup(s) to process");

                // 3. Pre-load all popup images before showing anything, so the dialog
                //    renders complete from the first frame.
                await PreloadPopupImagesAsync(popups);

                // Popups are handled in the order the service returned them. The preload above
                // covered every popup, including ones this loop will skip.
                foreach (var popup in popups)
                {
                    // Cancellation is only checked between popups; breaking here leaves the
                    // remaining popups unshown without throwing.
                    if (ct.IsCancellationRequested) break;

                    // Eligibility is checked just before each show, after any earlier popup has
                    // already been marked shown and closed.
                    var shouldShow = _schedulingService.ShouldShowPopup(popup);
                    Console.WriteLine($"[LauncherPopupOrchestrator] Popup {popup.Id} – ShouldShow: {shouldShow}, FrequencyMode: {popup.FrequencyMode}");

                    if (shouldShow)
                    {
                        // Awaited, so at most one dialog is open at a time and the next popup is
                        // not considered until this dialog closes or the wait is cancelled.
                        await ShowPopupOnUiAsync(ownerWindow, popup, ct).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[LauncherPopupOrchestrator] Failed to run popup orchestration: {ex}");
            }
        }

        /// <summary>
        /// Polls on the UI thread every 200 ms, for up to 20 s, until the owner window is visible.
        /// It then waits a further 500 ms, opens a non-modal dialog and waits for its Closed event.
        /// Cancellation during any wait returns quietly; other errors are logged and swallowed, so
        /// the caller's loop moves on to the next popup.
        /// </summary>
        private async Task ShowPopupOnUiAsync(
            Window ownerWindow,
            LauncherPopupManifestItem popup,
            CancellationToken ct)
        {
            try
            {
                // Wait until the owner window is actually visible so the popup
                // never appears before the main window.
                var deadline = Environment.TickCount64 + 20_000;
                // Example: if the window becomes visible 1.1 s after the loop starts, the poll at
                // about 1.2 s sees it and breaks; if it never does, the loop exits once
                // TickCount64 passes the deadline.
                while (Environment.TickCount64 < deadline)
                {
                    // IsVisible is read through the dispatcher because ConfigureAwait(false) may
                    // leave this method off the UI thread. A null owner counts as not visible.
                    if (await Dispatcher.UIThread.InvokeAsync(() => ownerWindow?.IsVisible ?? false))
                        break;
                    await Task.Delay(200, ct).ConfigureAwait(false);
                }

                // Verify owner is visible; if not, skip so we don't show without a parent.
                if (!await Dispatcher.UIThread.InvokeAsync(() => ownerWindow?.IsVisible ?? false))
                {
                    // Reached after the deadline passes without visibility, or when the owner is
                    // null. MarkShown has not run at this point, so the popup is not recorded as
                    // shown.
                    _logger.LogWarning("[LauncherPopupOrchestrator] Owner window never became visible – skipping popup {Id}", popup.Id);
                    return;
                }

                // Extra buffer before showing the popup
                await Task.Delay(500, ct).ConfigureAwait(false);

                // RunContinuationsAsynchronously keeps the awaiting code below from resuming
                // inline inside the Closed handler on the UI thread.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Only the logger comes from the container; the view model is built by hand
                    // for this specific popup, together with the dialog, on the UI thread.
                    var vmLogger = _serviceProvider.GetRequiredService<ILogger<LauncherPopupDialogViewModel>>();
                    var vm = new LauncherPopupDialogViewModel(popup, _schedulingService, vmLogger, _navigationService);
                    // Recorded as shown as soon as the dialog is built, before the user sees or
                    // closes it, so the record stands even if the later wait is cancelled.
                    _schedulingService.MarkShown(popup);

                    var dialog = new LauncherPopupDialog(vm, ownerWindow);
                    // Attached before Show so that a close is never missed; TrySetResult tolerates
                    // a repeated Closed notification.
                    dialog.Closed += (_, _) => tcs.TrySetResult(true);
                    // Show is non-modal, so the close is observed through tcs instead of a dialog
                    // result.
                    dialog.Show();
                });

                // Wait until the dialog is closed by the user before continuing.
                await tcs.Task.WaitAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is silently ignored
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[LauncherPopupOrchestrator] Failed to display popup {Id}", popup.Id);
            }
        }

        /// <summary>
        /// Downloads all popup images in parallel before any dialog is shown.
        /// </summary>
        private static async Task PreloadPopupImagesAsync(IReadOnlyList<LauncherPopupManifestItem> popups)
        {
            var tasks = new List<Task>();

            foreach (var popup in popups)
            {
                var content = popup.Content;
                // Popups without content add no downloads; each of the three image URLs is queued
                // only when it is non-blank.
                if (content == null) continue;

                if (!string.IsNullOrWhiteSpace(content.BackgroundImageUrl))
                    tasks.Add(Utility.PreloadImageHighPriorityAsync(content.BackgroundImageUrl));
                if (!string.IsNullOrWhiteSpace(content.LogoImageUrl))
                    tasks.Add(Utility.PreloadImageHighPriorityAsync(content.LogoImageUrl));
                if (!string.IsNullOrWhiteSpace(content.SimpleImageUrl))
                    tasks.Add(Utility.PreloadImageHighPriorityAsync(content.SimpleImageUrl));
            }

            // If any preload task faults, WhenAll rethrows and the exception ends the whole run in
            // the caller's catch before any popup is shown.
            if (tasks.Count > 0)
                await Task.WhenAll(tasks);
        }
    }
}
