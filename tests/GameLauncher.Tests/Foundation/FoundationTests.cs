/*
 * Checks the launcher's data-folder layer: per-launcher-id data roots, settings and games info
 * saved to disk and read back, startup-failure counting with cache clearing, and a one-time move
 * of launcher items out of the shared folder. Each test first calls
 * FoundationFixture.UseLauncherId with its own number, so its files land under a root no other
 * test uses. The collection attribute gives every test the fixture that points the data and temp
 * folders at a scratch directory. The tests share static state such as the loaded settings, so
 * they run one after another.
 */
using System.Reflection;
using GameLauncher.Helpers;
using GameLauncher.Models;
using GameLauncher.Models.App;
using GameLauncher.Services.Resilience;
using GameLauncher.Utilities;
using Newtonsoft.Json;

namespace GameLauncher.Tests.Foundation;

[Collection("Foundation")]
public class FoundationTests
{
    [Fact]
    public void DataRoot_IsScopedPerLauncherId()
    {
        // The two roots below can only differ if GetRootDirectory follows the current launcher id
        // override, not the first id it saw.
        FoundationFixture.UseLauncherId(101);
        string first = LauncherDataPaths.GetRootDirectory();
        FoundationFixture.UseLauncherId(102);
        string second = LauncherDataPaths.GetRootDirectory();

        Assert.NotEqual(first, second);
        Assert.StartsWith(LauncherDataPaths.SharedRoot, second);
        // The settings directory must exist on disk once its path has been asked for, and it must
        // sit inside the per-id root.
        Assert.True(Directory.Exists(LauncherDataPaths.GetSettingsDirectory()));
        Assert.StartsWith(second, LauncherDataPaths.GetSettingsDirectory());
    }

    [Fact]
    public void Settings_SavedAndReadBack()
    {
        FoundationFixture.UseLauncherId(201);
        SettingsManager.Settings.Language = "de_DE";
        SettingsManager.Settings.MaxDownloadSpeedMBps = 2.5;
        SettingsManager.Settings.LastSelectedEnvironmentPerApp[7] = 42;
        SettingsManager.SaveSettings();
        // Drop the loaded copy so the next read comes from the file.
        typeof(SettingsManager).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

        Assert.Equal("de_DE", SettingsManager.Settings.Language);
        Assert.Equal(2.5, SettingsManager.Settings.MaxDownloadSpeedMBps);
        Assert.Equal(42, SettingsManager.Settings.LastSelectedEnvironmentPerApp[7]);

        SettingsManager.SaveGamesInfo(new[] { new AppInfo { IsFavorite = false, FavoriteOrder = 3 } });
        // Assert.Single also fails if any entry other than the one saved here comes back;
        // FavoriteOrder 3 is kept even though IsFavorite is false.
        Assert.Equal(3, Assert.Single(SettingsManager.LoadGamesInfo()!).FavoriteOrder);
    }

    [Fact]
    public async Task StartupFailures_CountAcrossRunsAndReset_CacheClearKeepsSettings()
    {
        FoundationFixture.UseLauncherId(301);
        StartupFailureTracker.RecordStartupFailure("boom");
        StartupFailureTracker.RecordStartupFailure("boom again");
        Assert.Equal(2, StartupFailureTracker.GetConsecutiveFailures());

        // A successful start sets the count straight back to 0; it does not just take one off.
        StartupFailureTracker.RecordSuccessfulStartup();
        Assert.Equal(0, StartupFailureTracker.GetConsecutiveFailures());

        // One file goes in the cache tree and one in the settings folder; clearing the cache must
        // delete only the first.
        string cached = Path.Combine(LauncherDataPaths.GetCacheDirectory(), "News", "n.json");
        Directory.CreateDirectory(Path.GetDirectoryName(cached)!);
        File.WriteAllText(cached, "{}");
        string settings = Path.Combine(LauncherDataPaths.GetSettingsDirectory(), "keep.json");
        File.WriteAllText(settings, "{}");

        Assert.True(await StartupFailureTracker.ClearAllCacheAsync());
        Assert.False(File.Exists(cached));
        Assert.True(File.Exists(settings));
    }

    [Fact]
    public void SharedDataMigration_MovesOnlyLauncherItems_Once()
    {
        FoundationFixture.UseLauncherId(401);
        string shared = LauncherDataPaths.SharedRoot;
        Directory.CreateDirectory(Path.Combine(shared, "Logs"));
        File.WriteAllText(Path.Combine(shared, "Logs", "old.log"), "log");
        File.WriteAllText(Path.Combine(shared, "manifest_cache.json"), "{}");
        // A folder the launcher does not own, which the migration must leave in place.
        Directory.CreateDirectory(Path.Combine(shared, "OtherProgram"));

        LauncherDataMigration.MigrateSharedDataIfNeeded();

        string root = LauncherDataPaths.GetRootDirectory();
        Assert.True(File.Exists(Path.Combine(root, "Logs", "old.log")));
        Assert.True(File.Exists(Path.Combine(root, "manifest_cache.json")));
        // Items are moved, not copied: the shared Logs folder is gone afterwards.
        Assert.False(Directory.Exists(Path.Combine(shared, "Logs")));
        Assert.True(Directory.Exists(Path.Combine(shared, "OtherProgram")));
        Assert.True(File.Exists(Path.Combine(root, ".migrated-from-shared")));

        // The marker stops a second run: new shared data stays where it is.
        File.WriteAllText(Path.Combine(shared, "download_state.json"), "{}");
        LauncherDataMigration.MigrateSharedDataIfNeeded();
        Assert.True(File.Exists(Path.Combine(shared, "download_state.json")));
    }
}
