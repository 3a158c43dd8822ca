/*
 * Runs the sign-in window. It builds its view model from the app's service provider when one
 * exists, binds it as DataContext, and answers the view model's interactions by showing message
 * boxes, opening launcher settings, closing the window or moving on to the main window. The
 * sign-in outcome is exposed through AuthenticationTask, whose completion source is set to true
 * when navigation starts and to false when navigation throws or the window closes first. Every
 * completion uses TrySetResult, so whichever result comes first stands. Pointer presses drag the
 * window, legal links follow manifest flags, and resolution changes are posted to the UI thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using AvaloniaBrireTro.Helpers;
using GameLauncher.Localization;
using GameLauncher.ViewModels.Auth;
using GameLauncher.Views;
using GameLauncher.Views.Auth;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Window;
using GameLauncher.Services.Analytics;
using GameLauncher.Models;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using ReactiveUI;

namespace GameLauncher.Views.Auth;
using App = global::GameLauncher.App;

public partial class SignInWindow : Window, ILocalizable
{
    private readonly SignInWindowViewModel _viewModel;
    /// <summary>
    /// Completed exactly once. Callers await AuthenticationTask to learn whether sign-in led to
    /// navigation (true) or ended another way (false).
    /// </summary>
    private readonly TaskCompletionSource<bool> _authenticationCompletionSource = new();

    #region Constructor & Properties

    /// <summary>
    /// Raised right after the completion source is set to true, before any main window is created.
    /// </summary>
    public event EventHandler? AuthenticationCompleted;

    public Task<bool> AuthenticationTask => _authenticationCompletionSource.Task;

    private double _lastScaleX = 1.0;
    private double _lastScaleY = 1.0;
    private const int BASE_RESOLUTION_WIDTH = 1600;
    private const int BASE_RESOLUTION_HEIGHT = 900;
    private const int ACTUAL_WINDOW_WIDTH = 420;
    private const int ACTUAL_WINDOW_HEIGHT = 600;

    public SignInWindow()
    {
        // Must run first, because the later steps touch named controls such as Logo, AppleLogo and
        // RootContainer.
        InitializeComponent();

        // The view model gets the auth, session, Discord and offline services the program registers.
        _viewModel = App.ServiceProvider is { } services
            ? Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<SignInWindowViewModel>(services)
            : new SignInWindowViewModel();
        DataContext = _viewModel;

        LoadImages();
        RegisterInteractionHandlers();
        RefreshLocalization();
        ApplySavedResolution();

        PointerPressed += OnWindowPointerPressed;
        // The closing handler unregisters localization and resolves AuthenticationTask as false if
        // it is still pending.
        Closing += OnWindowClosing;

        // WindowResolution.ResolutionChanged is a static event, so the window stays referenced for
        // as long as this subscription exists.
        SubscribeToGlobalEvents();

        RootContainer.LayoutUpdated += (_, __) => UpdateViewBoxSizeFromContent();
        LayoutUpdated += (_, __) => UpdateViewBoxSizeFromContent();

        LocalizationManager.Register(this);

        // WhenAnyValue emits the current tab index as soon as it is subscribed and again on every
        // change, so sizing and focus are applied for the starting tab too.
        _viewModel.WhenAnyValue(vm => vm.SelectedTabIndex)
            .Subscribe(tabIndex =>
            {
                UpdateViewBoxSizeFromContent();

                SetFocusToFirstInputInCurrentTab(tabIndex);
            });

        // The first emission above runs during construction, before the window is shown, so
        // focusing is repeated once the window has opened.
        this.Opened += (_, __) =>
        {
            SetFocusToFirstInputInCurrentTab(_viewModel.SelectedTabIndex);
        };
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so images, localization, resolution, window
    /// events and global subscriptions are set up there only once. A null viewModel throws
    /// ArgumentNullException after that constructor has already run.
    /// </summary>
    public SignInWindow(SignInWindowViewModel viewModel) : this()
    {
        // Replaces the view model created by the parameterless constructor, so the view model
        // wiring is repeated here for the supplied model.
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        DataContext = _viewModel;

        RegisterInteractionHandlers();
        _viewModel.WhenAnyValue(vm => vm.SelectedTabIndex)
            .Subscribe(tabIndex =>
            {
                UpdateViewBoxSizeFromContent();

                SetFocusToFirstInputInCurrentTab(tabIndex);
            });
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Tries the splash image and then the icon, and the first non-null bitmap wins. An exception
    /// for one path is swallowed so the next path is still tried. The three OAuth logos share a
    /// single try, so an exception on one skips the ones after it.
    /// </summary>
    private void LoadImages()
    {
        try
        {
            // Load main logo
            var logoPaths = new[]
            {
                "/Assets/App/Splash.png",
                "/Assets/App/Icon.png"
            };

            foreach (var path in logoPaths)
            {
                try
                {
                    var bitmap = ImageHelper.LoadFromResource(path);
                    if (bitmap != null)
                    {
                        Logo.Source = bitmap;
                        // Success is written through the same error-log helper that records
                        // failures.
                        App.LogErrorToFile($"[SignInWindow] Logo loaded successfully from {path}");
                        break;
                    }
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[SignInWindow] Failed to load logo: {ex.Message}");
        }

        try
        {
            // Load OAuth logos
            var appleLogo = ImageHelper.LoadFromResource("/Assets/Icons/Others/apple_logo.png");
            // A null result leaves whatever source the markup already set.
            if (appleLogo != null) AppleLogo.Source = appleLogo;

            var googleLogo = ImageHelper.LoadFromResource("/Assets/Icons/Others/google_logo.png");
            if (googleLogo != null) GoogleLogo.Source = googleLogo;

            var facebookLogo = ImageHelper.LoadFromResource("/Assets/Icons/Others/facebook_logo.png");
            if (facebookLogo != null) FacebookLogo.Source = facebookLogo;
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[SignInWindow] Failed to load OAuth logos: {ex.Message}");
        }
    }

    /// <summary>
    /// ReactiveUI treats an interaction as unhandled unless a handler sets its output, so each
    /// handler below ends with SetOutput.
    /// </summary>
    private void RegisterInteractionHandlers()
    {
        _viewModel.ShowErrorInteraction.RegisterHandler(async context =>
        {
            var message = context.Input;
            // ShowWindowDialogAsync(this) makes the box modal to this window, and awaiting it
            // means the view model's interaction call resumes only after the user dismisses the
            // box.
            await MessageBoxManager.GetMessageBoxStandard(
                "Error",
                message,
                ButtonEnum.Ok,
                MsBox.Avalonia.Enums.Icon.Error,
                null,
                WindowStartupLocation.CenterScreen)
                .ShowWindowDialogAsync(this);
            context.SetOutput(System.Reactive.Unit.Default);
        });

        _viewModel.ShowInfoInteraction.RegisterHandler(async context =>
        {
            var message = context.Input;
            await MessageBoxManager.GetMessageBoxStandard(
                "Information",
                message,
                ButtonEnum.Ok,
                MsBox.Avalonia.Enums.Icon.Info,
                null,
                WindowStartupLocation.CenterScreen)
                .ShowWindowDialogAsync(this);
            context.SetOutput(System.Reactive.Unit.Default);
        });

        _viewModel.CloseAndNavigateInteraction.RegisterHandler(async context =>
        {
            // Output is set only after navigation finishes, so the view model's interaction call
            // waits for the whole hand-off.
            await HandleNavigateToMainWindow();
            context.SetOutput(System.Reactive.Unit.Default);
        });

        _viewModel.CloseWindowInteraction.RegisterHandler(context =>
        {
            // Close raises Closing, and OnWindowClosing then resolves AuthenticationTask as false
            // unless a result is already set.
            Close();
            context.SetOutput(System.Reactive.Unit.Default);
            return Task.CompletedTask;
        });

        _viewModel.OpenSettingsInteraction.RegisterHandler(context =>
        {
            // The settings dialog is not awaited inside OpenLauncherSettings, so the output is set
            // while settings are still open.
            OpenLauncherSettings();
            context.SetOutput(System.Reactive.Unit.Default);
            return Task.CompletedTask;
        });
    }

    private async Task HandleNavigateToMainWindow()
    {
        // Yields so the rest runs as a later continuation instead of synchronously inside the
        // interaction call.
        await Task.Yield();

        // The completion source is set to true before the presence, event and window steps. If one
        // of those throws, the TrySetResult(false) in the catch has no effect because the task is
        // already complete.
        try
        {
            // Mark that authentication was successful
            _authenticationCompletionSource.TrySetResult(true);
            (App.ServiceProvider?.GetService(typeof(GameLauncher.Services.Discord.IDiscordPresenceManager)) as GameLauncher.Services.Discord.IDiscordPresenceManager)?.SetLauncherIdlePresence();
            AuthenticationCompleted?.Invoke(this, EventArgs.Empty);

            // Outside the startup flow (signing in again after a sign-out) a new main window
            // replaces this one; the startup flow opens its own after AuthenticationTask.
            if (!IsStartupAuthenticationFlow)
            {
                var mainWindow = new MainWindow();
                // Making the new window the lifetime's MainWindow is skipped when the lifetime is
                // not a classic desktop one, but the window is still shown.
                if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                    desktop.MainWindow = mainWindow;
                mainWindow.Show();
            }

            // Close the window; in the startup flow App shows the main window first, then closes this one
            // (closing the last open window here would end the program).
            if (!IsStartupAuthenticationFlow)
                Close();
        }
        catch (Exception ex)
        {
            // Only the message is logged, and the exception is not rethrown.
            App.LogErrorToFile($"[SignInWindow] Error during navigation: {ex.Message}");
            _authenticationCompletionSource.TrySetResult(false);
        }
    }

    /// <summary>
    /// Defaults to false, so a window whose creator never sets this flag opens its own MainWindow
    /// and closes itself after sign-in.
    /// </summary>
    public bool IsStartupAuthenticationFlow { get; set; } = false;

    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        // Pairs with LocalizationManager.Register in the constructor.
        LocalizationManager.Unregister(this);

        // If the window is closed without completing authentication,
        // signal that authentication didn't succeed
        if (!_authenticationCompletionSource.Task.IsCompleted)
        {
            _authenticationCompletionSource.TrySetResult(false);
        }
    }

    private void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left-button press starts a drag. Right and middle presses do nothing here.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            BeginMoveDrag(e);
        }
    }

    #endregion

    #region UI Event Handlers - Navigation

    private void OnCreateAccountPressed(object? sender, PointerPressedEventArgs e)
    {
        // ReactiveCommand.Execute returns a cold observable, so the command runs only when
        // Subscribe is called.
        _viewModel.NavigateToRegisterCommand.Execute().Subscribe();
    }

    private void OnAlreadyHaveAccountPressed(object? sender, PointerPressedEventArgs e)
    {
        _viewModel.NavigateToLoginCommand.Execute().Subscribe();
    }

    private void OnForgotPasswordPressed(object? sender, PointerPressedEventArgs e)
    {
        _viewModel.NavigateToForgotPasswordCommand.Execute().Subscribe();
    }

    /// <summary>
    /// Checks in order: disabled does nothing; integrated records an analytics click and opens
    /// settings on the "privacypolicy" tab; otherwise the URL is opened if it is not blank, and a
    /// blank URL does nothing.
    /// </summary>
    private void OnPrivacyPolicyPressed(object? sender, PointerPressedEventArgs e)
    {
        try
        {
            // Only show if enabled
            if (!LauncherManifestFunctions.IsPrivacyPolicyEnabled)
                return;

            if (LauncherManifestFunctions.IsPrivacyPolicyIntegrated)
            {
                AnalyticsService.TrackUiClick("link-misc", "signin-privacy", "Privacy Policy (Sign In, Integrated)");
                OpenLauncherSettings("privacypolicy");
                return;
            }

            if (!string.IsNullOrWhiteSpace(LauncherManifestFunctions.PrivacyPolicyUrl))
            {
                Utility.OpenURL(LauncherManifestFunctions.PrivacyPolicyUrl!,
                    "link-misc", "signin-privacy", "Privacy Policy (Sign In)");
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[SignInWindow] Failed to open Privacy Policy: {ex.Message}");
        }
    }

    /// <summary>
    /// Follows the same order as the privacy policy handler, with the "termsofservice" settings tab
    /// and the terms URL.
    /// </summary>
    private void OnTermsOfServicePressed(object? sender, PointerPressedEventArgs e)
    {
        try
        {
            // Only show if enabled
            if (!LauncherManifestFunctions.IsTermsOfServiceEnabled)
                return;

            if (LauncherManifestFunctions.IsTermsOfServiceIntegrated)
            {
                AnalyticsService.TrackUiClick("link-misc", "signin-terms", "Terms of Service (Sign In, Integrated)");
                OpenLauncherSettings("termsofservice");
                return;
            }

            if (!string.IsNullOrWhiteSpace(LauncherManifestFunctions.TermsOfServiceUrl))
            {
                Utility.OpenURL(LauncherManifestFunctions.TermsOfServiceUrl!,
                    "link-misc", "signin-terms", "Terms of Service (Sign In)");
            }
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[SignInWindow] Failed to open Terms of Service: {ex.Message}");
        }
    }

    #endregion

    #region Utility Methods

    /// <summary>
    /// A null or empty tab name uses the default constructor. ShowDialog(this) is not awaited, so
    /// this method returns while the dialog is still open.
    /// </summary>
    private void OpenLauncherSettings(string? initialTab = null)
    {
        try
        {
            var settingsWindow = string.IsNullOrEmpty(initialTab)
                ? new LauncherSettingsWindow()
                : new LauncherSettingsWindow(initialTab);
            settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settingsWindow.ShowDialog(this);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[SignInWindow] Failed to open Launcher Settings: {ex.Message}");
        }
    }

    #endregion

    #region Global Event Management

    private void SubscribeToGlobalEvents()
    {
        WindowResolution.ResolutionChanged += OnResolutionChanged;
    }

    private void UnsubscribeFromGlobalEvents()
    {
        WindowResolution.ResolutionChanged -= OnResolutionChanged;
    }

    /// <summary>
    /// Posting moves the resize onto the UI thread. Errors inside the posted action have their own
    /// catch, because the outer try only covers logging and scheduling.
    /// </summary>
    private void OnResolutionChanged(object? sender, (int Width, int Height) resolution)
    {
        try
        {
            App.LogErrorToFile($"[SignInWindow] OnResolutionChanged triggered: {resolution.Width}x{resolution.Height}");

            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    ApplyResolutionAndCenter(resolution.Width, resolution.Height, "Resolution changed");
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[SignInWindow] Error in UI thread during resolution update: {ex.Message}");
                }
            }, DispatcherPriority.Normal);
        }
        catch (Exception ex)
        {
            App.LogErrorToFile($"[SignInWindow] Error applying resolution: {ex.Message}");
        }
    }

    #endregion
}
