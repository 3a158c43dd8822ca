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

/// <summary>Issue 15: flags, self-update, diagnostics, web pages, analytics, crash handling, window chrome, from the App against the stand-in.</summary>
public class LauncherJobsTests
{
    private static Task Args(params string[] flags) => (Task)typeof(App).GetMethod("ProcessCommandLineArgs", BindingFlags.NonPublic | BindingFlags.Instance)!
        .Invoke(StandIn.App, [new[] { "GameLauncher" }.Concat(flags).ToArray()])!;

    private static async Task<JsonArray> Received(string kind) => JsonNode.Parse(await new HttpClient().GetStringAsync(
        LauncherSettings.Get("BackendUrl")!.Replace("/api/", "/test/received?kind=" + kind)))!.AsArray();

    [AvaloniaFact]
    public async Task Flags_StartupFailureThrows_InstallGameStartsThatInstall()
    {
        await using var backend = await StandIn.StartAsync();
        await Assert.ThrowsAsync<InvalidOperationException>(() => Args("--test-startup-failure"));
        await Args("--install-game", "1");
        string? started = null;
        bool ended = false;
        var states = DownloadStateManager.Instance;
        states.DownloadStarted += (_, item) => started ??= item.GameInfo.App.Title;
        states.DownloadCompleted += (_, _) => ended = true;
        states.DownloadFailed += (_, _) => ended = true;
        using var desktop = new ClassicDesktopStyleApplicationLifetime();

        StandIn.Start(desktop);

        Assert.True(await StandIn.Until(() => started != null && App.PendingAutoInstallAppId == null));
        Assert.Equal("Star Hopper", started);
        Assert.True(await StandIn.Until(() => ended && states.GetCurrentDownload() == null));
        states.ClearHistory();
    }

    [AvaloniaFact]
    public async Task SelfUpdate_NewerBuildInStatus_IsDownloadedChecked_AndPreparedBesideTheLauncher()
    {
        await using var backend = await StandIn.StartAsync();
        // The update cache lives under the temp folder: this run's own one.
        string? tmp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateTempSubdirectory("self-update").FullName);
        using var service = new LauncherSelfUpdateService(1);

        await service.CheckForUpdatesAsync((await LauncherManifestFunctions.FetchLauncherStatusJSON())!);
        Assert.True(service.IsUpdateAvailable);
        await service.DownloadUpdateAsync();
        Assert.True(service.IsUpdateReadyToInstall);
        var prepare = typeof(LauncherSelfUpdateService).GetMethod("PrepareUpdateInstructionsAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        string instructions = File.ReadAllText(await (Task<string>)prepare.Invoke(service, null)!);

        Assert.StartsWith("2><", instructions);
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

        Assert.True(await StandIn.Until(() => !vm.IsDiagnosticsRunning && vm.DiagFirewallResult.Length > 0 && !vm.DiagFirewallResult.StartsWith("Checking")));
        Assert.True(vm.DiagInternetSuccess, vm.DiagInternetResult);
        Assert.Contains("127.0.0.1", vm.DiagInternetResult);
        Assert.Equal("Skipped — Not Windows", vm.DiagFirewallResult);
        vm.CopyDiagnosticsCommand.Execute().Subscribe();
        string? copied = null;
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
        Assert.True((await backend.LoadAndApplyAsync(StandIn.ConfigureServices().GetRequiredService<ILauncherConfigurationService>())).Loaded);

        var panels = LauncherManifestFunctions.WebViewPanels;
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
        StandIn.ConfigureServices();
        AnalyticsService.TrackUiClick("action-launcher", "jobs-test-off", "Jobs test");
        LauncherSettings.SetOverride("AnalyticsTrackingEnabled", "true");
        StandIn.ConfigureServices();
        AnalyticsService.TrackUiClick("action-launcher", "jobs-test", "Jobs test");

        for (int i = 0; i < 100 && !(await Received("launcher/track-click")).Any(r => (string?)r!["body"]!["elementId"] == "jobs-test"); i++)
            await Task.Delay(100);
        var ids = (await Received("launcher/track-click")).Select(r => (string?)r!["body"]!["elementId"]).ToList();
        Assert.Contains("jobs-test", ids);
        Assert.DoesNotContain("jobs-test-off", ids);
    }

    [AvaloniaFact]
    public async Task Crash_UnhandledUiException_IsLogged_AndTheErrorWindowWaitsForItsClose()
    {
        await using var backend = await StandIn.StartAsync();
        string log = Path.Combine(GameLauncher.Models.Utility.GetAppDataDirectory(), App.ERROR_LOG_FILENAME);
        Dispatcher.UIThread.Post(() => throw new InvalidOperationException("jobs-test crash"));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("jobs-test crash", File.ReadAllText(log));

        // The user closes the window as soon as it shows.
        using var user = Window.WindowOpenedEvent.AddClassHandler<CriticalErrorWindow>((w, _) => Dispatcher.UIThread.Post(w.Close));
        typeof(App).GetMethod("ShowErrorDialog", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(StandIn.App, [new InvalidOperationException("jobs-test crash"), "details"]);

        var shown = Assert.Single(backend.Opened<CriticalErrorWindow>());
        Assert.Contains("jobs-test crash", shown.ViewModel.ErrorMessage);
        Assert.False(shown.IsVisible);
    }

}
