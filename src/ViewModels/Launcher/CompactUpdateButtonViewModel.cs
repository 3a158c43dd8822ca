/*
 * Mirrors the state of LauncherSelfUpdateService into bindable properties for a compact update
 * button, and turns a click into either a download or an install call. The constructor subscribes
 * to four service events. Each handler posts its work to the Avalonia UI thread. From there it
 * either re-derives all button state through UpdateFromService or, for download progress, writes
 * the percentage text and bar width directly. ApplyUpdateCommand checks the service flags to
 * decide what to do. Dispose removes the four subscriptions; until it is called, the service's
 * event delegates keep this instance reachable.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;
using GameLauncher.Localization;
using GameLauncher.Services.Update;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Analytics;

namespace GameLauncher.ViewModels.Launcher;

/// <summary>
/// ViewModel for the compact launcher update button
/// </summary>
public class CompactUpdateButtonViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// The single source of truth for which state the button shows. UpdateFromService and
    /// ApplyUpdateAsync only read its flags and never cache them.
    /// </summary>
    private readonly LauncherSelfUpdateService _updateService;
    private readonly IDialogService _dialogService;
    private bool _isUpdateControlVisible;
    private bool _isDownloading;
    private bool _updateButtonVisible;
    /// <summary>
    /// Starts true because UpdateFromService only assigns this in the error, ready and available
    /// branches. In the applying, downloading and hidden states it keeps whatever value it last
    /// had.
    /// </summary>
    private bool _isUpdateButtonEnabled = true;
    /// <summary>
    /// Stays empty until a state assigns it. The downloading and hidden branches of
    /// UpdateFromService never write it, so it keeps the previous text in those states.
    /// </summary>
    private string _statusText = string.Empty;
    /// <summary>
    /// Pixel width of the progress fill, from 0 up to the 90 used for a full bar in
    /// OnDownloadProgressChanged and the applying state.
    /// </summary>
    private double _progressBarWidth;
    private string _buttonBackgroundColor = "#4CAF50";
    /// <summary>
    /// Style class picked by UpdateFromService. Only "Download", "Install" and "Error" are assigned
    /// in this class.
    /// </summary>
    private string _buttonStateClass = "Download";
    private bool _isIconOnly;
    
    public ReactiveCommand<Unit, Unit> ApplyUpdateCommand { get; }

    public Interaction<(string title, string message), bool> ShowConfirmDialog { get; } = new();
    
    public bool IsUpdateControlVisible
    {
        get => _isUpdateControlVisible;
        set => this.RaiseAndSetIfChanged(ref _isUpdateControlVisible, value);
    }
    
    public bool IsDownloading
    {
        get => _isDownloading;
        set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
    }
    
    public bool UpdateButtonVisible
    {
        get => _updateButtonVisible;
        set => this.RaiseAndSetIfChanged(ref _updateButtonVisible, value);
    }
    
    public bool IsUpdateButtonEnabled
    {
        get => _isUpdateButtonEnabled;
        set => this.RaiseAndSetIfChanged(ref _isUpdateButtonEnabled, value);
    }
    
    public string StatusText
    {
        get => _statusText;
        set
        {
            // RaiseAndSetIfChanged notifies only when the value differs, but the tooltip
            // notification below is raised on every set, even when the value is the same.
            this.RaiseAndSetIfChanged(ref _statusText, value);
            // Notify that tooltip needs to be updated
            this.RaisePropertyChanged(nameof(UpdateTooltip));
        }
    }
    
    /// <summary>
    /// Whether to show only the icon (collapsed mode)
    /// </summary>
    public bool IsIconOnly
    {
        get => _isIconOnly;
        set
        {
            // Three computed properties depend on IsIconOnly, so each needs its own notification.
            // A new property derived from IsIconOnly must be added to this list, or bindings to it
            // will go stale.
            this.RaiseAndSetIfChanged(ref _isIconOnly, value);
            this.RaisePropertyChanged(nameof(UpdateTextVisible));
            this.RaisePropertyChanged(nameof(UpdateTooltip));
            this.RaisePropertyChanged(nameof(DownloadPanelMinWidth));
        }
    }
    
    /// <summary>
    /// Visibility of the update text (inverse of IsIconOnly)
    /// </summary>
    public bool UpdateTextVisible => !IsIconOnly;
    
    /// <summary>
    /// Tooltip to show when in icon-only mode
    /// </summary>
    public string? UpdateTooltip => IsIconOnly ? StatusText : null;
    
    /// <summary>
    /// Minimum width for the download panel
    /// </summary>
    public double DownloadPanelMinWidth => IsIconOnly ? 0 : 180;
    
    public double ProgressBarWidth
    {
        get => _progressBarWidth;
        set => this.RaiseAndSetIfChanged(ref _progressBarWidth, value);
    }
    
    public string ButtonBackgroundColor
    {
        get => _buttonBackgroundColor;
        set => this.RaiseAndSetIfChanged(ref _buttonBackgroundColor, value);
    }
    
    public string ButtonStateClass
    {
        get => _buttonStateClass;
        set => this.RaiseAndSetIfChanged(ref _buttonStateClass, value);
    }
    
    public CompactUpdateButtonViewModel(LauncherSelfUpdateService updateService, IDialogService dialogService)
    {
        // Both dependencies are required; a null argument throws before any event subscription is
        // made.
        _updateService = updateService ?? throw new ArgumentNullException(nameof(updateService));
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        
        // Subscribe to update service events
        _updateService.PropertyChanged += OnUpdateServicePropertyChanged;
        // The handlers post to the UI thread before touching bound properties, so the service may
        // raise these events from any thread.
        _updateService.DownloadProgressChanged += OnDownloadProgressChanged;
        _updateService.UpdateCheckCompleted += OnUpdateCheckCompleted;
        _updateService.UpdateError += OnUpdateError;
        
        // Initialize commands
        ApplyUpdateCommand = ReactiveCommand.CreateFromTask(ApplyUpdateAsync);
        
        // Initial state
        UpdateFromService();
    }
    
    private void OnUpdateServicePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // Only these five flags change which branch UpdateFromService picks. Other property
            // names are ignored, and progress arrives through its own event.
            switch (e.PropertyName)
            {
                case nameof(LauncherSelfUpdateService.IsDownloading):
                case nameof(LauncherSelfUpdateService.IsUpdateReadyToInstall):
                case nameof(LauncherSelfUpdateService.IsUpdateAvailable):
                case nameof(LauncherSelfUpdateService.IsApplyingUpdate):
                case nameof(LauncherSelfUpdateService.HasUpdateError):
                    UpdateFromService();
                    break;
            }
        });
    }
    
    private void OnDownloadProgressChanged(object? sender, UpdateDownloadProgressEventArgs e)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // F0 rounds to a whole number, so 42.6 becomes "43%".
            StatusText = $"{e.ProgressPercentage:F0}%";
            // Set progress bar width (max 90px)
            ProgressBarWidth = Math.Max(1, 90 * (e.ProgressPercentage / 100.0));
        });
    }
    
    private void OnUpdateCheckCompleted(object? sender, UpdateCheckCompletedEventArgs e)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            UpdateFromService();
        });
    }
    
    private void OnUpdateError(object? sender, UpdateErrorEventArgs e)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // Sets the retry text first. If HasUpdateError is set, the error branch of
            // UpdateFromService writes the same text again. If a higher-priority flag wins, that
            // branch may replace it.
            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
            UpdateFromService();
        });
    }
    
    /// <summary>
    /// Checks flags in a fixed priority: applying, then downloading, then error, then ready to
    /// install, then available, and otherwise hidden. For example, if IsDownloading and
    /// HasUpdateError are both true, the downloading branch wins. Each branch writes only the
    /// properties it owns.
    /// </summary>
    private void UpdateFromService()
    {
        if (_updateService.IsApplyingUpdate)
        {
            IsUpdateControlVisible = true;
            IsDownloading = true;
            UpdateButtonVisible = false;
            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ApplyingUpdate);
            ButtonStateClass = "Install";
            ProgressBarWidth = 90; // Full bar
        }
        else if (_updateService.IsDownloading)
        {
            IsUpdateControlVisible = true;
            IsDownloading = true;
            // Leaving ProgressBarWidth untouched here means the bar keeps the width from the last
            // progress event instead of being reset on each flag change.
            UpdateButtonVisible = false;
            // StatusText is set by progress handler
            ButtonStateClass = "Download";
        }
        else if (_updateService.HasUpdateError)
        {
            IsUpdateControlVisible = true;
            IsDownloading = false;
            UpdateButtonVisible = true;
            IsUpdateButtonEnabled = true;
            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
            ButtonStateClass = "Error";
            ProgressBarWidth = 0;
        }
        else if (_updateService.IsUpdateReadyToInstall)
        {
            IsUpdateControlVisible = true;
            IsDownloading = false;
            UpdateButtonVisible = true;
            IsUpdateButtonEnabled = true;
            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_InstallUpdate);
            ButtonStateClass = "Install";
            ProgressBarWidth = 0;
        }
        else if (_updateService.IsUpdateAvailable)
        {
            IsUpdateControlVisible = true;
            IsDownloading = false;
            UpdateButtonVisible = true;
            IsUpdateButtonEnabled = true;
            StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_DownloadUpdate);
            ButtonStateClass = "Download";
            ProgressBarWidth = 0;
        }
        else
        {
            // This branch leaves StatusText and IsUpdateButtonEnabled as they were; they only
            // matter again once a visible state rewrites them.
            IsUpdateControlVisible = false;
            IsDownloading = false;
            UpdateButtonVisible = false;
            ButtonStateClass = "Download";
            ProgressBarWidth = 0;
        }
    }
    
    /// <summary>
    /// Checks IsUpdateReadyToInstall before IsUpdateAvailable, so a finished download is installed
    /// rather than fetched again. If neither flag is set, the click is only recorded for analytics.
    /// </summary>
    private async Task ApplyUpdateAsync()
    {
        // Track analytics for launcher update button click
        AnalyticsService.TrackUiClick(
            "action-launcher",
            "launcher-update",
            "Launcher Update (Compact Button)"
        );
        
        if (_updateService.IsUpdateReadyToInstall)
        {
            try
            {
                StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ApplyingUpdate);
                // Disabled before the await so the button cannot be pressed again during the
                // install. It is re-enabled here only on failure; on success, the service's own
                // flag changes drive UpdateFromService.
                IsUpdateButtonEnabled = false;
                
                // Apply the update directly without showing another dialog
                await _updateService.ApplyUpdateAsync();
            }
            catch (Exception ex)
            {
                // The error dialog is awaited first, so the enabled state and retry text are
                // restored only after the user dismisses it.
                await _dialogService.ShowErrorAsync(DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ErrorTitle), ex.Message);
                IsUpdateButtonEnabled = true;
                StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
            }
        }
        else if (_updateService.IsUpdateAvailable)
        {
            try
            {
                // Switches the UI to the downloading look immediately, before the service raises
                // its own IsDownloading change.
                IsDownloading = true;
                UpdateButtonVisible = false;
                StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Update_DownloadingLauncherUpdate);
                
                await _updateService.DownloadUpdateAsync();
            }
            catch (Exception ex)
            {
                await _dialogService.ShowErrorAsync(DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ErrorTitle), ex.Message);
                IsDownloading = false;
                // Restores the button after a failed download so the user can retry.
                // UpdateFromService may still overwrite these values when the service reports its
                // error flags.
                UpdateButtonVisible = true;
                StatusText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_RetryUpdate);
            }
        }
    }
    
    /// <summary>
    /// Force refresh of localized text
    /// </summary>
    public void RefreshLocalization()
    {
        // Re-running UpdateFromService fetches every localized string again. In the downloading
        // state StatusText is not rewritten, so the percentage stays until the next progress
        // event.
        UpdateFromService();
    }
    
    public void Dispose()
    {
        // Removes exactly the four handlers added in the constructor. Work already posted to the
        // UI thread before this call can still run afterwards.
        _updateService.PropertyChanged -= OnUpdateServicePropertyChanged;
        _updateService.DownloadProgressChanged -= OnDownloadProgressChanged;
        _updateService.UpdateCheckCompleted -= OnUpdateCheckCompleted;
        _updateService.UpdateError -= OnUpdateError;
    }
}
