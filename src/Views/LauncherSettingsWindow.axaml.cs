using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaBrireTro.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models;
using GameLauncher.Services.Offline;
using GameLauncher.Services.Session;
using GameLauncher.Services.Update;
using GameLauncher.ViewModels.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Views;

public partial class LauncherSettingsWindow : Window, ILocalizable
{
    private readonly LauncherSettingsWindowViewModel _viewModel;
    private readonly IUserSessionService? _userSessionService;
    private readonly IOfflineModeService? _offlineModeService;
    private readonly LauncherSelfUpdateService? _updateService;
    
    /// <summary>
    /// Static, so every instance of the window shares one value.
    /// </summary>
    private static Action<object>? ExecuteCommandHandler;

    public LauncherSettingsWindow()
    {
        InitializeComponent();
        
        // Load default game icon from embedded resource for About tab
        LoadDefaultGameIcon();

        // The view model must exist before any handler that touches it can run; the Opened and
        // service handlers below all read _viewModel.
        _viewModel = new LauncherSettingsWindowViewModel();
        DataContext = _viewModel;
        
        _userSessionService = GameLauncher.App.ServiceProvider?.GetService(typeof(IUserSessionService)) as IUserSessionService;
        _offlineModeService = GameLauncher.App.ServiceProvider?.GetService(typeof(IOfflineModeService)) as IOfflineModeService;
        if (_offlineModeService != null)
        {
            _offlineModeService.OfflineModeChanged += OnOfflineModeChanged;
            _offlineModeService.RefreshingChanged += OnOfflineRefreshingChanged;
            // Posted rather than applied inline so the initial offline state is drawn after
            // construction finishes, once the window's controls and view model are in place.
            Avalonia.Threading.Dispatcher.UIThread.Post(
                () => ApplyOfflineStatus(_offlineModeService.IsOffline));
        }

        // Subscribe to update service for auto-updating button text
        if (Avalonia.Application.Current is GameLauncher.App app && app.LauncherSelfUpdateService != null)
        {
            _updateService = app.LauncherSelfUpdateService;
            _updateService.PropertyChanged += OnUpdateServicePropertyChanged;
            _updateService.DownloadProgressChanged += OnUpdateDownloadProgress;
        }

        // Subscribe to language changes for this window
        DesktopLocalization.LanguageChanged += OnLanguageChanged;

        // Registered here and unregistered on Closed; the two must stay paired or the manager
        // keeps a reference to a closed window.
        LocalizationManager.Register(this);

        // Subscribe to Opened event to wire up commands (ReactiveObject pattern)
        Opened += LauncherSettingsWindow_Opened;
        Closed += LauncherSettingsWindow_Closed;
    }
    
    /// <summary>
    /// Constructor that accepts initial tab to display
    /// </summary>
    /// <param name="initialTab">The tab to open: "account", "about", "privacypolicy", or "termsofservice"</param>
    public LauncherSettingsWindow(string? initialTab) : this()
    {
        // A null or empty tab name adds no handler, so the window opens exactly as the
        // parameterless constructor leaves it.
        if (!string.IsNullOrEmpty(initialTab))
        {
            // Set the tab after window is opened
            Opened += (s, e) =>
            {
                // Only the four listed names select a tab; any other non-empty value leaves the
                // default tab selected. The handler runs on Opened, after the parameterless
                // constructor's own Opened handler, so settings are already loaded when the tab
                // switches.
                switch (initialTab.ToLower())
                {
                    case "account":
                        if (tabAccount != null)
                            tabAccount.IsSelected = true;
                        break;
                    case "about":
                        if (tabAbout != null)
                            tabAbout.IsSelected = true;
                        break;
                    case "privacypolicy":
                        if (tabPrivacyPolicy != null)
                            tabPrivacyPolicy.IsSelected = true;
                        break;
                    case "termsofservice":
                        if (tabTermsOfService != null)
                            tabTermsOfService.IsSelected = true;
                        break;
                }
            };
        }
    }

    /// <summary>
    /// Wire up event handlers to ReactiveCommands when window is opened.
    /// This follows the correct ReactiveUI pattern for ReactiveObject ViewModels.
    /// </summary>
    private void LauncherSettingsWindow_Opened(object? sender, EventArgs e)
    {
        GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Window opened");

        // Subscribe to ReactiveCommand execution events (ReactiveObject pattern)
        _viewModel.CloseCommand.Subscribe(_ => HandleCloseCommand());
        // These subscriptions are made on every Opened event. A window opens once, so each handler
        // is attached a single time per window.
        _viewModel.ApplySpeedLimitCommand.Subscribe(_ => HandleApplySpeedLimitCommand());
        _viewModel.OpenTermsOfServiceCommand.Subscribe(_ => HandleOpenTermsOfServiceCommand());
        _viewModel.OpenPrivacyPolicyCommand.Subscribe(_ => HandleOpenPrivacyPolicyCommand());
        _viewModel.OpenGameLauncherCommand.Subscribe(_ => HandleOpenGameLauncherCommand());
        _viewModel.OpenGameLauncherCloudCommand.Subscribe(_ => HandleOpenGameLauncherCloudCommand());
        _viewModel.SignOutCommand.Subscribe(_ => HandleSignOutCommand());

        // Attached after construction so the programmatic selection made by RefreshSettings below
        // goes through the handler only once the window is live; RefreshSettings runs after this
        // line, so any selection change it causes does reach the handler.
        ComboBox_Language.SelectionChanged += HandleLanguageChanged;
        checkBox_EnableSpeedLimit.IsCheckedChanged += HandleSpeedLimitCheckboxChanged;
        
        AdjustResolutionOptions();
        RefreshSettings();
        LoadUserAvatar();
        _viewModel.LoadAccountInfo();
        
        // Subscribe to session changes to refresh account info when user logs in/out
        if (_userSessionService != null)
        {
            // Subscribed on open but removed on Closed, matching the lifetime of the other service
            // subscriptions.
            _userSessionService.SessionChanged += OnSessionChanged;
        }
        
        // Refresh localization for all controls (including TabItems in TabControl)
        RefreshLocalization();
    }
    
