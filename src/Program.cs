using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;
using Avalonia.Skia;
using Avalonia.Media;
using System;
using GameLauncher.Localization;
using GameLauncher.Models.Discord;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using GameLauncher.Models;
using GameLauncher.Models.Patcher;
using GameLauncher.ViewModels;
using GameLauncher.Helpers;
using Sentry;
using GameLauncher.Utilities;

namespace GameLauncher;

internal class Program
{
  // Initialization code. Don't use any Avalonia, third-party APIs or any
  // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
  // yet and stuff might break.
  [STAThread]
  public static void Main(string[] args)
  {
    // Migrate shared application data FIRST (before anything else)
    // This ensures all code paths use the new shared location
    LauncherDataMigration.MigrateSharedDataIfNeeded();
    
    // Initialize Sentry BEFORE starting the UI
    // Sentry must be enabled early to capture the earliest possible crashes
    InitializeSentry();
    
    // The UI starts only after data migration and Sentry setup, whether or not Sentry initialized.
    BuildAvaloniaApp()
      .StartWithClassicDesktopLifetime(args);
  }

  /// <summary>
  /// Reads the DSN and environment from launcher settings and starts Sentry. Any exception is
  /// caught, so startup always continues to the UI.
  /// </summary>
  private static void InitializeSentry()
  {
    try
    {
        // LauncherSettings doesn't require LocalizationManager to be initialized
        string dsn = LauncherSettings.Get("SentryDSN") ?? string.Empty;
        // A missing environment setting is reported as "production".
        string environment = LauncherSettings.Get("SentryEnvironment") ?? "production";
      
      // A missing DSN was coalesced to empty above, so both the missing and the empty case end up
      // here.
      if (string.IsNullOrEmpty(dsn))
      {
        Console.WriteLine("[SENTRY] DSN not configured. Crash reporting disabled.");
        return; // Don't throw - just disable Sentry
      }

      SentrySdk.Init(options =>
      {
          options.Dsn = dsn;
        options.Environment = environment;
        options.Release = $"gamelaunchercloud-desktop@{typeof(Program).Assembly.GetName().Version}";
        
        // Enable global mode to catch ALL unhandled exceptions at the Avalonia level
        options.IsGlobalModeEnabled = true;
        
        // Capture stack traces
        options.StackTraceMode = StackTraceMode.Enhanced;
        options.AttachStacktrace = true;
        
        // Set maximum breadcrumbs for diagnostics
        options.MaxBreadcrumbs = 100;
        
        // Session tracking disabled
        options.AutoSessionTracking = false;
        
        // Send complete crash context (user, environment, runtime info)
        options.SendDefaultPii = true;
        
        // Explicitly mark launcher namespaces as "In App"
        // This ensures StackTraces prioritize launcher code over framework frames
        options.AddInAppInclude("GameLauncher");
        options.AddInAppInclude("GameLauncherCore");
        
        // Important: Set cache directory for offline events
        // Store in user data rather than executable directory
        string cacheDir = System.IO.Path.Combine(
            GameLauncher.Utilities.LauncherDataPaths.GetRootDirectory(),
            "SentryCache");
        // Resolved from the root directory after migration has already run in Main, so cached
        // events go to the shared location.
        options.CacheDirectoryPath = cacheDir;
        
        // Configure transport for reliability during shutdown
        // Increase initial cache flush timeout to ensure events are saved before app exits
        options.InitCacheFlushTimeout = TimeSpan.FromSeconds(2);
        
        // Increase shutdown timeout to give event time to be sent if network recovers
        options.ShutdownTimeout = TimeSpan.FromSeconds(5);
        
        // Completely disable tracing/transactions
        options.TracesSampleRate = 0.0;
      });
      
      Console.WriteLine($"[SENTRY] Initialized successfully. Environment: {environment}");
    }
    catch (Exception ex)
    {
      // Only the message is printed, and the launcher continues without crash reporting.
      Console.WriteLine($"[SENTRY] Failed to initialize: {ex.Message}");
    }
  }

  // Avalonia configuration, don't remove; also used by visual designer.
  public static AppBuilder BuildAvaloniaApp()
    => AppBuilder.Configure<App>()
      .UsePlatformDetect()
      .With(new SkiaOptions
      {
        MaxGpuResourceSizeBytes = 8096000
      })
      .UseSkia()
      .WithInterFont()
      .UseReactiveUI();
}
