/*
 * Drives the launcher self-update bar from a LauncherSelfUpdateService. Initialize attaches
 * handlers to the service's property-change, progress, check-completed and error events, and
 * Cleanup detaches them. Changes to the three update flags and completed checks recompute
 * visibility and status text in UpdateFromService. Progress events set the bar width and a
 * received/total size string, and errors hide the bar. Only one service is attached at a time.
 */
using System;
using System.Linq;
using ReactiveUI;
using GameLauncher.Localization;
using GameLauncher.Services.Update;
using GameLauncher.ViewModels.Base;
using Avalonia.Media;

namespace GameLauncher.ViewModels.Launcher;
using App = global::GameLauncher.App;

/// <summary>
/// ViewModel for the launcher update bar (similar to download bar)
/// </summary>
public class LauncherUpdateBarViewModel : ControlViewModelBase
{
    private bool _isUpdateBarVisible = false;
    private bool _isDownloading = false;
    private bool _updateReadyToApply = false;
    private string _statusText = string.Empty;
    private string _sizeText = string.Empty;
    private double _progressBarWidth = 0.0;
    private string _applyButtonText = string.Empty;

    /// <summary>
    /// This field is null before Initialize and after unsubscribing; UpdateFromService does nothing
    /// while it is null.
    /// </summary>
    private LauncherSelfUpdateService? _updateService;

    public LauncherUpdateBarViewModel()
    {
        // Initialize with empty values
        StatusText = string.Empty;
        SizeText = string.Empty;
        ProgressBarWidth = 0.0;
        ApplyButtonText = DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ClickToUpdate);
    }

    public bool IsUpdateBarVisible
    {
        get => _isUpdateBarVisible;
        set => this.RaiseAndSetIfChanged(ref _isUpdateBarVisible, value);
    }

    public bool IsDownloading
    {
        get => _isDownloading;
        set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
    }

    public bool UpdateReadyToApply
    {
        get => _updateReadyToApply;
        set => this.RaiseAndSetIfChanged(ref _updateReadyToApply, value);
    }

    public string StatusText
    {
        get => _statusText;
        set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    public string SizeText
    {
        get => _sizeText;
        set => this.RaiseAndSetIfChanged(ref _sizeText, value);
    }

    public double ProgressBarWidth
    {
        get => _progressBarWidth;
        set => this.RaiseAndSetIfChanged(ref _progressBarWidth, value);
    }

    public string ApplyButtonText
    {
        get => _applyButtonText;
        set => this.RaiseAndSetIfChanged(ref _applyButtonText, value);
    }

    /// <summary>
    /// Initialize the update bar with the launcher self-update service
    /// </summary>
    public void Initialize(LauncherSelfUpdateService updateService)
    {
        // Detaching any previously attached service first stops a second Initialize call from
        // leaving the old handlers attached or adding them twice. The detach happens before the
        // null check, so passing null throws only after the old service has already been released.
        if (_updateService != null)
        {
            UnsubscribeFromUpdateService();
        }

        _updateService = updateService ?? throw new ArgumentNullException(nameof(updateService));
        
        // Subscribe to update service events
        _updateService.PropertyChanged += OnUpdateServicePropertyChanged;
        _updateService.DownloadProgressChanged += OnDownloadProgressChanged;
        _updateService.UpdateCheckCompleted += OnUpdateCheckCompleted;
        _updateService.UpdateError += OnUpdateError;
        
        // Update initial state
        UpdateFromService();
    }

    /// <summary>
    /// Clean up subscriptions
    /// </summary>
    public void Cleanup()
    {
        // Calling this again does nothing, because unsubscribing sets the field to null.
        UnsubscribeFromUpdateService();
    }

    private void UnsubscribeFromUpdateService()
    {
        if (_updateService != null)
        {
            _updateService.PropertyChanged -= OnUpdateServicePropertyChanged;
            _updateService.DownloadProgressChanged -= OnDownloadProgressChanged;
            _updateService.UpdateCheckCompleted -= OnUpdateCheckCompleted;
            _updateService.UpdateError -= OnUpdateError;
            _updateService = null;
        }
    }

    /// <summary>
    /// Only the three flags that UpdateFromService reads trigger a refresh; any other property name
    /// is ignored.
    /// </summary>
    private void OnUpdateServicePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(LauncherSelfUpdateService.IsDownloading):
            case nameof(LauncherSelfUpdateService.IsUpdateReadyToInstall):
            case nameof(LauncherSelfUpdateService.IsUpdateAvailable):
                UpdateFromService();
                break;
        }
    }

    private void OnDownloadProgressChanged(object? sender, UpdateDownloadProgressEventArgs e)
    {
        // The width maps the percentage onto a 1360-unit track, so 50% gives 680, and a negative
        // percentage is clamped to 0. For example, 1,572,864 of 3,145,728 bytes gives the size
        // text 1.5 MB / 3 MB.
        var maxWidth = 1360.0; // The download bar track width
        ProgressBarWidth = Math.Max(0, maxWidth * (e.ProgressPercentage / 100.0));
        
        // Update size text with actual download progress
        var downloadedSize = FormatBytes(e.BytesReceived);
        var totalSizeFormatted = FormatBytes(e.TotalBytes);
        SizeText = $"{downloadedSize} / {totalSizeFormatted}";
    }

    private void OnUpdateCheckCompleted(object? sender, UpdateCheckCompletedEventArgs e)
    {
        Console.WriteLine($"LauncherUpdateBarViewModel: Update check completed - Available: {e.UpdateAvailable}, Message: {e.Message}");
        UpdateFromService();
    }

    /// <summary>
    /// Only visibility changes here; the next flag change or completed check runs UpdateFromService
    /// and can show the bar again.
    /// </summary>
    private void OnUpdateError(object? sender, UpdateErrorEventArgs e)
    {
        App.LogErrorToFile($"LauncherUpdateBarViewModel: Update error - {e.Message}: {e.Exception?.Message}");
        
        // Hide update bar on error
        IsUpdateBarVisible = false;
    }

    /// <summary>
    /// The bar shows when any of the three flags is true. The status text follows a fixed priority:
    /// downloading wins over ready to install, which wins over available.
    /// </summary>
    private void UpdateFromService()
    {
        if (_updateService == null) return;

        IsDownloading = _updateService.IsDownloading;
        UpdateReadyToApply = _updateService.IsUpdateReadyToInstall;
        
        // Show/hide update bar based on update state
        IsUpdateBarVisible = _updateService.IsDownloading || 
                           _updateService.IsUpdateReadyToInstall || 
                           _updateService.IsUpdateAvailable;

        // Update status text
        if (_updateService.IsDownloading)
        {
            StatusText = "Downloading launcher update...";
        }
        else if (_updateService.IsUpdateReadyToInstall)
        {
            StatusText = "Update ready to install";
        }
        else if (_updateService.IsUpdateAvailable)
        {
            StatusText = "Launcher update available";
        }
        else
        {
            StatusText = string.Empty;
        }
    }

    /// <summary>
    /// Divides by 1024 until the value is under 1024 or the GB unit is reached, then prints at most
    /// two decimals. For example, 1,572,864 bytes becomes 1.5 MB, while larger sizes stay in GB,
    /// such as 2048 GB. Negative input skips the loop and prints in B.
    /// </summary>
    private string FormatBytes(long bytes)
    {
        var sizes = new[] { "B", "KB", "MB", "GB" };
        double len = bytes;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1) { order++; len /= 1024; }
        return $"{len:0.##} {sizes[order]}";
    }
}
