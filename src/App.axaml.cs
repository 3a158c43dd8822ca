/*
 * Runs the desktop launcher's start-up and shutdown. Initialize loads XAML, icons, culture,
 * ReactiveUI view lookup, crash-report context and four global exception hooks.
 * OnFrameworkInitializationCompleted then posts a splash window, rejects executables placed
 * directly inside special folders or drive roots, builds the dependency-injection container and
 * passes the rest to StartupAsync on a thread-pool task. StartupAsync handles command-line
 * switches, overlaps background initialization with MainWindow construction, and once content has
 * loaded fades from the splash to a sign-in window or straight to the main window. Start-up
 * failures go to HandleStartupError, which counts consecutive failures and may offer a cache wipe
 * before exiting. Shutdown paths share the static _skipExitCleanup flag, and ForceShutdown ends
 * with Environment.Exit, falling back to Process.Kill.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reactive; // For Observer
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Splat;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.News;
using GameLauncher.Views;
using GameLauncher.Extensions;
using GameLauncher.Models;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Models.Window;
using GameLauncher.Services.Auth;
using GameLauncher.Services.Licensing;
using GameLauncher.Services.News;
using GameLauncher.Services.LauncherPopup;
using GameLauncher.Services.Dialog;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.UI;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Resilience;
using System.Globalization;
using System.Collections.Generic;
using GameLauncher.Services.Update;
using GameLauncher.Localization;
using Projektanker.Icons.Avalonia;
using Projektanker.Icons.Avalonia.FontAwesome;
using GameLauncher.Services.Session;
using DiscordRPC;
using GameLauncher.Services.Discord;
using GameLauncher.Services.App;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Monitor;
using GameLauncher.Services.Tiers;
using GameLauncher.Services.CloudSaves;
using Sentry;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using GameLauncherCore;

namespace GameLauncher;

public partial class App : Application
{
    /// <summary>
    /// Serializes LogErrorToFile, so entries written from the UI thread, thread-pool tasks and the
    /// finalizer-thread task handler never interleave inside the log file.
    /// </summary>
    private static readonly object _logLock = new();
    /// <summary>
    /// Same file name for the primary log in the app data directory and the temp-directory
    /// fallback; ShowErrorDialog also prints the primary path to the user.
    /// </summary>
    public const string ERROR_LOG_FILENAME = "launcher_error_log.txt";

    // Store pending game ID for automatic installation
    public static string? PendingAutoInstallAppId { get; set; }

    /// <summary>
    /// Set by ConfigureServices and null until then, so anything that runs earlier, such as the
    /// location check, sees no services. Its static mirror ServiceProvider lets static code like
    /// ForceShutdown reach IAppExecutionService.
    /// </summary>
    private ServiceProvider? _serviceProvider;
    /// <summary>
    /// Assigned by the callback posted in OnFrameworkInitializationCompleted, so background code
    /// can run while it is still null; the webview test path sets it back to null after closing it,
    /// while the other transitions only close it.
    /// </summary>
    private SplashScreenWindow? _splashScreen;
    
    // Global service provider for access throughout the application
    public static ServiceProvider? ServiceProvider { get; private set; }
    
    // Global analytics service for tracking throughout the application
    public static AnalyticsService? AnalyticsService { get; private set; }
    
    /// <summary>
    /// Global launcher self-update service for access from WebView PostMessage handler
    /// </summary>
    public LauncherSelfUpdateService? LauncherSelfUpdateService { get; private set; }
    
    /// <summary>
    /// Global download monitor service for high-precision download tracking
    /// </summary>
    public DownloadMonitorService? DownloadMonitorService { get; private set; }
    
    /// <summary>
    /// The order matters: XAML resources load first so styles exist before any window, icons and
    /// culture are in place before views are built, and the global exception hooks are attached
    /// last.
    /// </summary>
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        // Icon controls resolve their names through this provider, so it must be registered before
        // any view that shows an icon is created.
        IconProvider.Current.Register<FontAwesomeIconProvider>();

        InitializeCulture();
        InitializeReactiveUI();
        ConfigureSentryContext();
        SetupErrorHandling();
    }
    
    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime gets a splash, services and start-up; under any other
        // lifetime only the base call below runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Post queues the splash creation instead of running it now. This method already runs
            // on the UI thread, so the code below, and possibly the background StartupAsync, can
            // run before the splash exists.
            Dispatcher.UIThread.Post(() =>
                {
                _splashScreen = new SplashScreenWindow();
                _splashScreen.Opacity = 1;
            
                _splashScreen.Show();
            
                // The splash is the lifetime's main window until a transition method replaces it
                // with the test, sign-in or main window.
                desktop.MainWindow = _splashScreen;
            });
            
            // HandleSingleInstance returns true on each of its paths, so execution continues here
            // after its optional half-second pause.
            if (!HandleSingleInstance(desktop))
                return;

            // Validate directory
            if (!IsValidLocation())
            {
                // A disallowed location ends the process with exit code 0, before any service is
                // built. ShowLocationError does so once its message has been closed.
                return;
            }
            
            // Reached only for an allowed location. ConfigureServices runs on the UI thread and
            // also starts the background entitlement and tier fetches and the download monitor,
            // before the heavy start-up work moves off this thread.
            ConfigureServices();
            // A normal exit (last window closed, tray or menu Exit) cleans the services up; Shutdown
            // has done it already and ForceShutdown skips it.
            desktop.Exit += (_, _) => { if (!_skipExitCleanup) CleanupServices(); };
            
            // Defer heavy initialization asynchronously to prevent blocking main thread
            // This ensures splash screen updates and UI responsiveness on all systems
            Task.Run(async () =>
            {
                // Runs on a thread-pool thread. StartupAsync catches its own exceptions and routes
                // them to HandleStartupError, which ends the process, so the discarded Task from
                // Task.Run carries no fault.
                await StartupAsync(desktop);
            });
        }
        
        // For the desktop lifetime this is called while StartupAsync may still be running in the
        // background.
        base.OnFrameworkInitializationCompleted();
    }
    
    /// <summary>
    /// Setting the invariant culture makes numbers and dates format the same on every machine, for
    /// example 1.5 stays "1.5" instead of "1,5". Localization uses the saved language, or "en_US"
    /// when there are no settings or no language. Any failure is swallowed, so a bad language value
    /// cannot stop start-up.
    /// </summary>
    private void InitializeCulture()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        
        try
        {
            DesktopLocalization.Initialize(SettingsManager.Settings?.Language ?? "en_US");
        }
        catch (Exception)
        {
        }
    }
    
    private void InitializeReactiveUI()
    {
        // RegisterViewsForViewModels scans this assembly for classes implementing IViewFor<T> and
        // registers them in Splat's locator; this is how ReactiveUI view hosts find the view for a
        // given view model.
        Locator.CurrentMutable.RegisterViewsForViewModels(System.Reflection.Assembly.GetExecutingAssembly());
    }
    
    /// <summary>
    /// Fills the global Sentry scope, so every exception captured later by the handlers carries
    /// user, device, OS, runtime and build tags. Any failure here is swallowed so crash-report
    /// setup can never block the launch.
    /// </summary>
    private void ConfigureSentryContext()
    {
        try
        {
            SentrySdk.ConfigureScope(scope =>
            {
                // UAC: Set user context to current Windows user
                scope.User = new SentryUser
                {
                    Id = Environment.UserDomainName + "\\" + Environment.UserName,
                    Username = Environment.UserName,
                    IpAddress = "{{auto}}"
                };
                
                // UAC: Set machine/device context
                scope.Contexts.Device.Name = Environment.MachineName;
                scope.Contexts.Device.Family = "Desktop";
                // Model holds the platform enum name, for example "Win32NT" on Windows, and
                // Architecture reflects whether the operating system is 64-bit, not the current
                // process.
                scope.Contexts.Device.Model = Environment.OSVersion.Platform.ToString();
                scope.Contexts.Device.Architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
                
                // UAC: Set OS context
                string osName = "Unknown";
                // The first matching platform wins; a system none of these checks recognises is
                // reported as "Unknown", both in the OS context and in the "os" tag below.
                if (OperatingSystem.IsWindows()) osName = "Windows";
                else if (OperatingSystem.IsLinux()) osName = "Linux";
                else if (OperatingSystem.IsMacOS()) osName = "macOS";
                else if (OperatingSystem.IsFreeBSD()) osName = "FreeBSD";
                
                scope.Contexts.OperatingSystem.Name = osName;
                // Version and Build come from the same OS version object; KernelVersion gets the
                // full descriptive version string instead.
                scope.Contexts.OperatingSystem.Version = Environment.OSVersion.Version.ToString();
                scope.Contexts.OperatingSystem.Build = Environment.OSVersion.Version.Build.ToString();
                scope.Contexts.OperatingSystem.KernelVersion = Environment.OSVersion.VersionString;
                
                // UAC: Set runtime context
                scope.Contexts.Runtime.Name = ".NET";
                scope.Contexts.Runtime.Version = Environment.Version.ToString();
                
                // Keep tags for backward compatibility
                scope.SetTag("platform", "desktop");
                scope.SetTag("os", osName);
                scope.SetTag("os_version", Environment.OSVersion.Version.ToString());
                scope.SetTag("dotnet_version", Environment.Version.ToString());
                scope.SetTag("machine_name", Environment.MachineName);
                scope.SetTag("processor_count", Environment.ProcessorCount.ToString());
                scope.SetTag("is_64bit", Environment.Is64BitOperatingSystem.ToString());

                // Each build and identity value becomes a tag only when LauncherSettings returns a
                // non-empty string, so an unset key adds no tag instead of an empty one.
                string? launcherId = LauncherSettings.Get("LauncherId");
                if (!string.IsNullOrEmpty(launcherId))
                {
                    scope.SetTag("launcher_id", launcherId);
                }

                string? buildId = LauncherSettings.Get("LauncherBuildId");
                if (!string.IsNullOrEmpty(buildId))
                {
                    scope.SetTag("launcher_build_id", buildId);
                }

                string? buildTimestamp = LauncherSettings.Get("LauncherBuildTimestamp");
                if (!string.IsNullOrEmpty(buildTimestamp))
                {
                    scope.SetTag("launcher_build_timestamp", buildTimestamp);
                }

                string? commitId = LauncherSettings.Get("GitHubCommitId");
                if (!string.IsNullOrEmpty(commitId))
                {
                    scope.SetTag("github_commit_id", commitId);
                }

                string? commitTimestamp = LauncherSettings.Get("GitHubCommitTimestamp");
                if (!string.IsNullOrEmpty(commitTimestamp))
                {
                    scope.SetTag("github_commit_timestamp", commitTimestamp);
                }
            });
        }
        catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Four hooks with different outcomes: dispatcher exceptions shut down only when critical,
    /// ReactiveUI and AppDomain exceptions always shut down, and unobserved task exceptions shut
    /// down only when one inner exception is critical. Each handler first writes to the console,
    /// Sentry and the log file.
    /// </summary>
    private void SetupErrorHandling()
    {
        // Catch exception from UI thread
        Dispatcher.UIThread.UnhandledException += Dispatcher_UnhandledException;

        // Also catch exceptions from ReactiveUI event handlers
        RxApp.DefaultExceptionHandler = Observer.Create<Exception>(OnUnhandledException);

        // Catch exception from AppDomain
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // Catch exception from Tasks
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
      }
    
    /// <summary>
    /// Reporting runs in a fixed order, console, then Sentry, then file, with each step in its own
    /// try, so a Sentry failure does not prevent the file entry.
    /// </summary>
    private void Dispatcher_UnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Console.WriteLine("[EXCEPTION] ❌ DISPATCHER UNHANDLED EXCEPTION");
        Console.WriteLine($"[EXCEPTION] Type: {e.Exception.GetType().Name}");
        Console.WriteLine($"[EXCEPTION] Message: {e.Exception.Message}");
        Console.WriteLine($"[EXCEPTION] Stack: {e.Exception.StackTrace}");
        
        // Send to Sentry first
        try
        {
            SentrySdk.CaptureException(e.Exception);
            Console.WriteLine("[EXCEPTION] Sent to Sentry");
                      }
        catch (Exception sentryEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to send to Sentry: {sentryEx.Message}");
            }
        
        // Log to file BEFORE attempting anything else
        try
        {
            LogErrorToFile(BuildErrorDetails(e.Exception, "DISPATCHER UNHANDLED EXCEPTION"));
            Console.WriteLine("[EXCEPTION] Logged to file");
                }
        catch (Exception logEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to log: {logEx.Message}");
            }
        
        // Determine if we should crash or continue
        if (IsCriticalException(e.Exception))
        {
            // Critical types end the process with exit code 1 and no dialog, since opening a
            // window while the dispatcher itself is failing could raise further exceptions.
            Console.WriteLine("[EXCEPTION] Critical dispatcher exception - forcing shutdown");
            // For critical exceptions, force shutdown immediately (no dialog to avoid recursion)
            ForceShutdown(1);
        }
        else
        {
            // Setting Handled keeps Avalonia from shutting down; the failed callback is abandoned
            // and the UI keeps running.
            Console.WriteLine("[EXCEPTION] Non-critical exception - marking as handled");
            // For non-critical exceptions, mark as handled to prevent automatic shutdown
            e.Handled = true;
                }
    }
    
    /// <summary>
    /// Raised for a faulted Task that was never awaited or read, usually on the finalizer thread
    /// once the task is collected. Each inner exception is reported on its own.
    /// </summary>
    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        Console.WriteLine($"[EXCEPTION] ❌ UNOBSERVED TASK EXCEPTION - Count: {e.Exception.InnerExceptions.Count}");

        bool hasCriticalException = false;
        
        try
        {
            // A single critical inner exception is enough: an aggregate holding an IOException and
            // an OutOfMemoryException logs both and then shuts down.
            foreach (var ex in e.Exception.InnerExceptions)
            {
                Console.WriteLine($"[EXCEPTION] Task exception type: {ex.GetType().Name}");
                Console.WriteLine($"[EXCEPTION] Message: {ex.Message}");
                
                // Send to Sentry
                try
                {
                    SentrySdk.CaptureException(ex);
                              }
                catch { }
                
                // Log to file
                try
                {
                    LogErrorToFile(BuildErrorDetails(ex, "UNOBSERVED TASK EXCEPTION"));
                              }
                catch { }
                
                // Check if critical
                if (IsCriticalException(ex))
                {
                    hasCriticalException = true;
                    Console.WriteLine($"[EXCEPTION] Critical exception detected: {ex.GetType().Name}");
                        }
            }
        }
        catch (Exception handlingEx)
        {
            Console.WriteLine($"[EXCEPTION] Error handling task exceptions: {handlingEx.Message}");
            }
        
        // Marked observed after reporting, even if the loop above failed part-way, so the runtime
        // does not escalate this exception on its own before the decision below.
        e.SetObserved();
        
        // For critical errors, shutdown
        if (hasCriticalException)
        {
            Console.WriteLine("[EXCEPTION] Critical task exception - forcing shutdown");
            ForceShutdown(1);
        }
      }
    
    /// <summary>
    /// Uses "is" on the exception object itself, so subclasses also match, but a wrapper such as
    /// TargetInvocationException holding one of these types does not count as critical.
    /// </summary>
    private bool IsCriticalException(Exception ex)
    {
        return ex is OutOfMemoryException ||
               ex is StackOverflowException ||
               ex is AccessViolationException ||
               ex is System.Runtime.InteropServices.SEHException ||
               ex is TypeInitializationException;
    }
    
    private bool HandleSingleInstance(IClassicDesktopStyleApplicationLifetime desktop)
    {
        // A process started with --elevated-instance skips the single-instance check entirely.
        if (Environment.GetCommandLineArgs().Any(arg => arg == "--elevated-instance"))
        {
            return true;
        }
        
        // When SmartSingleInstanceCheck returns true the process sleeps 500 ms on the UI thread
        // before continuing; otherwise it continues at once.
        if (PatchUtils.SmartSingleInstanceCheck())
        {
            Thread.Sleep(500);
        }
        
        return true;
    }

    /// <summary>
    /// Configures and registers all application services with the dependency injection container.
    /// Centralizes service registration for better maintainability and testability.
    /// </summary>
    private void ConfigureServices()
    {
        // Registrations are only recipes: a singleton factory runs the first time its service is
        // resolved, not here. Registration order does not matter for resolution, which is why
        // IAppStatusManager can depend on IAppExecutionService registered further down.
        var serviceCollection = new ServiceCollection();
        serviceCollection.AddLogging();
        serviceCollection.AddAnalyticsServices();
        serviceCollection.AddSingleton<IDialogService, DialogService>();
        serviceCollection.AddSingleton<IUserSessionService, UserSessionService>();
        
        // Register App Management Services
        serviceCollection.AddSingleton<GameLauncher.Models.App.Interfaces.IAppLibraryManager, GameLauncher.Models.App.AppLibraryManager>();
        serviceCollection.AddSingleton<GameLauncher.Models.App.Interfaces.IAppUtilityManager, GameLauncher.Models.App.AppUtilityManager>();
        // The environment, status and launch managers are built by hand because one constructor
        // argument of each is passed as null; the other arguments come from the container.
        serviceCollection.AddSingleton<GameLauncher.Models.App.Interfaces.IAppEnvironmentManager>(sp =>
        {
            var appLibraryManager = sp.GetRequiredService<GameLauncher.Models.App.Interfaces.IAppLibraryManager>();
            var appUtilityManager = sp.GetRequiredService<GameLauncher.Models.App.Interfaces.IAppUtilityManager>();
            return new GameLauncher.Models.App.AppEnvironmentManager(null, appLibraryManager, appUtilityManager);
        });
        
        // Register App Status Manager
        serviceCollection.AddSingleton<GameLauncher.Models.App.Interfaces.IAppStatusManager>(sp =>
        {
            var appLibraryManager = sp.GetRequiredService<GameLauncher.Models.App.Interfaces.IAppLibraryManager>();
            var appExecutionService = sp.GetRequiredService<GameLauncher.Services.App.IAppExecutionService>();
            return new GameLauncher.Models.App.AppStatusManager(null, appLibraryManager, appExecutionService);
        });
        
        // Register App Launch Manager
        serviceCollection.AddSingleton<GameLauncher.Models.App.Interfaces.IAppLaunchManager>(sp =>
        {
            var appExecutionService = sp.GetRequiredService<GameLauncher.Services.App.IAppExecutionService>();
            var appLibraryManager = sp.GetRequiredService<GameLauncher.Models.App.Interfaces.IAppLibraryManager>();
            return new GameLauncher.Models.App.AppLaunchManager(appExecutionService, null, appLibraryManager);
        });
        
        serviceCollection.AddSingleton<INewsService, NewsService>();
        // Transient, so each resolution gets a new news view model rather than sharing state
        // between pages.
        serviceCollection.AddTransient<NewsSlideshowViewModel>();
        serviceCollection.AddTransient<NewsPageViewModel>();
        serviceCollection.AddSingleton<ILauncherPopupService, LauncherPopupService>();
        serviceCollection.AddSingleton<ILauncherPopupSchedulingService, LauncherPopupSchedulingService>();
        serviceCollection.AddSingleton<ILauncherNavigationService, LauncherNavigationService>();
        serviceCollection.AddSingleton<ILauncherPopupOrchestrator, LauncherPopupOrchestrator>();
        serviceCollection.AddSingleton<IDiscordRpcService, DiscordRpcService>();
        serviceCollection.AddSingleton<IDiscordPresenceManager, DiscordPresenceManager>();
        
        // Register App Execution Service with Discord Presence Manager dependency
        serviceCollection.AddSingleton<IAppExecutionService>(sp => 
        {
            // Built by a factory so the execution service receives the same singleton presence
            // manager and library manager that every other consumer gets from the container.
            var discordPresenceManager = sp.GetRequiredService<IDiscordPresenceManager>();
            var appLibraryManager = sp.GetRequiredService<GameLauncher.Models.App.Interfaces.IAppLibraryManager>();
            return new AppExecutionService(discordPresenceManager, appLibraryManager);
        });

        serviceCollection.AddSingleton<IUIThreadService, UIThreadService>();
        serviceCollection.AddSingleton<ILauncherConfigurationService, LauncherConfigurationService>();
        serviceCollection.AddSingleton<GameLauncher.Services.Connectivity.IConnectivityService, GameLauncher.Services.Connectivity.ConnectivityService>();
        serviceCollection.AddSingleton<GameLauncher.Services.Offline.IOfflineModeService, GameLauncher.Services.Offline.OfflineModeService>();
        serviceCollection.AddSingleton<GameLauncher.Services.LiveStatus.ILiveStatusService, GameLauncher.Services.LiveStatus.LiveStatusService>();
        // Each HTTP-based service creates its own HttpClient inside its factory; because a
        // singleton factory runs at most once, there is one client per service.
        serviceCollection.AddSingleton<GameLauncher.Services.Dlc.IDlcService>(_ =>
        {
            var httpClient = new System.Net.Http.HttpClient();
            return new GameLauncher.Services.Dlc.DlcService(httpClient);
        });
        serviceCollection.AddSingleton<GameLauncher.Services.Mods.IModioApiClient>(_ =>
        {
            var httpClient = new System.Net.Http.HttpClient();
            return new GameLauncher.Services.Mods.ModioApiClient(httpClient);
        });
        serviceCollection.AddSingleton<GameLauncher.Services.Mods.IModInstallService, GameLauncher.Services.Mods.ModInstallService>();
        // The factory returns at once and initialization continues in the background, so early
        // callers may use the service before InitializeAsync and RestoreSessionAsync finish.
        // Initialization happens only when the cached manifest enables the login system and both
        // the URL and the key are non-empty; otherwise the service stays uninitialized.
        serviceCollection.AddSingleton<GameLauncher.Services.Auth.ISupabaseAuthService>(sp =>
        {
            var authService = new GameLauncher.Services.Auth.SupabaseAuthService();
            
            // Initialize from manifest settings in background (non-blocking to speed up startup)
            _ = Task.Run(async () =>
            {
                try
                {
                    var manifest = await GameLauncher.Models.Patcher.Manifest.LauncherManifestCache.LoadAsync();
                    if (manifest?.AddonServicesSettings?.LoginSystemEnabled == true)
                    {
                        var authSettings = manifest.AddonServicesSettings.AuthenticationSettings;
                        if (!string.IsNullOrEmpty(authSettings?.SupabaseUrl) && 
                            !string.IsNullOrEmpty(authSettings?.SupabaseAnonKey))
                        {
                            await authService.InitializeAsync(authSettings.SupabaseUrl, authSettings.SupabaseAnonKey);
                            
                            // Try to restore session
                            await authService.RestoreSessionAsync();
                        }
                    }
                }
                catch
                {
                    // Silent fail - Supabase auth is optional
                }
            });
            
            return authService;
        });
        serviceCollection.AddSingleton<GameLauncher.Services.Auth.UserProfileService>(sp =>
        {
            var httpClient = new System.Net.Http.HttpClient();
            var sessionService = sp.GetRequiredService<IUserSessionService>();
            return new GameLauncher.Services.Auth.UserProfileService(httpClient, sessionService);
        });
        serviceCollection.AddSingleton<IEntitlementService>(sp =>
        {
            var httpClient = new System.Net.Http.HttpClient();
            var sessionService = sp.GetRequiredService<IUserSessionService>();
            return new EntitlementService(httpClient, sessionService);
        });
        serviceCollection.AddSingleton<IPlayerTierService>(sp =>
        {
            var httpClient = new System.Net.Http.HttpClient();
            var sessionService = sp.GetRequiredService<IUserSessionService>();
            return new PlayerTierService(httpClient, sessionService);
        });
        // Cloud Save Sync services
        serviceCollection.AddSingleton<ICloudSaveApiClient>(sp =>
        {
            // The session-backed clients, profile, entitlements, tiers and cloud saves, all share
            // the singleton IUserSessionService.
            var httpClient = new System.Net.Http.HttpClient();
            var sessionService = sp.GetRequiredService<IUserSessionService>();
            return new CloudSaveApiClient(httpClient, sessionService);
        });
        serviceCollection.AddSingleton<ICloudSaveLocalStateService, CloudSaveLocalStateService>();
        serviceCollection.AddSingleton<ISavePathResolver, SavePathResolver>();
        serviceCollection.AddSingleton<ICloudSaveSyncService, CloudSaveSyncService>();
        
        // After the build, the static ServiceProvider lets ForceShutdown find running game
        // processes. The entitlement and tier InitializeAsync calls below are not awaited, so
        // ConfigureServices returns while they are still fetching. GetRequiredService throws if
        // AnalyticsService is not registered.
        _serviceProvider = serviceCollection.BuildServiceProvider();
        
        // Make ServiceProvider globally accessible
        ServiceProvider = _serviceProvider;
        
        // Initialize AnalyticsService globally
        AnalyticsService = _serviceProvider.GetRequiredService<AnalyticsService>();
        
        // Fetch entitlements in the background (fire-and-forget)
        _serviceProvider.GetRequiredService<GameLauncher.Services.Licensing.IEntitlementService>().InitializeAsync();

        // Fetch the player's tier in the background (fire-and-forget)
        _serviceProvider.GetRequiredService<IPlayerTierService>().InitializeAsync();

        // Track settings snapshot (both local and remote)
        AnalyticsService.TrackSettingsSnapshot();

        // Track launcher update once per version (local and remote)
        AnalyticsService.TrackLauncherUpdateIfDetected();

        // Initialize DownloadMonitorService globally for high-precision download tracking
        DownloadMonitorService = new DownloadMonitorService();
        // The download state manager gets the monitor now but no window; StartupAsync calls
        // Initialize again with the real MainWindow once it has been created.
        DownloadStateManager.Instance.Initialize(DownloadMonitorService, null!);
    }
    
    /// <summary>
    /// Runs on the thread pool: core DLL info, data migration, command-line switches, the optional
    /// webview test, background initialization started but not awaited, then MainWindow built on
    /// the UI thread. Any exception, including the simulated failure switch, reaches
    /// HandleStartupError, which ends the process.
    /// </summary>
    private async Task StartupAsync(IClassicDesktopStyleApplicationLifetime desktop)
    {
        try
        {
            Console.WriteLine("[FLOW-1] ========== App.StartupAsync() - Launcher Startup Initiated ==========");
            Console.WriteLine("[STARTUP-TRACE] Step 1: Logging GameLauncherCore info...");
            
            // DIAGNOSTIC: Log when fixes were compiled
            LogGameLauncherCoreInfo();

            Console.WriteLine("[STARTUP-TRACE] Step 2: Checking data migration...");
            Console.WriteLine("[MIGRATION] ========== Checking for old data to migrate ==========");
            // Migration runs before command-line handling and before any window or service reads
            // launcher data, so all of them see the migrated layout.
            GameLauncher.Helpers.DataMigration.MigrateOldDataIfNeeded();

            Console.WriteLine("[STARTUP-TRACE] Step 3: Processing command line args...");
            Console.WriteLine("[FLOW-2] ========== App.ProcessCommandLineArgs() - Processing Command Line Arguments ==========");
            string[] args = Environment.GetCommandLineArgs();
            await ProcessCommandLineArgs(args);

            // WebView2 diagnostic mode: bypass the normal launcher flow and show
            // a plain WebView2 window to an external URL.
            if (args.Contains("--webview-test"))
            {
                // This check follows ProcessCommandLineArgs, so the pending update and
                // install-game switches still take effect first; the test window replaces
                // MainWindow entirely and no main window is created.
                await ShowWebViewTestWindowAsync(desktop, args);
                return;
            }

            Console.WriteLine("[STARTUP-TRACE] Step 4: Starting application initialization...");
            // Started here but awaited inside the UI callback below, so background initialization
            // overlaps with MainWindow construction.
            var initTask = InitializeApplicationAsync();

            Console.WriteLine("[STARTUP-TRACE] Step 5: Creating MainWindow...");
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                Console.WriteLine("[STARTUP-TRACE] Step 5a: Inside Dispatcher.UIThread.InvokeAsync");
                Console.WriteLine("[STARTUP-TRACE] Step 5b: Creating new MainWindow()...");
                var mainWindow = new MainWindow();
                Console.WriteLine("[STARTUP-TRACE] Step 5c: MainWindow created successfully");
                Console.WriteLine("[STARTUP-TRACE] Step 5d: Initializing DownloadStateManager...");
                // The second Initialize call, which replaces the null window passed in
                // ConfigureServices with the newly created MainWindow.
                DownloadStateManager.Instance.Initialize(DownloadMonitorService, mainWindow);
                
                // Hook ContentLoaded to wait for all data to load
                mainWindow.ContentLoaded += async (s, e) =>
                {
                    // The handler was attached before InitializeContentManually runs below, so
                    // ContentLoaded cannot fire before it exists. It is an async event handler, so
                    // StartupAsync does not wait for the sign-in or transition it starts.
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        // Second splash screen phase: Check if login system addon is enabled
                        if (_splashScreen != null)
                        {
                            // 🔐 STEP 1: Check if login system addon is enabled
                            bool loginSystemEnabled = LauncherManifestFunctions.IsLoginSystemEnabled;
                            // The transition methods dereference the splash without a check, so
                            // the null test above is what keeps them from running without a
                            // splash.
                            Console.WriteLine($"[AUTH-FLOW] Login System Addon Enabled: {loginSystemEnabled}");
                            
                            // 🛡️ STEP 2: Check if anti-cheat system addon is enabled
                            bool antiCheatEnabled = LauncherManifestFunctions.IsAntiCheatSystemEnabled;
                            Console.WriteLine($"[ANTI-CHEAT] Anti-Cheat System Addon Enabled: {antiCheatEnabled}");
                            if (antiCheatEnabled)
                            {
                                Console.WriteLine($"[ANTI-CHEAT] Sensitivity={LauncherManifestFunctions.AntiCheatSensitivity}, " +
                                    $"MemoryScan={LauncherManifestFunctions.IsAntiCheatMemoryScanningEnabled}, " +
                                    $"BehaviorAnalysis={LauncherManifestFunctions.IsAntiCheatBehaviorAnalysisEnabled}, " +
                                    $"ExploitDetection={LauncherManifestFunctions.IsAntiCheatExploitDetectionEnabled}, " +
                                    $"HWIDBanList={LauncherManifestFunctions.IsAntiCheatHardwareIdBanListEnabled}");
                            }
                            
                            // With the login addon on, the main window is shown only after
                            // authentication succeeds; a cancelled sign-in exits the process
                            // instead.
                            if (loginSystemEnabled)
                            {
                                // Show SignInWindow for authentication - gate main window access
                                await ShowSignInWindowAsync(desktop, mainWindow);
                            }
                            else
                            {
                                // No login system, proceed directly to main window
                                await TransitionToMainWindowAsync(desktop, mainWindow);
                            }
                        }
                    });
                };
                
                // Initialize content manually after window is created
                await initTask;
                // Runs only after initTask completes, so content loading begins with the update
                // service and offline monitoring already set up.
                await mainWindow.InitializeContentManually();
            });
            // Recorded once the window is created and content has started, without waiting for
            // sign-in. It resets the consecutive-failure count that HandleStartupError reads on
            // the next failed launch.
            StartupFailureTracker.RecordSuccessfulStartup();
            Console.WriteLine("[STARTUP-RESILIENCE] ✅ Launcher started successfully");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[STARTUP-ASYNC] ❌ EXCEPTION CAUGHT IN StartupAsync: {ex.GetType().FullName}");
            Console.WriteLine($"[STARTUP-ASYNC] Message: {ex.Message}");
            // HandleStartupError ends the process in its finally block, so nothing after this
            // catch runs.
            await HandleStartupError(ex);
        }
    }
    
    /// <summary>
    /// Bypasses the normal launcher flow and shows a bare WebView2 window.
    /// Triggered by the --webview-test command-line flag. Used to isolate whether
    /// WebView2 issues are environmental or specific to our launcher's MainWindow construction.
    /// </summary>
    private async Task ShowWebViewTestWindowAsync(
        IClassicDesktopStyleApplicationLifetime desktop,
        string[] args)
    {
        Console.WriteLine("[WEBVIEW-TEST] ========== App.ShowWebViewTestWindowAsync() - WebView2 Diagnostic Window ==========");

        // The URL is the argument after the flag, used only if it starts with "http" in any case.
        // For "--webview-test --open-webview-tab", or with the flag last, the built-in default URL
        // is used.
        int urlIndex = Array.IndexOf(args, "--webview-test");
        string url = (urlIndex >= 0 && urlIndex + 1 < args.Length && args[urlIndex + 1].StartsWith("http", StringComparison.OrdinalIgnoreCase))
            ? args[urlIndex + 1]
            : "https://skyforge.example/";

        Console.WriteLine($"[WEBVIEW-TEST] URL: {url}");
        Console.WriteLine($"[WEBVIEW-TEST] Runtime version: {GameLauncher.Views.WebView.WebView2NativeHost.TryGetRuntimeVersion() ?? "NOT FOUND"}");

        // The test window becomes the main window and is shown before the splash closes, so
        // closing the splash never leaves the app without a window; _splashScreen is then nulled
        // so later code skips it.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            var window = new GameLauncher.Views.Windows.WebViewWindow(url, "WebView2 Test");
            desktop.MainWindow = window;
            window.Show();

            if (_splashScreen != null)
            {
                _splashScreen.Hide();
                _splashScreen.Close();
                _splashScreen = null;
            }
        });
    }

    /// <summary>
    /// Shows a sign-in window after the splash and waits for its result. Success brings in the main
    /// window, cancellation exits with code 0, and any exception is logged and reported and exits
    /// with code 1. The `!` on _splashScreen relies on the null check in the ContentLoaded handler.
    /// </summary>
    private async Task ShowSignInWindowAsync(IClassicDesktopStyleApplicationLifetime desktop, MainWindow mainWindow)
    {
        Console.WriteLine("[AUTH-FLOW] ========== Showing SignInWindow for authentication ==========");
        
        try
        {
            // Fade out splash screen with smooth transition
            await _splashScreen!.FadeOutSmooth(1);
            _splashScreen.Hide();
            
            // Show SignInWindow with fade-in animation
            var signInWindow = new GameLauncher.Views.Auth.SignInWindow();
            signInWindow.IsStartupAuthenticationFlow = true;  // Mark as startup flow
            // MainWindow is reassigned before the splash is closed, so closing the splash is not
            // treated as closing the main or last window.
            desktop.MainWindow = signInWindow;
            // The window is shown fully transparent at opacity 0 so it does not flash before the
            // fade-in; it switches to acrylic blur only when the fade-in is done.
            signInWindow.TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
            signInWindow.Opacity = 0;
            signInWindow.Show();
            
            // Close splash screen after SignInWindow is shown
            _splashScreen.Close();
            
            // Fade in the sign-in window with transparency during animation to prevent flashing
            await signInWindow.FadeIn(0.5);
            
            // Restore transparency after animation completes
            signInWindow.TransparencyLevelHint = [WindowTransparencyLevel.AcrylicBlur];
            Console.WriteLine("[AUTH-FLOW] SignInWindow shown, waiting for authentication...");
            
            // Wait for authentication to complete
            bool authenticationSuccessful = await signInWindow.AuthenticationTask;
            // AuthenticationTask completes when SignInWindow finishes; this continuation runs on
            // the UI thread because the whole handler was dispatched there.
            Console.WriteLine($"[AUTH-FLOW] Authentication result: {authenticationSuccessful}");
            
            if (authenticationSuccessful)
            {
                Console.WriteLine("[AUTH-FLOW] Authentication successful, transitioning to MainWindow");
                
                // Authentication successful - transition to MainWindow
                desktop.MainWindow = mainWindow;
                // The main window is shown at opacity 0 before the sign-in window fades out and
                // closes, so one window stays open throughout the switch.
                mainWindow.TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
                mainWindow.Opacity = 0;
                mainWindow.Show();
                
                // Fade out SignInWindow first, then close it synchronously
                await signInWindow.FadeOut(0.3);
                signInWindow.Close();
                
                // Fade in MainWindow smoothly
                await mainWindow.FadeIn(0.3);

                // Runs after the fade-in, while the main window still carries the Transparent hint
                // set above.
                ThemeManager.ApplyStoredTransparencyMode();

                // Refresh logout button visibility now that SignInWindow has closed
                // and IsSignedIn is correctly set (logout only shows for sign-in-system games)
                mainWindow.TopNavigation?.RefreshLogoutVisibility();

                // --open-webview-tab: dev/test shortcut that opens the first
                // web view panel from the manifest.
                ScheduleAutoOpenWebViewTabIfRequested(mainWindow);
            }
            else
            {
                // Cancelling sign-in counts as a normal exit, hence exit code 0 through
                // ForceShutdown.
                Console.WriteLine("[AUTH-FLOW] Authentication cancelled, shutting down application");
                // Authentication cancelled or failed - shutdown application
                ForceShutdown(0);
            }
        }
        catch (Exception ex)
        {
            // Any failure in the sign-in sequence is logged, sent to Sentry with a flush of up to
            // 2 seconds, and then ends the process with code 1, so the main window is never shown.
            LogErrorToFile($"App.ShowSignInWindowAsync(): Error - {ex.Message}");
            try
            {
                SentrySdk.CaptureException(ex);
                await SentrySdk.FlushAsync(TimeSpan.FromSeconds(2));
            }
            catch
            {
            }
            // Sign-in did not complete - the main window stays closed
            ForceShutdown(1);
        }
    }

    /// <summary>
    /// Same ordering as the sign-in path: fade and hide the splash, show the main window
    /// transparent at opacity 0, close the splash, then fade in over 1 rather than 0.3. Only called
    /// when _splashScreen is non-null.
    /// </summary>
    private async Task TransitionToMainWindowAsync(IClassicDesktopStyleApplicationLifetime desktop, MainWindow mainWindow)
    {
        Console.WriteLine("[WINDOW-FLOW] ========== Transitioning to MainWindow ==========");
        
        // Fade out splash screen with smooth transition
        await _splashScreen!.FadeOutSmooth(1);
        _splashScreen.Hide();
        
        // Show MainWindow with fade-in animation
        desktop.MainWindow = mainWindow;
        mainWindow.TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
        mainWindow.Opacity = 0;
        mainWindow.Show();
        
        // Close splash screen after MainWindow is shown
        _splashScreen.Close();
        
        // Fade in MainWindow smoothly with longer duration
        await mainWindow.FadeIn(1);

        ThemeManager.ApplyStoredTransparencyMode();

        ScheduleAutoOpenWebViewTabIfRequested(mainWindow);
    }

    /// <summary>
    /// Dev/test shortcut: when '--open-webview-tab' is passed, opens the first
    /// web view panel from the manifest 2s after the main window shows so
    /// ContentLoaded has had time to run. No-op if the flag is not present.
    /// </summary>
    private void ScheduleAutoOpenWebViewTabIfRequested(MainWindow mainWindow)
    {
        // The flag must match an argument exactly; without it this method does nothing.
        if (!Environment.GetCommandLineArgs().Contains("--open-webview-tab")) return;

        // RunOnce invokes the callback a single time on the UI thread after 2 seconds. With no
        // panels in the manifest it only logs; a null WebViewPageContent skips loading but still
        // navigates to the WebView page.
        DispatcherTimer.RunOnce(() =>
        {
            var panel = GameLauncher.Models.Patcher.Manifest.LauncherManifestFunctions
                .WebViewPanels.FirstOrDefault();
            if (panel == null)
            {
                Console.WriteLine($"[WEBVIEW-TEST] --open-webview-tab: no webview panels in manifest");
                return;
            }

            Console.WriteLine($"[WEBVIEW-TEST] --open-webview-tab: opening '{panel.Title}' ({panel.Url}) as {panel.Presentation}");
            mainWindow.WebViewPageContent?.LoadPanel(panel);
            NavigationService.Instance.NavigateTo(NavigationPage.WebView);
        }, TimeSpan.FromSeconds(2));
    }
    
    /// <summary>
    /// Switches are matched exactly and checked in this order, and several can apply together:
    /// "--apply-pending-update --install-game 42" applies the update first and then stores 42.
    /// </summary>
    private async Task ProcessCommandLineArgs(string[] args)
    {
        if (args.Contains("--elevated-instance"))
        {
            Console.WriteLine("[FLOW-2.1] App.ProcessCommandLineArgs(): Starting elevated instance with administrator privileges");
        }

        // Testing: Simulate startup failure
        if (args.Contains("--test-startup-failure"))
        {
            Console.WriteLine("[STARTUP-RESILIENCE-TEST] ⚠️ Simulating startup failure for testing");
            // The exception propagates through StartupAsync into HandleStartupError, so it
            // exercises the failure counter, the dialogs and the cache-clearing offer just as a
            // real fault would. It is thrown before the update and install switches are checked.
            throw new InvalidOperationException("SIMULATED STARTUP FAILURE - This is a test to verify the startup resilience system works correctly.");
        }

        if (args.Contains("--apply-pending-update"))
        {
            Console.WriteLine("[FLOW-2.3] App.ProcessCommandLineArgs(): Apply pending update - checking for updates");
            await HandlePendingUpdate();
        }
        
        if (args.Contains("--install-game"))
        {
            Console.WriteLine("[FLOW-2.2] App.ProcessCommandLineArgs(): Found --install-game argument, calling HandleGameInstallation");
            HandleGameInstallation(args);
        }
    }
    
    /// <summary>
    /// Awaits ApplyUpdateAsync before start-up continues. This instance has no UpdateError
    /// subscription; InitializeApplicationAsync later assigns a new instance to the same property
    /// and subscribes there.
    /// </summary>
    private async Task HandlePendingUpdate()
    {
        Console.WriteLine("[FLOW-2.3.1] App.HandlePendingUpdate(): Checking for pending launcher updates");
        LauncherSelfUpdateService = new LauncherSelfUpdateService(LauncherConfig.LAUNCHER_BUILD_ID);
        
        if (LauncherSelfUpdateService.IsUpdateReadyToInstall)
        {
            LogErrorToFile("App: Found pending update, applying automatically with administrator privileges");
            await LauncherSelfUpdateService.ApplyUpdateAsync();
        }
        else
        {
            LogErrorToFile("App: No pending update found despite --apply-pending-update argument");
        }
    }
    
    private void HandleGameInstallation(string[] args)
    {
        // Look for the game ID after the --install-game flag
        int gameIdIndex = Array.IndexOf(args, "--install-game");
        // For "--install-game 42" the index points at the flag and "42" is stored. If the flag is
        // the last argument there is no value, so only the log entry is written.
        if (gameIdIndex >= 0 && gameIdIndex + 1 < args.Length)
        {
            // The following argument is taken as it stands, even when it looks like another flag.
            string appId = args[gameIdIndex + 1];
            LogErrorToFile($"App: Starting with --install-game argument for game ID: {appId}");
            
            // Store the game ID for the main view model to use
            PendingAutoInstallAppId = appId;
            
            LogErrorToFile($"App: Stored game ID {appId} for automatic installation");
        }
        else
        {
            LogErrorToFile("App: --install-game argument found but no game ID provided");
        }
    }
    
    /// <summary>
    /// Logs information about GameLauncherCore.dll to help diagnose whether fixes are present.
    /// </summary>
    private void LogGameLauncherCoreInfo()
    {
        // Prints the modification time and size of GameLauncherCore.dll when it sits in the
        // application base directory; if the file is missing or unreadable nothing is printed.
        try
        {
            string basePath = System.IO.Path.Combine(AppContext.BaseDirectory, "GameLauncherCore.dll");
            if (System.IO.File.Exists(basePath))
            {
                var fileInfo = new System.IO.FileInfo(basePath);
                Console.WriteLine($"═══════════════════════════════════════════════════════");
                Console.WriteLine($"GameLauncherCore.dll Last Modified: {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm:ss}");
                Console.WriteLine($"GameLauncherCore.dll Size: {fileInfo.Length:N0} bytes");
                Console.WriteLine($"═══════════════════════════════════════════════════════");
            }
        }
        catch
        {
            // Ignore errors
        }
    }
    
    /// <summary>
    /// Called from the thread-pool start-up task. Each Task.Yield lets other queued work run
    /// between steps. Its completion is awaited before MainWindow content loads, so the update
    /// service and the first connectivity result exist by then.
    /// </summary>
    private async Task InitializeApplicationAsync()
    {
        // Yield immediately to ensure UI thread stays responsive during initialization
        await Task.Yield();

        // Log current mirror configuration for debugging
        LauncherConfig.LogStartupConfiguration();

        // Yield after logging to maintain responsiveness
        await Task.Yield();

        // Initialize LauncherSelfUpdateService globally (stays in background)
        try
        {
            LauncherSelfUpdateService = new LauncherSelfUpdateService(LauncherConfig.LAUNCHER_BUILD_ID);
            // Subscribed immediately, so update errors from this instance go to the log file
            // instead of the UI during start-up.
            LauncherSelfUpdateService.UpdateError += OnLauncherUpdateError;
        }
        catch (Exception ex)
        {
            // A failure to create the update service is only logged; start-up continues and
            // LauncherSelfUpdateService may still hold the instance from HandlePendingUpdate or
            // null.
            LogErrorToFile($"Failed to initialize LauncherSelfUpdateService: {ex.Message}");
        }

        // Yield after service initialization
        await Task.Yield();

        // Update splash screen - starting services initialization
        _splashScreen?.UpdateLoadingText("Initializing launcher...");

        // Start connectivity monitoring so the launcher can switch to Offline Mode
        // if the network drops or the external servers become unreachable.
        var offlineService = _serviceProvider?.GetService<GameLauncher.Services.Offline.IOfflineModeService>();
        // GetService returns null when the container was never built or the service is missing,
        // and monitoring is then skipped. RefreshStatusAsync is awaited so the first online or
        // offline state is known before initTask completes.
        if (offlineService != null)
        {
            offlineService.StartMonitoring();
            await offlineService.RefreshStatusAsync();
        }

        // Yield after monitoring setup
        await Task.Yield();
    }
    
    /// <summary>
    /// Initialize Discord RPC service after manifest is loaded.
    /// This is called from MainWindow after manifest data is available.
    /// </summary>
    public async Task InitializeDiscordRpcAsync()
    {
        // Each guard logs its reason and returns, so Discord presence silently stays off unless
        // the service exists and the manifest enables it with an application ID. Missing text
        // falls back to defaults, and a manifest with Id "abc" and no large image key gives
        // "launcher-icon-abc".
        try
        {
            var discordRpcService = _serviceProvider?.GetService<IDiscordRpcService>();
            if (discordRpcService == null)
            {
                LogErrorToFile("Discord RPC: Service not available in DI container");
                return;
            }
            
            var manifest = Models.Patcher.Manifest.LauncherManifestFunctions.CurrentManifest;
            if (manifest?.DiscordRPCSettings == null)
            {
                LogErrorToFile("Discord RPC: Manifest or DiscordRPCSettings not available, skipping initialization");
                return;
            }
            
            var settings = manifest.DiscordRPCSettings;
            if (!settings.IsEnabled)
            {
                LogErrorToFile("Discord RPC: Disabled in launcher manifest");
                return;
            }
            
            if (string.IsNullOrWhiteSpace(settings.ApplicationId))
            {
                LogErrorToFile("Discord RPC: No Discord Application ID configured in manifest");
                return;
            }

            // Configure Discord RPC with manifest data
            var discordRpcConfig = new GameLauncher.Models.Discord.DiscordRpcConfig
            {
                ApplicationId = settings.ApplicationId,
                Enabled = settings.IsEnabled,
                
                // Launcher-level Discord RPC settings
                LauncherId = manifest.Id,
                LauncherLargeImageKey = settings.LargeImageKey ?? $"launcher-icon-{manifest.Id}",
                LauncherLargeImageText = settings.LargeImageText ?? "Skyforge Hub",
                LauncherSmallImageKey = settings.ShowSmallImage ? settings.SmallImageKey : string.Empty,
                IdleStateText = settings.IdleStateText ?? "Browsing Library",
                ShowSmallImage = settings.ShowSmallImage,
                
                // Launcher-level button settings
                EnableButton = settings.EnableButton,
                ButtonLabel = settings.ButtonLabel ?? "Ask to Join",
                ButtonUrl = settings.ButtonUrl ?? "https://skyforge.example/"
            };

            // The service reports success as a boolean; a false result is only logged and the
            // launcher carries on without presence.
            var initialized = await discordRpcService.InitializeAsync(discordRpcConfig);
            if (initialized)
            {
                LogErrorToFile($"Discord RPC: Initialized successfully with Application ID: {settings.ApplicationId}");
            }
            else
            {
                LogErrorToFile("Discord RPC: Initialization failed");
            }
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Failed to initialize Discord RPC: {ex.Message}");
        }
    }

    /// <summary>
    /// Update Discord RPC configuration when manifest is reloaded.
    /// </summary>
    public void UpdateDiscordRpcConfig()
    {
        // Uses the same manifest-to-config mapping as InitializeDiscordRpcAsync, so the two blocks
        // must be kept in step. It only updates a service that is already initialized and never
        // initializes one itself.
        try
        {
            var manifest = Models.Patcher.Manifest.LauncherManifestFunctions.CurrentManifest;
            if (manifest?.DiscordRPCSettings == null)
            {
                LogErrorToFile("Discord RPC: Cannot update config - Manifest or DiscordRPCSettings not available");
                return;
            }

            var settings = manifest.DiscordRPCSettings;
            if (!settings.IsEnabled)
            {
                LogErrorToFile("Discord RPC: Settings updated but Discord RPC is disabled");
                return;
            }

            if (string.IsNullOrWhiteSpace(settings.ApplicationId))
            {
                LogErrorToFile("Discord RPC: Cannot update config - No Application ID configured");
                return;
            }

            // Resolved after the manifest checks, unlike InitializeDiscordRpcAsync; a missing or
            // uninitialized service makes this a logged no-op.
            var discordRpcService = _serviceProvider?.GetService(typeof(IDiscordRpcService)) as IDiscordRpcService;
            if (discordRpcService == null || !discordRpcService.IsInitialized)
            {
                LogErrorToFile("Discord RPC: Service not initialized, cannot update config");
                return;
            }

            var discordRpcConfig = new GameLauncher.Models.Discord.DiscordRpcConfig
            {
                ApplicationId = settings.ApplicationId,
                Enabled = settings.IsEnabled,
                
                // Launcher-level Discord RPC settings
                LauncherId = manifest.Id,
                LauncherLargeImageKey = settings.LargeImageKey ?? $"launcher-icon-{manifest.Id}",
                LauncherLargeImageText = settings.LargeImageText ?? "Skyforge Hub",
                LauncherSmallImageKey = settings.ShowSmallImage ? settings.SmallImageKey : string.Empty,
                IdleStateText = settings.IdleStateText ?? "Browsing Library",
                ShowSmallImage = settings.ShowSmallImage,
                
                // Launcher-level button settings
                EnableButton = settings.EnableButton,
                ButtonLabel = settings.ButtonLabel ?? "Ask to Join",
                ButtonUrl = settings.ButtonUrl ?? "https://skyforge.example/"
            };

            discordRpcService.UpdateConfig(discordRpcConfig);
            LogErrorToFile("Discord RPC: Configuration updated successfully");
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Failed to update Discord RPC config: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Animates the window's opacity from 0 to 1 with 0.5 as the duration argument.
    /// </summary>
    private async Task FadeInWindow(Window window)
    {
        await Models.Utility.CreateOpacityAnimation(window, 0, 1, 0.5);
    }
    
    /// <summary>
    /// Logs to the console and file, reports to Sentry with a flush of up to 2 seconds, records the
    /// failure, shows a dialog on the UI thread, and then always exits with code 1 from the finally
    /// block.
    /// </summary>
    private async Task HandleStartupError(Exception ex)
    {
        // CRITICAL: Log error FIRST before attempting UI operations
        Console.WriteLine($"========================================");
        Console.WriteLine($"[STARTUP-ERROR] ❌❌❌ CRITICAL STARTUP FAILURE DETECTED ❌❌❌");
        Console.WriteLine($"========================================");
        Console.WriteLine($"[STARTUP-ERROR] Exception type: {ex.GetType().FullName}");
        Console.WriteLine($"[STARTUP-ERROR] Message: {ex.Message}");
        Console.WriteLine($"[STARTUP-ERROR] Stack trace:\n{ex.StackTrace}");
        if (ex.InnerException != null)
        {
            Console.WriteLine($"[STARTUP-ERROR] Inner Exception: {ex.InnerException.GetType().FullName}");
            Console.WriteLine($"[STARTUP-ERROR] Inner Message: {ex.InnerException.Message}");
            Console.WriteLine($"[STARTUP-ERROR] Inner Stack trace:\n{ex.InnerException.StackTrace}");
        }
        Console.WriteLine($"========================================");

        LogErrorToFile($"STARTUP ERROR: {ex.Message}\n{ex.StackTrace}");

        if (ex.InnerException != null)
        {
            LogErrorToFile($"INNER EXCEPTION: {ex.InnerException.Message}\n{ex.InnerException.StackTrace}");
        }

        SentrySdk.CaptureException(ex);
        await SentrySdk.FlushAsync(TimeSpan.FromSeconds(2));

        // Record startup failure
        StartupFailureTracker.RecordStartupFailure(ex.Message);
        // Read after recording, so the count includes this failure.
        int failureCount = StartupFailureTracker.GetConsecutiveFailures();
        Console.WriteLine($"[STARTUP-RESILIENCE] ❌ Recorded startup failure (total: {failureCount})");

        // Try to show error via DialogService or MessageBox
        try
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                try
                {
                    Console.WriteLine($"[STARTUP-ERROR] Closing splash screen");
                    // The splash may be the last window; the finally below ends the process itself.
                    if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime) lifetime.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    _splashScreen?.Close();
                }
                catch (Exception closeEx)
                {
                    Console.WriteLine($"[STARTUP-ERROR] Failed to close splash: {closeEx.Message}");
                }
                
                // After multiple failures, offer to clear cache
                if (failureCount >= 3)
                {
                    // The count decides the dialog: a first or second consecutive failure gets the
                    // plain error dialog, and the third and every later one gets the
                    // cache-clearing prompt.
                    Console.WriteLine($"[STARTUP-RESILIENCE] Multiple failures detected ({failureCount}), offering cache cleanup...");
                    
                    var cacheMessageBox = MessageBoxManager.GetMessageBoxStandard(
                        "Persistent Startup Issues Detected",
                        $"The launcher has failed to start {failureCount} times in a row.\n\n" +
                        $"Would you like to clear the cache to resolve this issue?\n\n" +
                        $"This will delete temporary files and cached data, but " +
                        $"your game installations will NOT be affected.",
                        ButtonEnum.YesNo,
                        MsBox.Avalonia.Enums.Icon.Warning);
                    
                    var cacheResult = await cacheMessageBox.ShowAsync();
                    
                    if (cacheResult == ButtonResult.Yes)
                    {
                        Console.WriteLine($"[STARTUP-RESILIENCE] User chose to clear cache");
                        var cleared = await StartupFailureTracker.ClearAllCacheAsync();
                        
                        if (cleared)
                        {
                            var successBox = MessageBoxManager.GetMessageBoxStandard(
                                "Cache Cleared",
                                "Cache has been cleared successfully.\n\nPlease restart the launcher.",
                                ButtonEnum.Ok,
                                MsBox.Avalonia.Enums.Icon.Success);
                            
                            await successBox.ShowAsync();
                            
                            // Reset counter after successful cleanup
                            StartupFailureTracker.RecordSuccessfulStartup();
                            // Resetting after a successful clean means the next launch starts
                            // counting from zero instead of prompting again.
                            Console.WriteLine($"[STARTUP-RESILIENCE] Counter reset after successful cache cleanup");
                        }
                        else
                        {
                            var errorBox = MessageBoxManager.GetMessageBoxStandard(
                                "Cache Cleanup Warning",
                                "Some cache files could not be deleted.\n\nPlease restart the launcher and try again.",
                                ButtonEnum.Ok,
                                MsBox.Avalonia.Enums.Icon.Warning);
                            
                            await errorBox.ShowAsync();
                        }
                    }
                    else
                    {
                        Console.WriteLine($"[STARTUP-RESILIENCE] User chose not to clear cache");
                    }
                }
                else
                {
                    // Standard error dialog for first few failures
                    var dialogService = _serviceProvider?.GetService<IDialogService>();
                    // DialogService exists only if ConfigureServices ran before the failure;
                    // otherwise a standard message box shows the same text.
                    var errorMessage = $"Application failed to start:\n{ex.Message}";

                    if (dialogService != null)
                    {
                        Console.WriteLine($"[STARTUP-ERROR] Showing error dialog via DialogService");
                        await dialogService.ShowErrorAsync("Launcher Startup Error", errorMessage);
                    }
                    else
                    {
                        Console.WriteLine($"[STARTUP-ERROR] DialogService unavailable, using MessageBox");
                        var errorBox = MessageBoxManager.GetMessageBoxStandard(
                            "Launcher Startup Error",
                            errorMessage,
                            ButtonEnum.Ok,
                            MsBox.Avalonia.Enums.Icon.Error);

                        await errorBox.ShowAsync();
                    }
                }
            });
        }
        catch (Exception dialogEx)
        {
            Console.WriteLine($"[STARTUP-ERROR] ❌ Dispatcher error: {dialogEx.Message}");
        }
        finally
        {
            // Runs whether the dialogs succeeded, threw or were declined, so even a successful
            // cache clean ends with exit code 1 and the user restarts manually.
            Console.WriteLine($"[STARTUP-ERROR] Forcing shutdown with exit code 1");
            ForceShutdown(1);
        }
    }
    
    /// <summary>
    /// Update errors are only written to the log; no dialog is opened and nothing else in start-up
    /// changes.
    /// </summary>
    private void OnLauncherUpdateError(object? sender, Services.Update.UpdateErrorEventArgs e)
    {
        // Log errors to file instead of console to prevent UI interference
        LogErrorToFile($"Launcher Update Error: {e.Message} - {e.Exception?.Message}");
        // Don't show dialogs during startup as they can interfere with splash screen
    }
    
    /// <summary>
    /// Unlike the dispatcher handler, this one always ends the process, critical or not. The error
    /// dialog is shown on the UI thread, and ForceShutdown follows once the user closes it.
    /// </summary>
    private void OnUnhandledException(Exception ex)
    {
        // The same three reporting steps as the dispatcher handler, each in its own try so one
        // failure does not stop the next.
        Console.WriteLine($"[EXCEPTION] ❌ UNHANDLED REACTIVEUI EXCEPTION DETECTED");
        Console.WriteLine($"[EXCEPTION] Type: {ex.GetType().Name}");
        Console.WriteLine($"[EXCEPTION] Message: {ex.Message}");
        Console.WriteLine($"[EXCEPTION] Stack: {ex.StackTrace}");
        
        // Send to Sentry first
        try
        {
            SentrySdk.CaptureException(ex);
            Console.WriteLine("[EXCEPTION] Sent to Sentry");
                      }
        catch (Exception sentryEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to send to Sentry: {sentryEx.Message}");
            }
        
        // Log to file BEFORE attempting dialog
        try
        {
            LogErrorToFile(BuildErrorDetails(ex, "UNHANDLED REACTIVEUI EXCEPTION"));
            Console.WriteLine("[EXCEPTION] Logged to file");
                }
        catch (Exception logEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to log: {logEx.Message}");
            }
        
        // Show error dialog and force shutdown
        try
        {
            // ShowErrorDialog returns only after the user closes the window, so the shutdown in
            // the finally below waits for that.
            ShowErrorDialog(ex, BuildErrorDetails(ex, "UNHANDLED REACTIVEUI EXCEPTION"));
                }
        catch (Exception dialogEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to show dialog: {dialogEx.Message}");
            }
        finally
        {
            // Always force shutdown to prevent Avalonia callback internals from throwing
            Console.WriteLine("[EXCEPTION] Forcing shutdown after unhandled ReactiveUI exception");
            ForceShutdown(1);
        }
    }
    
    private void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject may be a thrown object that is not an Exception; ex is then null, Sentry
        // is skipped, and the log holds only the header and system context.
        var ex = e.ExceptionObject as Exception;
        
        Console.WriteLine($"[EXCEPTION] ❌ UNHANDLED DOMAIN EXCEPTION DETECTED");
        Console.WriteLine($"[EXCEPTION] IsTerminating: {e.IsTerminating}");
        
        if (ex != null)
        {
            Console.WriteLine($"[EXCEPTION] Type: {ex.GetType().Name}");
            Console.WriteLine($"[EXCEPTION] Message: {ex.Message}");
            Console.WriteLine($"[EXCEPTION] Stack: {ex.StackTrace}");
        }
        
        // Send to Sentry first
        try
        {
            if (ex != null)
            {
                SentrySdk.CaptureException(ex);
                Console.WriteLine("[EXCEPTION] Sent to Sentry");
                        }
        }
        catch (Exception sentryEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to send to Sentry: {sentryEx.Message}");
            }
        
        // Log to file BEFORE attempting dialog
        try
        {
            LogErrorToFile(BuildErrorDetails(ex, "UNHANDLED DOMAIN EXCEPTION", e.IsTerminating));
            Console.WriteLine("[EXCEPTION] Logged to file");
                }
        catch (Exception logEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to log: {logEx.Message}");
            }
        
        // Show error dialog if terminating
        try
        {
            // The dialog is shown only when the runtime reports the process as terminating; in
            // either case the process is ended below.
            if (e.IsTerminating)
            {
                ShowErrorDialog(ex, BuildErrorDetails(ex, "UNHANDLED DOMAIN EXCEPTION", true));
                        }
        }
        catch (Exception dialogEx)
        {
            Console.WriteLine($"[EXCEPTION] Failed to show dialog: {dialogEx.Message}");
            }
        finally
        {
            // Force flush Sentry events before shutdown
            try
            {
                Console.WriteLine("[EXCEPTION] Flushing Sentry events...");
                // The handler is synchronous, so the flush is blocked on with Wait, limited to 2
                // seconds, before ForceShutdown ends the process.
                SentrySdk.FlushAsync(TimeSpan.FromSeconds(2)).Wait();
                            }
            catch (Exception sentryEx)
            {
                Console.WriteLine($"[EXCEPTION] Sentry flush failed: {sentryEx.Message}");
                }
            
            // Always force shutdown so the process terminates,
            // even when IsTerminating is false.
            Console.WriteLine("[EXCEPTION] Forcing shutdown after unhandled domain exception");
            ForceShutdown(1);
        }
    }
    
    /// <summary>
    /// Builds a multi-line report: a header naming the error type, an "Is Terminating" line only
    /// when true, type, message, source and target site, one level of inner exception, the stack
    /// trace, then thread ID and culture name. With a null exception only the header and system
    /// context remain.
    /// </summary>
    private string BuildErrorDetails(Exception? ex, string errorType, bool isTerminating = false)
    {
        var details = new System.Text.StringBuilder();
        details.AppendLine($"=== {errorType} DETAILS ===");
        
        if (isTerminating)
        {
            details.AppendLine($"Is Terminating: {isTerminating}");
        }
        
        if (ex != null)
        {
            details.AppendLine($"Exception Type: {ex.GetType().FullName}");
            details.AppendLine($"Message: {ex.Message}");
            details.AppendLine($"Source: {ex.Source ?? "Unknown"}");
            details.AppendLine($"Target Site: {ex.TargetSite?.ToString() ?? "Unknown"}");
            
            if (ex.InnerException != null)
            {
                details.AppendLine($"\n=== INNER EXCEPTION ===");
                details.AppendLine($"Inner Exception Type: {ex.InnerException.GetType().FullName}");
                details.AppendLine($"Inner Message: {ex.InnerException.Message}");
                details.AppendLine($"Inner Source: {ex.InnerException.Source ?? "Unknown"}");
            }

            details.AppendLine($"\n=== STACK TRACE ===");
            details.AppendLine(ex.StackTrace ?? "No stack trace available");
        }

        details.AppendLine($"\n=== SYSTEM CONTEXT ===");
        details.AppendLine($"Thread ID: {Thread.CurrentThread.ManagedThreadId}");
        details.AppendLine($"Current Culture: {System.Globalization.CultureInfo.CurrentCulture.Name}");

        return details.ToString();
    }
    
    /// <summary>
    /// Blocks the caller until the error window closes or fails to open. On the UI thread it runs a
    /// nested MainLoop that processes the queued window creation and stops when the token is
    /// cancelled; on any other thread it waits on the token's handle.
    /// </summary>
    private void ShowErrorDialog(Exception? ex, string fullErrorDetails)
    {
        // Cancelled when the window closes (or cannot open); the callers shut down right after this returns.
        using var closed = new CancellationTokenSource();
        // Use Dispatcher.UIThread.InvokeAsync (fire and forget) instead of BeginInvoke
        // because this is called from fatal exception handlers where we're about to shutdown
        // and SynchronizationContext.Post (which BeginInvoke uses) may be in an inconsistent state
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            try
            {
                // Create detailed error message
                var errorMessage = new System.Text.StringBuilder();
                errorMessage.AppendLine("An unexpected error occurred in the Game Launcher.");
                errorMessage.AppendLine();
                if (ex != null)
                {
                    errorMessage.AppendLine($"Error Type: {ex.GetType().Name}");
                    errorMessage.AppendLine($"Message: {ex.Message}");
                }
                errorMessage.AppendLine();
                errorMessage.AppendLine("Technical details have been logged to:");
                // The path shown is the primary app data location; entries that went to the
                // temp-directory fallback are not reflected here.
                var logPath = System.IO.Path.Combine(Models.Utility.GetAppDataDirectory(), ERROR_LOG_FILENAME);
                errorMessage.AppendLine(logPath);
                errorMessage.AppendLine();
                errorMessage.AppendLine("The application will now close. Please report this error to support.");

                var errorWindow = new GameLauncher.Views.CriticalErrorWindow(errorMessage.ToString(), logPath);
                // No owner: the main window may be gone or not yet shown.
                errorWindow.Closed += (_, _) => closed.Cancel();
                // Closing the window cancels the token, and so does any failure in the catch
                // below, so the wait in the caller always has a way to end.
                errorWindow.Show();
                }
            catch
            {
                // Ignore any errors during dialog display
                closed.Cancel();
                }
            });
        // Waits until the user closes the window: a nested loop on the UI thread, a plain wait elsewhere.
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) Avalonia.Threading.Dispatcher.UIThread.MainLoop(closed.Token);
        else closed.Token.WaitHandle.WaitOne();
    }

    /// <summary>
    /// Returns false, after showing an error that exits the process, when the executable sits
    /// directly inside a special folder or drive root. When the module path cannot be read, the
    /// location counts as allowed.
    /// </summary>
    public bool IsValidLocation()
    {
        string? applicationPath = Process.GetCurrentProcess().MainModule?.FileName;
        if (string.IsNullOrEmpty(applicationPath)) return true; // Default to true if path isn't available

        foreach (var disallowed in GetDisallowedLocations())
        {
            if (IsInDisallowedLocation(applicationPath, disallowed))
            {
                // ShowLocationError is async void, so this returns false at once while the message
                // is still open; the process exits when the message is closed.
                ShowLocationError(disallowed);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Collects every non-empty special-folder path, such as the desktop or documents folder, and
    /// the root of every fixed or removable drive. The list may contain duplicates, which is
    /// harmless because the first match ends the check.
    /// </summary>
    private List<string> GetDisallowedLocations()
    {
        var locations = Enum.GetValues(typeof(Environment.SpecialFolder))
                            .Cast<Environment.SpecialFolder>()
                            .Select(folder => Environment.GetFolderPath(folder))
                            .Where(path => !string.IsNullOrEmpty(path))
                            .ToList();

        // Add all drive roots as disallowed locations
        foreach (var drive in DriveInfo.GetDrives())
        {
            if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)
            {
                locations.Add(drive.RootDirectory.FullName);
            }
        }

        return locations;
    }

    private bool IsInDisallowedLocation(string applicationPath, string disallowed)
    {
        // Matches only files directly inside the folder: for "C:\" the path "C:\Launcher.exe"
        // leaves "Launcher.exe", which has no separator, so it is disallowed, while
        // "C:\Games\Launcher.exe" leaves "Games\Launcher.exe" and is allowed.
        return applicationPath.StartsWith(disallowed, StringComparison.OrdinalIgnoreCase) &&
               applicationPath.Substring(disallowed.Length).Trim(Path.DirectorySeparatorChar).IndexOf(Path.DirectorySeparatorChar) == -1;
    }

    /// <summary>
    /// When called from start-up, ConfigureServices has not run yet, so _serviceProvider is null
    /// and the message-box branch is used. Whatever happens with the dialog, the finally block
    /// exits with code 0.
    /// </summary>
    private async void ShowLocationError(string disallowed)
    {
        var message = $"The application is running from a disallowed location: {disallowed}. The application will now exit.";
        LogErrorToFile(message);
        
        // Use DialogService if available, otherwise fallback to a message box
        try
        {
            var dialogService = _serviceProvider?.GetService<IDialogService>();
            if (dialogService != null)
            {
                await dialogService.ShowErrorAsync("Invalid Location", message);
            }
            else
            {
                Console.WriteLine(message);
                await MessageBoxManager.GetMessageBoxStandard(
                    "Invalid Location",
                    message,
                    ButtonEnum.Ok,
                    MsBox.Avalonia.Enums.Icon.Error).ShowAsync();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[LOCATION] Failed to show location error: {ex.Message}");
        }
        finally
        {
            ForceShutdown(0);
        }
    }
    
    /// <summary>
    /// Static so that exception handlers and other classes can log without an App instance. Every
    /// message also goes to the console, then is appended to the app data log, or to a
    /// temp-directory fallback when that write fails; if both fail the message is dropped silently.
    /// </summary>
    public static void LogErrorToFile(string errorMessage)
    {
        Console.WriteLine(errorMessage);
        lock (_logLock)
        {
            try
            {
                WriteLogEntry(Path.Combine(Models.Utility.GetAppDataDirectory(), ERROR_LOG_FILENAME), errorMessage);
                return;
            }
            catch
            {
                // Primary path unavailable (read-only install, protected folder, etc).
                // Drop to a user temp directory so the log still survives for diagnosis.
                try
                {
                    // For example the fallback file lands at the temp path, then GameLauncher,
                    // then the current data scope, named launcher_error_log.txt; the folder is
                    // created first if needed.
                    var fallbackDir = Path.Combine(Path.GetTempPath(), "GameLauncher", GameLauncher.Utilities.LauncherDataPaths.Scope);
                    Directory.CreateDirectory(fallbackDir);
                    WriteLogEntry(Path.Combine(fallbackDir, ERROR_LOG_FILENAME), errorMessage);
                }
                catch
                {
                    // File I/O failed even on the fallback path, nothing more we can do
                }
            }
        }
    }

    private static void WriteLogEntry(string logPath, string errorMessage)
    {
        // Append mode adds to the end of the file, and ReadWrite sharing lets other readers or
        // processes keep it open while this entry is written.
        using (var fileStream = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
        using (var writer = new StreamWriter(fileStream))
        {
            // Each entry holds local time, the message, OS, current directory and memory use, then
            // a separator, the build and commit details, and another separator.
            writer.WriteLine($"Date and Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            writer.WriteLine(errorMessage);
            writer.WriteLine($"Operating System: {Environment.OSVersion}");
            writer.WriteLine("Current Directory: " + Environment.CurrentDirectory);
            // The working set in bytes is converted to megabytes, for example 157286400 / 1048576
            // = 150.00 MB.
            double memoryMB = Environment.WorkingSet / (1024.0 * 1024.0);
            writer.WriteLine($"Memory Usage: {memoryMB:F2} MB");
            writer.WriteLine(Environment.NewLine + "-------------------------------------------------------------" + Environment.NewLine);
            writer.WriteLine($"Launcher Build ID: {LauncherConfig.LAUNCHER_BUILD_ID}");
            writer.WriteLine("Launcher Build Timestamp: " + (LauncherConfig.LAUNCHER_BUILD_TIMESTAMP?.ToString("yyyy-MM-dd HH:mm:ss UTC") ?? "NULL"));
            writer.WriteLine("GitHub Commit ID: " + LauncherConfig.GITHUB_COMMIT_ID);
            writer.WriteLine("GitHub Commit Timestamp: " + (LauncherConfig.GITHUB_COMMIT_TIMESTAMP?.ToString("yyyy-MM-dd HH:mm:ss UTC") ?? "NULL"));
            writer.WriteLine(Environment.NewLine + "-------------------------------------------------------------" + Environment.NewLine);
        }
    }
    
    /// <summary>
    /// An orderly exit: services are cleaned up first and the lifetime is then asked to shut down
    /// with the given code, without the forced Environment.Exit that ForceShutdown adds.
    /// </summary>
    public void Shutdown(int exitCode = 0)
    {
        try
        {
            // Cleanup services
            CleanupServices();
            // Set after cleanup and before desktop.Shutdown, because the lifetime's Exit event
            // runs the hook from OnFrameworkInitializationCompleted, which would otherwise clean
            // up a second time.
            _skipExitCleanup = true;
            
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.Shutdown(exitCode);
            }
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during shutdown: {ex.Message}");
        }
    }
    
    // Set once the services are cleaned up, or when they are not to be: the exit hook then skips them.
    private static bool _skipExitCleanup;

    /// <summary>
    /// Each step sits in its own try, so one failure does not skip the rest. The order matters: the
    /// image cache is flushed, the update and download services are disposed, the analytics session
    /// ends, launched processes are killed, and the container is disposed last.
    /// </summary>
    private void CleanupServices()
    {
        LogErrorToFile("[App] CleanupServices - Starting global cleanup");
        
        // Flush pending disk-cache writes so recently-viewed news images
        // are persisted before process exit.
        try
        {
            LogErrorToFile("[App] CleanupServices - Flushing ImageCache");
            GameLauncher.Models.News.ImageCache.FlushCache();
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during ImageCache flush: {ex.Message}");
        }

        // Cleanup LauncherSelfUpdateService
        try
        {
            LogErrorToFile("[App] CleanupServices - Disposing LauncherSelfUpdateService");
            LauncherSelfUpdateService?.Dispose();
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during LauncherSelfUpdateService cleanup: {ex.Message}");
        }
        
        // Cleanup DownloadMonitorService
        try
        {
            LogErrorToFile("[App] CleanupServices - Disposing DownloadMonitorService");
            DownloadMonitorService?.Dispose();
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during DownloadMonitorService cleanup: {ex.Message}");
        }
        
        // Cleanup Analytics Service
        try
        {
            LogErrorToFile("[App] CleanupServices - Ending analytics session");
            // Blocks for at most 2 seconds on the session-end task; after a timeout the log
            // records it and disposal goes ahead anyway.
            var endSessionTask = AnalyticsService?.EndUserSessionAsync();
            // Wait briefly for session to end, with timeout to prevent hanging
            if (endSessionTask != null && !endSessionTask.Wait(TimeSpan.FromSeconds(2)))
            {
                LogErrorToFile("[App] Analytics session end timed out during app shutdown");
            }
            
            AnalyticsService?.Dispose();
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during Analytics cleanup: {ex.Message}");
        }
        
        // Cleanup game processes before disposing services
        try
        {
            LogErrorToFile("[App] CleanupServices - Killing all launched app processes");
            // Resolved from the container before it is disposed below, so the processes it
            // monitors can still be reached.
            var appExecutionService = _serviceProvider?.GetService(typeof(IAppExecutionService)) as IAppExecutionService;
            appExecutionService?.KillAllMonitoredProcesses();
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during app process cleanup: {ex.Message}");
        }
        
        // Cleanup service provider
        try
        {
            LogErrorToFile("[App] CleanupServices - Disposing ServiceProvider and all registered services");
            _serviceProvider?.Dispose();
        }
        catch (Exception ex)
        {
            LogErrorToFile($"Error during ServiceProvider cleanup: {ex.Message}");
        }
        
        LogErrorToFile("[App] CleanupServices - Global cleanup completed");
    }
    
    /// <summary>
    /// Static so it can be called from any handler or class. It skips CleanupServices, closes
    /// windows, kills launched processes, asks the lifetime to shut down, and then ends the process
    /// outright. Exit code 0 is used for a cancelled sign-in and a disallowed location, and 1 for
    /// failures.
    /// </summary>
    public static void ForceShutdown(int exitCode = 0)
    {
        // Set first so the Exit event raised by desktop.Shutdown below does not start a full
        // CleanupServices run.
        _skipExitCleanup = true;
        Console.WriteLine($"[SHUTDOWN] ========== ForceShutdown initiated (exit code: {exitCode}) ==========");
        
        // Close ALL open windows first to ensure clean shutdown
        try
        {
            Console.WriteLine($"[SHUTDOWN] Closing all application windows...");
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Get all open windows
                var mainWindow = desktop.MainWindow;
                // Copied with ToList because closing a window removes it from the live collection
                // during the loop.
                var allWindows = desktop.Windows?.ToList() ?? new List<Window>();
                
                Console.WriteLine($"[SHUTDOWN] Found {allWindows.Count} open windows");
                
                // Close all open windows
                foreach (var window in allWindows)
                {
                    try
                    {
                        Console.WriteLine($"[SHUTDOWN] Closing window: {window.GetType().Name}");
                        window.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[SHUTDOWN] Failed to close window {window.GetType().Name}: {ex.Message}");
                    }
                }
                
                // Ensure main window closes too
                if (mainWindow != null && !allWindows.Contains(mainWindow))
                {
                    // Covers a main window that is no longer listed among the lifetime's windows.
                    try
                    {
                        Console.WriteLine($"[SHUTDOWN] Closing main window");
                        mainWindow.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[SHUTDOWN] Failed to close main window: {ex.Message}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SHUTDOWN] Error closing windows: {ex.Message}");
        }
        
        // Kill all launched app processes
        try
        {
            Console.WriteLine($"[SHUTDOWN] Killing all launched app processes...");
            // Uses the static ServiceProvider because this method is static; before
            // ConfigureServices it is null and nothing is killed.
            var appExecutionService = ServiceProvider?.GetService(typeof(IAppExecutionService)) as IAppExecutionService;
            appExecutionService?.KillAllMonitoredProcesses();
        }
        catch (Exception killEx)
        {
            Console.WriteLine($"[SHUTDOWN] Error killing app processes: {killEx.Message}");
        }
        
        try
        {
            // STEP 1: Try graceful Avalonia shutdown first
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                Console.WriteLine($"[SHUTDOWN] Attempting graceful ApplicationLifetime.Shutdown");
                // A shutdown request only; the process is ended regardless by Environment.Exit
                // below.
                desktop.Shutdown(exitCode);
                // Even if shutdown succeeds, we'll still call Environment.Exit immediately
            }
        }
        catch (Exception uiEx)
        {
            Console.WriteLine($"[SHUTDOWN] Graceful shutdown failed: {uiEx.Message}");
        }
        
        // STEP 2: Force cleanup of Avalonia dispatcher (don't wait)
        try
        {
            Console.WriteLine($"[SHUTDOWN] Stopping Avalonia dispatcher");
            // Queues an empty callback at Send priority and does not wait for it to run.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => { }, Avalonia.Threading.DispatcherPriority.Send);
        }
        catch (Exception dispatcherEx)
        {
            Console.WriteLine($"[SHUTDOWN] Dispatcher cleanup failed: {dispatcherEx.Message}");
        }
        
        // STEP 3: CRITICAL - Force immediate process termination
        // Environment.Exit() is the most reliable way to terminate ALL threads and background tasks
        try
        {
            Console.WriteLine($"[SHUTDOWN] Forcing Environment.Exit - TERMINATING PROCESS NOW");
            // Ends every thread, including background tasks, with the given exit code;
            // Process.Kill below is reached only if this call throws.
            Environment.Exit(exitCode);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SHUTDOWN] Environment.Exit failed: {ex.Message}");
            Console.WriteLine($"[SHUTDOWN] LAST RESORT: Killing process");
            
            try
            {
                // Last resort - kill the process directly
                Process.GetCurrentProcess().Kill();
            }
            catch
            {
                Console.WriteLine($"[SHUTDOWN] Process.Kill() failed - this should never happen");
            }
        }
    }
}
