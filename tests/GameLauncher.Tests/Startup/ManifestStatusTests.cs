/*
 * Runs LauncherManifestFunctions.LoadAndApply with the configuration service from
 * StandIn.ConfigureServices. Each test uses a StandIn backend whose data copy it edits first, in
 * launcher 1001's status.json or manifest.json. StandIn.LoadAndApplyAsync polls the UI thread
 * while the load runs, reading and closing each alert the load opens.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GameLauncher.Models.Patcher;
using GameLauncher.Models.Patcher.Manifest;
using GameLauncher.Services.Configuration;
using GameLauncher.Views.Dialogs;
using Microsoft.Extensions.DependencyInjection;

namespace GameLauncher.Tests.Startup;

/// <summary>Status check and manifest load, through LauncherManifestFunctions.LoadAndApply with the App's configuration service.</summary>
public class ManifestStatusTests
{
    /// <summary>
    /// Paths relative to the backend's data folder copy.
    /// </summary>
    private const string Manifest = "launchers/1001/manifest.json", Status = "launchers/1001/status.json";

    [AvaloniaFact]
    public async Task StatusAndManifest_GiveGamesAndSettings()
    {
        await using var backend = await StandIn.StartAsync(edit: d =>
            StandIn.EditJson(d, Manifest, m => m["advancedSettings"]!["slideShowInterval"] = 7));
        var config = StandIn.ConfigureServices().GetRequiredService<ILauncherConfigurationService>();

        Assert.True(await LauncherManifestFunctions.LoadAndApply(config));

        Assert.Equal(new[] { "Star Hopper", "Block Puzzle", "Castle Siege" },
            LauncherManifestFunctions.CurrentManifest!.LinkedApps.Select(a => a.App.Title));
        Assert.Equal(7, LauncherConfig.SlideShowInterval);
        // A normal status must open no alert dialog.
        Assert.Empty(backend.Opened<LauncherAlertDialog>());
    }

    [AvaloniaFact]
    public async Task MaintenanceStatus_ShowsMaintenanceAlert_AndStillLoadsManifest()
    {
        await using var backend = await StandIn.StartAsync(edit: d =>
        {
            StandIn.EditJson(d, Status, s => { s["maintenanceMode"] = true; s["alertMessage"] = "Back at noon"; });
            StandIn.EditJson(d, Manifest, m => m["title"] = "Launcher in maintenance");
        });
        var config = StandIn.ConfigureServices().GetRequiredService<ILauncherConfigurationService>();

        var (loaded, alerts) = await backend.LoadAndApplyAsync(config);

        Assert.True(loaded);
        // Maintenance mode with an alertMessage must give exactly one alert, titled "Maintenance",
        // and the manifest must still load.
        Assert.Equal(("Maintenance", "Back at noon"), Assert.Single(alerts));
        Assert.Equal("Launcher in maintenance", LauncherManifestFunctions.CurrentManifest!.Title);
    }

    [AvaloniaFact]
    public async Task DisabledOrTooOldLauncher_StopsTheLoad_AndTheCacheServesWhenTheBackendIsDown()
    {
        // Tries two status edits in turn, each on its own backend: isEnabled false and
        // minimumRequiredBuildId 999_999. Each one must make the load return false.
        foreach (var (key, value) in new (string, System.Text.Json.Nodes.JsonNode)[] { ("isEnabled", false), ("minimumRequiredBuildId", 999_999) })
        {
            await using var stopped = await StandIn.StartAsync(edit: d => StandIn.EditJson(d, Status, s => s[key] = value));
            Assert.False((await stopped.LoadAndApplyAsync(StandIn.ConfigureServices().GetRequiredService<ILauncherConfigurationService>())).Loaded);
        }

        await using var backend = await StandIn.StartAsync();
        var config = StandIn.ConfigureServices().GetRequiredService<ILauncherConfigurationService>();
        Assert.True(await LauncherManifestFunctions.LoadAndApply(config));
        // After one good load, the server stops while the settings still point at it. The second
        // load must still succeed with all 3 apps, served from what the first load left behind.
        await backend.StopServerAsync();
        Assert.True(await LauncherManifestFunctions.LoadAndApply(config));
        Assert.Equal(3, LauncherManifestFunctions.CurrentManifest!.LinkedApps.Count);
    }
}
