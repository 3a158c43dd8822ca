using System.Reflection;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Helpers;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Tests.Foundation;

/// <summary>
/// Tests in one xUnit collection never run in parallel. These tests change static state shared with
/// FoundationTests.
/// </summary>
[Collection("Foundation")]
public class FirstCommitLogicTests
{
    /// <summary>
    /// Reflection on private statics: a renamed field makes the null-forgiving GetField throw.
    /// </summary>
    private static void SetStatic(string field, object? value) =>
        typeof(LauncherSettings).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);

    private static object? GetStatic(string field) =>
        typeof(LauncherSettings).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    [Fact]
    public void LauncherSettings_LookupOrder_OverrideThenSidecarThenTrailer()
    {
        // The originals are restored in finally so later tests see the real values.
        object? oldSidecar = GetStatic("_sidecarValues"), oldTrailer = GetStatic("_trailerValues");
        object? oldSidecarTried = GetStatic("_sidecarLoadAttempted"), oldTrailerTried = GetStatic("_trailerLoadAttempted");
        try
        {
            SetStatic("_sidecarLoadAttempted", true);
            SetStatic("_trailerLoadAttempted", true);
            SetStatic("_sidecarValues", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["FoundKeyA"] = "sidecar" });
            SetStatic("_trailerValues", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["FoundKeyA"] = "trailer", ["FoundKeyB"] = "trailer" });

            // The lower-case key shows lookups ignore case. The sidecar wins for A, while the
            // trailer supplies B, which only it holds.
            Assert.Equal("sidecar", LauncherSettings.Get("foundkeya"));
            Assert.Equal("trailer", LauncherSettings.Get("FoundKeyB"));

            LauncherSettings.SetOverride("FoundKeyA", "override");
            Assert.Equal("override", LauncherSettings.Get("FoundKeyA"));
            // Setting an override to null removes it, and the lookup falls back to the sidecar.
            LauncherSettings.SetOverride("FoundKeyA", null);
            Assert.Equal("sidecar", LauncherSettings.Get("FoundKeyA"));
            Assert.Null(LauncherSettings.Get("FoundKeyMissing"));
        }
        finally
        {
            SetStatic("_sidecarValues", oldSidecar);
            SetStatic("_trailerValues", oldTrailer);
            SetStatic("_sidecarLoadAttempted", oldSidecarTried);
            SetStatic("_trailerLoadAttempted", oldTrailerTried);
        }
    }

    [Fact]
    public void LaunchArguments_InstanceOverrideAndPlaceholders()
    {
        LauncherSettings.SetOverride("GlobalCustomLaunchArguments", "-global");
        try
        {
            var platform = new AppPlatformConfiguration
            {
                EnableCustomLaunchArguments = true,
                LaunchArguments = "-id {{instance_id}} -token {{Auth_Token}}",
                InstanceArgumentOverrides = "{\"2\":\"-port 7778 -id {{instance_id}}\"}"
            };
            var app = new AppInfo { UseAdditionalLaunchArgs = true, AdditionalLaunchArgs = "-user {{user_id}}" };
            var auth = new AppLaunchTokenContext { Token = "T", UserId = "U" };

            // Instance 1 has no override entry, so the platform arguments are used with
            // placeholders filled, then the global arguments, then the app arguments.
            Assert.Equal("-id 1 -token T -global -user U",
                LaunchArgumentsHelper.ResolveInstanceLaunchArguments(app, platform, false, 1, auth));
            // Instance 2 takes its JSON override. Without an auth context, {{user_id}} stays
            // literal.
            Assert.Equal("-port 7778 -id 2 -global -user {{user_id}}",
                LaunchArgumentsHelper.ResolveInstanceLaunchArguments(app, platform, false, 2));
        }
        finally
        {
            LauncherSettings.SetOverride("GlobalCustomLaunchArguments", null);
        }
    }

    [Fact]
    public void CdnMirrors_OriginalThenBuildMirrorsThenSystemMirror()
    {
        LauncherSettings.SetOverride("SystemMirrorHostUrl", "http://127.0.0.1:9003/");
        try
        {
            CdnMirrorHelper.UpdateFromBuildUrls(new List<string> { "http://127.0.0.1:9001/a/b.zip", "http://127.0.0.1:9002/a/b.zip" });

            // The double slash is collapsed. The original host comes first, then the other build
            // host, then the system mirror.
            var urls = CdnMirrorHelper.GetMirrorUrls("http://127.0.0.1:9001/x//img.png");

            Assert.Equal(new[]
            {
                "http://127.0.0.1:9001/x/img.png",
                "http://127.0.0.1:9002/x/img.png",
                "http://127.0.0.1:9003/x/img.png"
            }, urls);
        }
        finally
        {
            // Mirror state is static, so it is cleared even when an assertion fails.
            CdnMirrorHelper.Clear();
            LauncherSettings.SetOverride("SystemMirrorHostUrl", null);
        }
    }
}
