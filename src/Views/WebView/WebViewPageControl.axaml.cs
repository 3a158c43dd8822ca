/*
 * Shows a web page inside the launcher. A plain panel loads its URL with no install support, while
 * the mods panel also connects the page to the mod install service. That connection lets the
 * page's downloads go to the service, pushes the host's state to the page as JSON, and shows
 * install progress in a status strip that hides itself after a delay. The service's events are
 * subscribed once per control and are handled on the UI thread. The handlers only act while a
 * bridge or download handler is attached, so calling LoadPanel afterwards silences them without
 * unsubscribing.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Mods;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using GameLauncher;

namespace GameLauncher.Views.WebView;
using App = global::GameLauncher.App;

/// <summary>
/// Hosts an embedded WebView2 surface that loads a remote page described by a
/// <see cref="LauncherWebViewPanel"/>. Falls back to an inline message with an
/// "Open in browser" button if the WebView2 runtime is missing.
/// </summary>
public partial class WebViewPageControl : UserControl
{
    private const int STATUS_STRIP_AUTO_HIDE_SECONDS = 5;

    private LauncherWebViewPanel? _currentPanel;
    private IModInstallService? _modInstallService;
    private bool _modEventsSubscribed;
    private DispatcherTimer? _statusHideTimer;

    public WebViewPageControl()
    {
        InitializeComponent();
        // When the embedded view fails to initialise, the fallback panel is revealed; nothing here
        // hides it again.
        PageWebHost.InitializationFailed += (_, _) => RuntimeMissingPanel.IsVisible = true;
        OpenInBrowserButton.Click += OnOpenInBrowserClick;
    }

    public void LoadPanel(LauncherWebViewPanel panel)
    {
        // The handlers are cleared before the same-URL early return, so switching from the mods
        // hub to a plain panel at the same URL keeps the page but still detaches install support.
        PageWebHost.DownloadHandler = null;
        PageWebHost.ModioBridge = null;
        ModStatusStrip.IsVisible = false;

        // Avoid destroy/recreate churn when re-navigating while already showing.
        if (_currentPanel?.Url == panel.Url && PageWebHost.IsWebViewReady)
            return;

        _currentPanel = panel;
        PageWebHost.AllowedHosts = panel.GetEffectiveAllowedHosts();
        PageWebHost.Source = panel.Url;
    }

    public void LoadModsPanel(LauncherWebViewPanel panel, AppInfo app)
    {
        // The service is resolved once and cached, so every later call and the single event
        // subscription use the same instance.
        _modInstallService ??= App.ServiceProvider?.GetService<IModInstallService>();
        if (_modInstallService == null)
        {
            Console.WriteLine("[MODIO] IModInstallService not available; loading hub without install support");
            LoadPanel(panel);
            return;
        }

        SubscribeModEvents(_modInstallService);
        _modInstallService.BeginSession(app);
        ModStatusStrip.IsVisible = false;

        // This must be computed before _currentPanel is overwritten on the next line, otherwise
        // the comparison would always match the new panel.
        bool sameUrlReady = _currentPanel?.Url == panel.Url && PageWebHost.IsWebViewReady;
        _currentPanel = panel;
        PageWebHost.AllowedHosts = panel.GetEffectiveAllowedHosts();

        PageWebHost.DownloadHandler = _modInstallService;
        PageWebHost.ModioBridge = _modInstallService;

        if (!sameUrlReady)
        {
            PageWebHost.Source = panel.Url;
        }
        else
        {
            // Re-entering the already-loaded hub: push the current host state to it again.
            PageWebHost.PushModioHostState(_modInstallService.GetHostStateJson());
        }
    }

    /// <summary>
    /// The flag stops repeated LoadModsPanel calls from stacking duplicate handlers.
    /// Dispatcher.UIThread.Post queues each handler body onto the UI thread, so the service may
    /// raise these events from any thread.
    /// </summary>
    private void SubscribeModEvents(IModInstallService service)
    {
        if (_modEventsSubscribed)
            return;
        _modEventsSubscribed = true;
        service.StatusChanged += (_, status) => Dispatcher.UIThread.Post(() => ShowModStatus(status));
        service.HostStateChanged += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            // A null bridge means a plain panel has replaced the hub, so no state is pushed to
            // that page.
            if (PageWebHost.ModioBridge != null)
                PageWebHost.PushModioHostState(service.GetHostStateJson());
        });

        // Once the hub has initialised, forward the current host state and, if available,
        // the signed-in user's email.
        service.HubInitReceived += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            if (PageWebHost.ModioBridge == null)
                return;
            PageWebHost.PushModioHostState(service.GetHostStateJson());

            string? email = service.GetAuthEmailForHub();
            if (!string.IsNullOrWhiteSpace(email))
            {
                // This serialises to {"payload":{"value":"<email>"}}.
                var message = new { payload = new { value = email } };
                PageWebHost.PostWindowMessageJson(JsonConvert.SerializeObject(message));
            }
        });
    }

    private void ShowModStatus(ModInstallStatusEventArgs status)
    {
        // Status events that arrive while a plain panel is shown are ignored and leave the strip
        // hidden.
        if (PageWebHost.ModioBridge == null && PageWebHost.DownloadHandler == null)
            return;

        // A pending hide from an earlier terminal status is cancelled so it cannot hide this newer
        // status early.
        _statusHideTimer?.Stop();
        ModStatusStrip.IsVisible = true;

        switch (status.Phase)
        {
            case ModInstallPhase.Downloading:
                ModStatusIcon.Value = "fa-solid fa-download";
                ModStatusIcon.Foreground = Avalonia.Media.Brush.Parse("#00A8FF");
                ModStatusText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_InstallStarted, status.ModName);
                break;
            case ModInstallPhase.Updating:
                ModStatusIcon.Value = "fa-solid fa-rotate";
                ModStatusIcon.Foreground = Avalonia.Media.Brush.Parse("#00A8FF");
                ModStatusText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_UpdateAvailable, status.ModName);
                break;
            case ModInstallPhase.Installing:
                ModStatusIcon.Value = "fa-solid fa-box-open";
                ModStatusIcon.Foreground = Avalonia.Media.Brush.Parse("#00A8FF");
                ModStatusText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_Installing, status.ModName);
                break;
            case ModInstallPhase.Completed:
                ModStatusIcon.Value = "fa-solid fa-circle-check";
                ModStatusIcon.Foreground = Avalonia.Media.Brush.Parse("#22C55E");
                ModStatusText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_InstallCompleted, status.ModName);
                ScheduleStatusHide();
                break;
            case ModInstallPhase.Removed:
                ModStatusIcon.Value = "fa-solid fa-trash-can";
                ModStatusIcon.Foreground = Avalonia.Media.Brush.Parse("#9CA3AF");
                ModStatusText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_Uninstalled, status.ModName);
                ScheduleStatusHide();
                break;
            case ModInstallPhase.Failed:
                ModStatusIcon.Value = "fa-solid fa-triangle-exclamation";
                ModStatusIcon.Foreground = Avalonia.Media.Brush.Parse("#EF4444");
                // When the service supplies an error message, it replaces the mod name in the
                // failure text.
                ModStatusText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Mods_InstallFailed, status.ErrorMessage ?? status.ModName);
                ScheduleStatusHide();
                break;
        }

        bool hasProgress = status.ProgressPercent.HasValue;
        // The bar is always shown during Downloading, Installing and Updating, spinning
        // indeterminately if no percent is given. For other phases it appears only when a percent
        // is present. For example, Completed with ProgressPercent 100 gives a visible, determinate
        // bar at 100.
        ModStatusProgress.IsVisible = hasProgress || status.Phase is
            ModInstallPhase.Downloading or ModInstallPhase.Installing or ModInstallPhase.Updating;
        ModStatusProgress.IsIndeterminate = !hasProgress;
        if (hasProgress)
            ModStatusProgress.Value = status.ProgressPercent!.Value;
    }

    /// <summary>
    /// Only Completed, Removed and Failed call this. In-progress phases keep the strip up until a
    /// later status arrives or the panel is reloaded.
    /// </summary>
    private void ScheduleStatusHide()
    {
        if (_statusHideTimer == null)
        {
            _statusHideTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(STATUS_STRIP_AUTO_HIDE_SECONDS),
            };
            _statusHideTimer.Tick += (_, _) =>
            {
                // Stopping the timer makes each hide fire once rather than repeat every interval.
                _statusHideTimer.Stop();
                ModStatusStrip.IsVisible = false;
            };
        }
        // Stop then Start restarts the countdown, so a second terminal status within five seconds
        // gets its own full five seconds.
        _statusHideTimer.Stop();
        _statusHideTimer.Start();
    }

    private void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
    {
        // This does nothing if no panel has been loaded yet or the URL is blank.
        if (!string.IsNullOrWhiteSpace(_currentPanel?.Url))
            Models.Utility.OpenURL(_currentPanel.Url, "link-misc", "webview-open-in-browser", _currentPanel.Title);
    }
}
