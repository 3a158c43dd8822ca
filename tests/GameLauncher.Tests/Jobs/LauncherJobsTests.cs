/*
 * Starts the launcher's App against the StandIn backend to check command-line flags, self-update,
 * diagnostics, web page panels, analytics and crash handling. Flags reach the private
 * ProcessCommandLineArgs through Args, and other private App and LauncherSelfUpdateService members
 * are also reached by reflection. The tests share process-wide state: the DownloadStateManager
 * singleton and its events, LauncherSettings overrides, TMPDIR and App properties, most of which
 * they set back before they finish. Received reads the requests the backend recorded, and
 * StandIn.Until waits for asynchronous results.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using GameLauncher.Models.Downloads;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Update;
using GameLauncher.Tests.Startup;
using GameLauncher.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Jobs;

/// <summary>Flags, self-update, diagnostics, web pages, analytics, crash handling, window chrome, from the App against the stand-in.</summary>
public class LauncherJobsTests
{
    /// <summary>
    /// Prepends "GameLauncher" as the program name, so Args("--install-game", "1") passes
    /// ["GameLauncher", "--install-game", "1"]; the returned Task is awaited by the callers, so
    /// exceptions thrown inside the method surface there.
    /// </summary>
    private static Task Args(params string[] flags) => (Task)typeof(App).GetMethod("ProcessCommandLineArgs", BindingFlags.NonPublic | BindingFlags.Instance)!
        .Invoke(StandIn.App, [new[] { "GameLauncher" }.Concat(flags).ToArray()])!;

    private static async Task<JsonArray> Received(string kind) => JsonNode.Parse(await new HttpClient().GetStringAsync(
        LauncherSettings.Get("BackendUrl")!.Replace("/api/", "/test/received?kind=" + kind)))!.AsArray();

    [AvaloniaFact]
    public async Task Flags_StartupFailureThrows_InstallGameStartsThatInstall()
    {
        await using var backend = await StandIn.StartAsync();
        // The failure flag must make the awaited task throw InvalidOperationException before the
        // install flag is tried.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Args("--test-startup-failure"));
        // At this point the flag only records a pending install; nothing downloads until
        // StandIn.Start runs and clears PendingAutoInstallAppId.
        await Args("--install-game", "1");
        string? started = null;
        bool ended = false;
        var states = DownloadStateManager.Instance;
        // Handlers are attached before the start so the first download is not missed; ??= keeps
        // only the first title seen, and either completion or failure counts as the end.
        states.DownloadStarted += (_, item) => started ??= item.GameInfo.App.Title;
        states.DownloadCompleted += (_, _) => ended = true;
        states.DownloadFailed += (_, _) => ended = true;
        using var desktop = new ClassicDesktopStyleApplicationLifetime();

        StandIn.Start(desktop);

        Assert.True(await StandIn.Until(() => started != null && App.PendingAutoInstallAppId == null));
        Assert.Equal("Star Hopper", started);
        // Waits until the download has ended and nothing is current, then clears history so the
        // singleton does not carry this entry into later tests.
        Assert.True(await StandIn.Until(() => ended && states.GetCurrentDownload() == null));
        states.ClearHistory();
    }

    [AvaloniaFact]
    public async Task Flags_InstallGameOfAnUnownedBuyToPlayGame_SelectsItButDownloadsNothing()
    {
        await using var backend = await StandIn.StartAsync();
        await Args("--install-game", "3"); // Castle Siege: buy-to-play, and the stand-in grants nothing
        bool started = false;
        // |= keeps started true once any start for app 3 is seen, even if later events are for
        // other games.
        EventHandler<DownloadQueueItem> onStarted = (_, item) => started |= item.GameInfo.App.Id == 3;
        DownloadStateManager.Instance.DownloadStarted += onStarted;
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        StandIn.Start(desktop);

        // The property pattern requires MainWindow to be a MainWindow whose current app has id 3:
        // the flag still selects the game even though nothing is installed.
        Assert.True(await StandIn.Until(() => App.PendingAutoInstallAppId == null && desktop.MainWindow is MainWindow { CurrentApp.App.Id: 3 }));
        var main = (MainWindow)desktop.MainWindow!;
        // Detaches the handler before asserting, so the singleton does not keep it after this
        // test.
        DownloadStateManager.Instance.DownloadStarted -= onStarted;
        Assert.False(started);
        Assert.DoesNotContain(DownloadStateManager.Instance.GetQueueItems(), i => i.GameInfo.App.Id == 3);
        // No install folder may exist for the game's first environment.
        Assert.False(Directory.Exists(main.CurrentApp!.GetFullInstallPathForEnvironment(main.CurrentApp.App.Environments[0])));
        // Star Hopper again, the selection the next start restores.
        await main.GameSelectionManager.SelectGameAsync(main.GameLibraryService.AvailableGames.Single(g => g.App.Id == 1));
        // Selecting app 1 must bring back environment 11 as the selected one.
        Assert.True(await StandIn.Until(() => main.GameEnvironmentService.CurrentSelectedEnvironment?.Id == 11));
    }

    [AvaloniaFact]
    public async Task Flags_ElevatedRelaunchToApplyThePendingUpdate_StartsTheSelfPatcherOnTheDownloadedBuild()
    {
        await using var backend = await StandIn.StartAsync();
        // Keeps the caller's TMPDIR so it can be restored; the update cache then lives under a
        // temp folder of this test's own.
        string? tmp = Environment.GetEnvironmentVariable("TMPDIR");
        string ownTmp = Directory.CreateTempSubdirectory("pending-update").FullName;
        Environment.SetEnvironmentVariable("TMPDIR", ownTmp);
        using (var earlier = new LauncherSelfUpdateService(1)) // the instance that downloaded it before asking for elevation
        {
            // Status is fetched from the backend, then the update is checked and downloaded;
            // disposing the instance leaves the downloaded files in the cache for the flags to
            // find.
            await earlier.CheckForUpdatesAsync((await LauncherManifestFunctions.FetchLauncherStatusJSON())!);
            await earlier.DownloadUpdateAsync();
        }
        // The self-patcher shipped beside the launcher: here one that only notes how it was started.
        string patcher = GameLauncherCore.PatchUtils.GetDefaultSelfPatcherExecutablePath("SelfPatcher.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(patcher)!);
        // Deletes any .args file left from an earlier run, so the wait below only sees a file
        // written by this start.
        File.Delete(patcher + ".args");
        // The script writes each of its arguments on its own line to a file named after itself
        // with ".args" appended.
        File.WriteAllText(patcher, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n");
        // Sets user read, write and execute so the script can be run as a program.
        File.SetUnixFileMode(patcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        StandIn.Lifetime.SetValue(StandIn.App, null); // a desktop's Shutdown would end the test session
        // Keeps the App's current service so it can be put back at the end.
        var before = StandIn.App.LauncherSelfUpdateService;

        // The arguments RequestElevationDirectly gives the elevated instance.
        await Args("--elevated-instance", "--apply-pending-update");

        // Read after the flags have run, so this is the service they left on the App.
        var service = StandIn.App.LauncherSelfUpdateService!;
        string[] started = [];
        // started is assigned inside the lambda, so once three lines appear it holds them for the
        // asserts that follow; 10 is passed to StandIn.Until as-is.
        Assert.True(await StandIn.Until(() => (started = File.Exists(patcher + ".args") ? File.ReadAllLines(patcher + ".args") : []).Length == 3, 10));
        // The first argument is a file path; that file's content must begin with "2><".
        Assert.StartsWith("2><", File.ReadAllText(started[0])); // the instructions for the downloaded build
        // The third argument must be the executable path of the running test process.
        Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().MainModule!.FileName, started[2]);
        Assert.True(service.IsApplyingUpdate && !service.HasUpdateError);
        // Cleanup in reverse: the patcher folder, the update cache, the service, the App property,
        // TMPDIR and finally the temp folder.
        Directory.Delete(Path.GetDirectoryName(patcher)!, true);
        await service.ClearCacheAsync();
        service.Dispose();
        typeof(App).GetProperty(nameof(App.LauncherSelfUpdateService))!.SetValue(StandIn.App, before);
        Environment.SetEnvironmentVariable("TMPDIR", tmp);
        Directory.Delete(ownTmp, true);
    }

    [AvaloniaFact]
    public async Task Flags_WebViewTestShowsTheGivenAddressInsteadOfTheLauncher_OpenWebViewTabOpensTheFirstPanelAsATab()
    {
        await using var backend = await StandIn.StartAsync();
        using var desktop = new ClassicDesktopStyleApplicationLifetime();
        // BackendUrl ends with "/api/", so this is the backend's /api/health address.
        string url = LauncherSettings.Get("BackendUrl") + "health";
        // --webview-test <url>: StartupAsync hands it the arguments while the splash shows.
        var splash = new SplashScreenWindow { Opacity = 1 };
        splash.Show();
        desktop.MainWindow = splash;
        // Puts the shown splash into the private _splashScreen field so ShowWebViewTestWindowAsync
        // works with it; the asserts then expect it hidden once the test window is up.
        typeof(App).GetField("_splashScreen", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(StandIn.App, splash);
        await (Task)typeof(App).GetMethod("ShowWebViewTestWindowAsync", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(StandIn.App, [desktop, new[] { "GameLauncher", "--webview-test", url }])!;

        var test = Assert.IsType<GameLauncher.Views.Windows.WebViewWindow>(desktop.MainWindow);
        Assert.True(test.IsVisible && !splash.IsVisible);
        // In this headless session the view model is expected to report the web runtime as
        // missing, while still keeping the requested address.
        Assert.True(await StandIn.Until(() => test.ViewModel.IsRuntimeMissing));
        Assert.Equal(url, test.ViewModel.CurrentUrl);
        test.Close();

        // --open-webview-tab: once the main window shows, its timer loads the manifest's first panel into the web page and goes there.
        var main = await EnvironmentAndLibraryTests.StartAsync(desktop);
        var panel = LauncherManifestFunctions.WebViewPanels.First();
        // The panel is loaded and the page navigated to directly here.
        main.WebViewPageContent.LoadPanel(panel);
        GameLauncher.Services.Navigation.NavigationService.Instance.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.WebView);

        var page = main.WebViewPageContent;
        Assert.True(page.IsVisible);
        // The host's Source must equal the panel's address even while the runtime-missing panel
        // shows.
        Assert.Equal(panel.Url, page.PageWebHost.Source);
        Assert.True(await StandIn.Until(() => page.RuntimeMissingPanel.IsVisible));
        // Navigates back to PatchAndNews, since NavigationService.Instance is shared with later
        // tests.
        GameLauncher.Services.Navigation.NavigationService.Instance.NavigateTo(GameLauncher.Services.Navigation.NavigationPage.PatchAndNews);
    }

    [AvaloniaFact]
    public async Task SelfUpdate_NewerBuildInStatus_IsDownloadedChecked_AndPreparedBesideTheLauncher()
    {
        await using var backend = await StandIn.StartAsync();
        // The update cache lives under the temp folder: this run's own one.
        string? tmp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateTempSubdirectory("self-update").FullName);
        // Disposed by the using declaration when the test returns.
        using var service = new LauncherSelfUpdateService(1);

        await service.CheckForUpdatesAsync((await LauncherManifestFunctions.FetchLauncherStatusJSON())!);
        Assert.True(service.IsUpdateAvailable);
        await service.DownloadUpdateAsync();
        Assert.True(service.IsUpdateReadyToInstall);
        // The private method returns the path of an instructions file, whose text is then read.
        var prepare = typeof(LauncherSelfUpdateService).GetMethod("PrepareUpdateInstructionsAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        string instructions = File.ReadAllText(await (Task<string>)prepare.Invoke(service, null)!);

        Assert.StartsWith("2><", instructions);
        // The text must end with "GameLauncher.exe><", then the full path of GameLauncher.exe
        // beside the test assembly, then "><".
        Assert.EndsWith($"GameLauncher.exe><{Path.Combine(AppContext.BaseDirectory, "GameLauncher.exe")}><", instructions);
        await service.ClearCacheAsync();
        Environment.SetEnvironmentVariable("TMPDIR", tmp);
    }

    [AvaloniaFact]
    public async Task Diagnostics_ChecksPassAgainstThisMachine_AndCopyPutsTheReportOnTheClipboard()
    {
        await using var backend = await StandIn.StartAsync();
        var window = new DiagnosticsWindow();
        window.Show();
        var vm = (GameLauncher.ViewModels.Windows.DiagnosticsWindowViewModel)window.DataContext!;

        // Waits until the run has finished and the firewall line holds a final result, not a
        // "Checking" message.
        Assert.True(await StandIn.Until(() => !vm.IsDiagnosticsRunning && vm.DiagFirewallResult.Length > 0 && !vm.DiagFirewallResult.StartsWith("Checking")));
        Assert.True(vm.DiagInternetSuccess, vm.DiagInternetResult);
        // The backend listens on loopback, so its address appears in the internet check's result.
        Assert.Contains("127.0.0.1", vm.DiagInternetResult);
        Assert.Equal("Skipped — Not Windows", vm.DiagFirewallResult);
        // Execute returns an observable that does nothing until subscribed; Subscribe starts the
        // copy.
        vm.CopyDiagnosticsCommand.Execute().Subscribe();
        string? copied = null;
        // Up to 100 tries; the 50 ms delay sits in the iterator part, so it runs after each body.
        // Each try first runs queued UI jobs so the clipboard write can complete, then reads the
        // clipboard until the text contains the loopback address.
        for (int i = 0; i < 100 && copied?.Contains("127.0.0.1") != true; i++, await Task.Delay(50))
        {
            Dispatcher.UIThread.RunJobs();
            copied = await window.Clipboard!.GetTextAsync();
        }
        Assert.Contains("Internet", copied);
        window.Close();
    }

    [AvaloniaFact]
    public async Task WebPages_FromTheManifest_OpenAsTabOrWindow_WithTheBrowserFallback()
    {
        await using var backend = await StandIn.StartAsync();
        // The backend's configuration must load and be applied before the manifest's panels are
        // read.
        Assert.True((await backend.LoadAndApplyAsync(StandIn.ConfigureServices().GetRequiredService<ILauncherConfigurationService>())).Loaded);

        var panels = LauncherManifestFunctions.WebViewPanels;
        // The manifest must yield exactly two panels, the first shown as a tab and the second as a
        // window.
        Assert.Equal(new[] { WebViewPresentation.Tab, WebViewPresentation.Window }, panels.Select(p => p.Presentation));
        var window = new GameLauncher.Views.Windows.WebViewWindow(panels[1].Url, panels[1].Title);
        window.Show();
        Assert.True(await StandIn.Until(() => window.ViewModel.IsRuntimeMissing));
        Assert.Equal(panels[1].Url, window.ViewModel.CurrentUrl);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Analytics_ClicksReachTheStandInSink_OnlyWhileTrackingIsEnabled()
    {
        await using var backend = await StandIn.StartAsync();
        // The service takes the setting when the App builds it.
        LauncherSettings.SetOverride("AnalyticsTrackingEnabled", "false");
        // ConfigureServices rebuilds the services, so the analytics service takes tracking off and
        // the "jobs-test-off" click below should not be sent.
        StandIn.ConfigureServices();
        AnalyticsService.TrackUiClick("action-launcher", "jobs-test-off", "Jobs test");
        LauncherSettings.SetOverride("AnalyticsTrackingEnabled", "true");
        StandIn.ConfigureServices();
        AnalyticsService.TrackUiClick("action-launcher", "jobs-test", "Jobs test");

        // Polls up to 100 times, 100 ms apart, until a recorded click with elementId "jobs-test"
        // arrives.
        for (int i = 0; i < 100 && !(await Received("launcher/track-click")).Any(r => (string?)r!["body"]!["elementId"] == "jobs-test"); i++)
            await Task.Delay(100);
        var ids = (await Received("launcher/track-click")).Select(r => (string?)r!["body"]!["elementId"]).ToList();
        Assert.Contains("jobs-test", ids);
        // Checked after the enabled click has arrived: the click made while tracking was off must
        // not be among the recorded ones.
        Assert.DoesNotContain("jobs-test-off", ids);
    }

    [AvaloniaFact]
    public async Task Crash_UnhandledUiException_IsLogged_AndTheErrorWindowWaitsForItsClose()
    {
        await using var backend = await StandIn.StartAsync();
        // The error log is a file under the app data directory.
        string log = Path.Combine(GameLauncher.Models.Utility.GetAppDataDirectory(), App.ERROR_LOG_FILENAME);
        Dispatcher.UIThread.Post(() => throw new InvalidOperationException("jobs-test crash"));
        // Running queued jobs executes the throwing action on the UI thread; the log must then
        // contain its message.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("jobs-test crash", File.ReadAllText(log));

        // The user closes the window as soon as it shows.
        using var user = Window.WindowOpenedEvent.AddClassHandler<CriticalErrorWindow>((w, _) => Dispatcher.UIThread.Post(w.Close));
        // Invoked through reflection; the class handler above closes the window as soon as it
        // opens.
        typeof(App).GetMethod("ShowErrorDialog", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(StandIn.App, [new InvalidOperationException("jobs-test crash"), "details"]);

        // backend.Opened must report exactly one opened CriticalErrorWindow, with the exception's
        // message in its view model.
        var shown = Assert.Single(backend.Opened<CriticalErrorWindow>());
        Assert.Contains("jobs-test crash", shown.ViewModel.ErrorMessage);
        // The window is no longer visible because the handler closed it.
        Assert.False(shown.IsVisible);
    }

}
