/*
 * Code-behind for an Avalonia window that confirms uninstalling an app. The constructor that takes
 * an app gets the installation service from the desktop main window and the dialog service from
 * the app's service provider. It also reads the selected environment, passes all of these to the
 * view model and sets it as DataContext. The window registers for localization, applies the flow
 * direction and unregisters when closed, and the view model closes it through RequestClose.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GameLauncher.Localization;
using GameLauncher.ViewModels.Windows;
using GameLauncher.Models.App;
using GameLauncher.Services.App;
using GameLauncher.Services.Dialog;
using System;
using System.Runtime.CompilerServices;

namespace GameLauncher.Views;

public partial class UninstallWindow : Window, ILocalizable
{
    public UninstallWindowViewModel ViewModel { get; }
    
    /// <summary>
    /// Reads straight through to the view model, so callers can check the result after the window
    /// closes.
    /// </summary>
    public bool Confirmed => ViewModel.Confirmed;

    /// <summary>
    /// Builds a view model with no services, and sets up no localization registration or close
    /// handler.
    /// </summary>
    public UninstallWindow()
    {
        InitializeComponent();
        ViewModel = new UninstallWindowViewModel();
        this.DataContext = ViewModel;
    }

    public UninstallWindow(AppInfo gameInfo)
    {
        InitializeComponent();
        
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow as MainWindow;
        // If the main window or a required service is missing, the constructor logs and returns
        // early, leaving ViewModel and DataContext unset.
        if (mainWindow == null)
        {
            GameLauncher.App.LogErrorToFile("[UninstallWindow] Cannot initialize - MainWindow is null");
            return;
        }
        
        var installationService = mainWindow!.GameInstallationService;
        var dialogService = GameLauncher.App.ServiceProvider?.GetService(typeof(IDialogService)) as IDialogService;

        if (installationService == null || dialogService == null)
        {
            GameLauncher.App.LogErrorToFile("[UninstallWindow] Cannot initialize - Required services are null");
            return;
        }
        
        AppEnvironmentDto? currentEnvironment = null;
        // A failure while reading the environment is only logged, and the view model then receives
        // null.
        try
        {
            currentEnvironment = mainWindow.GameEnvironmentService?.CurrentSelectedEnvironment;
            GameLauncher.App.LogErrorToFile("[UninstallWindow] Current environment: " + (currentEnvironment?.Name ?? "null"));
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile("[UninstallWindow] Error getting environment: " + ex.Message);
        }
        
        ViewModel = new UninstallWindowViewModel(gameInfo, installationService, dialogService, currentEnvironment);
        this.DataContext = ViewModel;
        
        LocalizationManager.Register(this);
        this.RefreshLocalization();
        
        this.Closed += UninstallWindow_Closed;

        LocalizationManager.Register(this);
        this.Closed += UninstallWindow_Closed;
        
        // Closes the window and completes the interaction with Unit so the view model's awaiting
        // call can continue.
        ViewModel.RequestClose.RegisterHandler(context =>
        {
            this.Close();
            context.SetOutput(System.Reactive.Unit.Default);
            return System.Threading.Tasks.Task.CompletedTask;
        });
    }



    public void RefreshLocalization()
    {
        try
        {
            this.FlowDirection = DesktopLocalization.CurrentFlowDirection;
            GameLauncher.App.LogErrorToFile($"[UninstallWindow] RefreshLocalization completed - FlowDirection: {FlowDirection}");
        }
        catch (Exception ex)
        {
            GameLauncher.App.LogErrorToFile($"[UninstallWindow] Error in RefreshLocalization: {ex.Message}");
        }
    }

    /// <summary>
    /// Unregistering on close stops the localization manager from refreshing a window that is gone.
    /// </summary>
    private void UninstallWindow_Closed(object? sender, EventArgs e)
    {
        LocalizationManager.Unregister(this);
    }
}
