/*
 * Code-behind for the launcher's update bar. On load it creates a view model bound to the app's
 * self-update service, if the app has one, and tears it down on unload. The button handler records
 * an analytics click and then does one of three things: installs a ready update, starts a
 * download, or shows an error dialog. Any exception is logged and reported through the dialog
 * service.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.Localization;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Update;
using GameLauncher.ViewModels.Launcher;
using System;

namespace GameLauncher.Views.Launcher;
using App = global::GameLauncher.App;

public partial class LauncherUpdateBarControl : UserControl
{
    private LauncherUpdateBarViewModel? _viewModel;
    private readonly IDialogService _dialogService;

    public LauncherUpdateBarControl()
    {
        InitializeComponent();
        // The dialog service is resolved here, so building the control throws if no provider
        // exists or no IDialogService is registered.
        _dialogService = App.ServiceProvider?.GetService(typeof(IDialogService)) as IDialogService
            ?? throw new InvalidOperationException("IDialogService not registered");

        this.Loaded += OnControlLoaded;
        this.Unloaded += OnControlUnloaded;
    }

    private void OnControlLoaded(object? sender, RoutedEventArgs e)
    {
        // Each load builds a fresh view model, but only if a self-update service exists. Without
        // one, _viewModel stays null and clicks return early.
        if (Avalonia.Application.Current is GameLauncher.App app && app.LauncherSelfUpdateService != null)
        {
            _viewModel = new LauncherUpdateBarViewModel();
            this.DataContext = _viewModel;
            _viewModel.Initialize(app.LauncherSelfUpdateService);
        }
    }

    private void OnControlUnloaded(object? sender, RoutedEventArgs e)
    {
        _viewModel?.Cleanup();
        // Clearing the reference after Cleanup makes clicks after unload return early.
        _viewModel = null;
    }

    private async void ApplyUpdateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (_viewModel == null) return;

        AnalyticsService.TrackUiClick(
            "action-launcher",
            "launcher-update",
            "Launcher Update (Update Bar)");

        try
        {
            if (Avalonia.Application.Current is GameLauncher.App app && app.LauncherSelfUpdateService != null)
            {
                var updateService = app.LauncherSelfUpdateService;

                // A downloaded update is installed first. A download starts only when one is
                // available and none is running, so clicking during a download reaches the error
                // branch.
                if (updateService.IsUpdateReadyToInstall)
                {
                    await updateService.ApplyUpdateAsync();
                }
                else if (updateService.IsUpdateAvailable && !updateService.IsDownloading)
                {
                    await updateService.DownloadUpdateAsync();
                }
                else
                {
                    GameLauncher.App.LogErrorToFile("Update Error: The update is not ready to be applied.");
                    await _dialogService.ShowErrorAsync(
                        DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ErrorTitle),
                        "The update is not ready to be applied.");
                }
            }
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"LauncherUpdateBarControl: Error applying update: {ex.Message}");
            await _dialogService.ShowErrorAsync(
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ErrorTitle),
                DesktopLocalization.Get(DesktopLocalizationID.Desktop_LauncherUpdate_ErrorMessage) + ": " + ex.Message);
        }
    }
}