    /// <summary>
    /// Load default game icon from application resources for About tab
    /// </summary>
    private void LoadDefaultGameIcon()
    {
        try
        {
            var bitmap = ImageHelper.LoadFromResource("/Assets/Images/Examples/example_icon_game_launcher.png");
            if (DefaultGameIcon != null)
            {
                DefaultGameIcon.Source = bitmap;
            }
        }
        catch (Exception ex)
        {
            // A missing or unreadable icon only leaves the About tab image empty; the window still
            // opens.
            Console.WriteLine($"Failed to load default game icon: {ex.Message}");
        }
    }

    /// <summary>
    /// Every event subscribed in the constructor or on open is removed here; the services outlive
    /// this window and would otherwise keep it alive and call into disposed controls.
    /// </summary>
    private void LauncherSettingsWindow_Closed(object? sender, EventArgs e)
    {
        GameLauncher.App.LogErrorToFile("[LauncherSettingsWindow] Window closed");
        LocalizationManager.Unregister(this);

        // Unsubscribe from language changes
        DesktopLocalization.LanguageChanged -= OnLanguageChanged;
        
        // Unsubscribe from session changes
        if (_userSessionService != null)
        {
            _userSessionService.SessionChanged -= OnSessionChanged;
        }

        if (_offlineModeService != null)
        {
            _offlineModeService.OfflineModeChanged -= OnOfflineModeChanged;
            _offlineModeService.RefreshingChanged -= OnOfflineRefreshingChanged;
        }

        // Unsubscribe from update service events
        if (_updateService != null)
        {
            _updateService.PropertyChanged -= OnUpdateServicePropertyChanged;
            _updateService.DownloadProgressChanged -= OnUpdateDownloadProgress;
        }

        // Apply and save launcher settings only - download states are managed independently
        SettingsManager.Settings.OnAppLaunchAction = _viewModel.SelectedOnAppLaunchActionIndex;
        SettingsManager.SaveSettings();
    }

    public void RefreshSettings()
    {
        _viewModel.SelectedLanguageIndex = GetSelectedLanguageIndex(SettingsManager.Settings.Language);
        SetComboBoxSelectionByResolutionIndex(SettingsManager.Settings.CurrentResolution);
        _viewModel.SelectedOnAppLaunchActionIndex = SettingsManager.Settings.OnAppLaunchAction;
        
        // Zero or a negative value means no cap. For example 0 shows the checkbox cleared and the
        // text "0", while 12.5 shows it checked and the text "12.5".
        double maxDownloadSpeedMBps = SettingsManager.Settings.MaxDownloadSpeedMBps;
        
        // Determine if speed limit is enabled (any value > 0)
        bool enableSpeedLimit = maxDownloadSpeedMBps > 0;
        _viewModel.EnableSpeedLimit = enableSpeedLimit;
        
        // Display the speed in MB/s
        _viewModel.DownloadSpeedLimit = maxDownloadSpeedMBps > 0 
            ? maxDownloadSpeedMBps.ToString(CultureInfo.InvariantCulture)
            : "0";
        
        // Load watermark visibility from launcher config
        try
        {
            // The main window's service is preferred; the DI container is used only when there is
            // no desktop lifetime or main window.
            var window = Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime
                ? lifetime.MainWindow as MainWindow
                : null;
            
            var launcherConfigService = window?.LauncherConfigService ?? GameLauncher.App.ServiceProvider?.GetService<GameLauncher.Services.Configuration.ILauncherConfigurationService>();
            
            if (launcherConfigService != null)
            {
                _viewModel.IsAboutWatermarkVisible = launcherConfigService.ShowAboutWatermark;
            }
        }
        catch (Exception ex)
        {
            // Any failure hides the watermark rather than letting the error reach the caller.
            GameLauncher.App.LogErrorToFile($"[LauncherSettingsWindow] Error loading watermark visibility: {ex.Message}");
            _viewModel.IsAboutWatermarkVisible = false;
        }

        // Refresh localization for all controls AFTER loading settings
        RefreshLocalization();
        
        // Update button text to reflect current settings/update state (not hardcoded from XAML)
        UpdateSettingsUpdateState();
    }
    
    // ===== Session Change Handlers =====
    
    /// <summary>
    /// Handle session change events - refresh account info when user logs in or out.
    /// </summary>
    private void OnSessionChanged(object? sender, UserSessionChangedEventArgs e)
    {
        // Marshal to UI thread for safety (event may be raised on background thread)
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // Refresh account info when session changes (e.g., user signed in/out)
            _viewModel.LoadAccountInfo();
            
            // Also reload avatar if needed
            LoadUserAvatar();
        });
    }
}
