using System.Net;
using Avalonia;
using Avalonia.Headless;
using System.Net.Http.Json;
using System.Net.Sockets;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Tests.Foundation;

namespace GameLauncher.Tests.Jobs;

/// <summary>Launcher status check and manifest load against the backend stand-in, started in-process.</summary>
[Collection("Foundation")]
public class LibraryAndStatusTests
{
    // LoadAndApply posts to the UI thread, so it runs inside a headless session of the launcher's App.
    private static readonly HeadlessUnitTestSession Ui = HeadlessUnitTestSession.StartNew(typeof(LibraryAndStatusTests));
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    private static readonly (string, string)[] Settings = [("ClientId", "local-client-1001"), ("StatusName", "status.json"),
        ("LauncherManifestFilename", "manifest.json"), ("LauncherManifestFilenamev2", "manifest-v2.json")];

    private static async Task<(Microsoft.AspNetCore.Builder.WebApplication App, string Url)> StartStandInAsync()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir!.FullName, "stubs/Backend/data"))) dir = dir.Parent;
        var app = Backend.Program.Create(["--urls", url, "--data", Path.Combine(dir.FullName, "stubs/Backend/data"), "--test-endpoints"]);
        await app.StartAsync();
        LauncherSettings.SetOverride("BackendUrl", url + "/api/");
        LauncherSettings.SetOverride("LaunchersHostUrl", url + "/launchers/");
        LauncherSettings.SetOverride("SystemMirrorHostUrl", url + "/mirror/");
        foreach (var (key, value) in Settings) LauncherSettings.SetOverride(key, value);
        FoundationFixture.UseLauncherId(1001);
        return (app, url);
    }

    [Fact]
    public Task StatusCheck_MaintenanceLoads_DisabledAndTooOldBuildStop_CacheServesWhenBackendIsDown() => Ui.Dispatch(async () =>
    {
        var (app, url) = await StartStandInAsync();
        using var http = new HttpClient();
        Task SetStatus(object fields) => http.PostAsJsonAsync(url + "/test/launchers/1001/status", fields);

        Assert.True(await LauncherManifestFunctions.LoadAndApply());
        Assert.Equal(3, LauncherManifestFunctions.CurrentManifest!.LinkedApps.Count);

        await SetStatus(new { maintenanceMode = true, alertMessage = "Back soon" });
        Assert.True(await LauncherManifestFunctions.LoadAndApply());
        await SetStatus(new { isEnabled = false });
        Assert.False(await LauncherManifestFunctions.LoadAndApply());
        await SetStatus(new { minimumRequiredBuildId = LauncherConfig.LAUNCHER_BUILD_ID + 1 });
        Assert.False(await LauncherManifestFunctions.LoadAndApply());

        await app.StopAsync();
        await app.DisposeAsync();
        Assert.True(await LauncherManifestFunctions.LoadAndApply());
        Assert.Equal(3, LauncherManifestFunctions.CurrentManifest!.LinkedApps.Count);
        foreach (var key in Settings.Select(s => s.Item1).Concat(["BackendUrl", "LaunchersHostUrl", "SystemMirrorHostUrl"])) LauncherSettings.SetOverride(key, null);
    }, CancellationToken.None);
}
