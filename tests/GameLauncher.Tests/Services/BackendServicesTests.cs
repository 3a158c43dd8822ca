/*
 * Exercises the launcher's backend-facing services over real HTTP against LoopbackBackend, which
 * answers each request through the route function a test passes in. Each service is built
 * directly, with a plain HttpClient and a UserSessionService that holds a signed-in session. The
 * "Backend" collection runs these tests one at a time, because every LoopbackBackend sets the same
 * static LauncherSettings overrides.
 */
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App;
using GameLauncher.Models.Dlc;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Auth;
using GameLauncher.Services.CloudSaves;
using GameLauncher.Services.Dlc;
using GameLauncher.Services.Licensing;
using GameLauncher.Services.Session;
using GameLauncher.Services.Tiers;

namespace GameLauncher.Tests.Services;

[Collection("Backend")]
public class BackendServicesTests
{
    /// <summary>
    /// The session expires an hour from now, so it counts as current. Its token "tok-1" is the
    /// value the cloud-save test later expects in the Authorization header.
    /// </summary>
    private static UserSessionService SignedIn()
    {
        var session = new UserSessionService();
        session.SetSession(new SupabaseUser { Id = "u-1" }, new SupabaseSession { AccessToken = "tok-1", ExpiresAt = DateTimeOffset.UtcNow.AddHours(1) });
        return session;
    }

    // The player owns app 2 and DLC 11 only.
    private static (int, string) Entitlements(string method, string path, string body) => path switch
    {
        "/Licensing/my-entitlements" => (200, "{\"isSuccess\":true,\"result\":[{\"appId\":2,\"source\":\"key\"},{\"appId\":7,\"dlcId\":11,\"source\":\"key\"}]}"),
        "/apps/7/dlcs" => (200, "{\"isSuccess\":true,\"result\":[{\"id\":11,\"title\":\"Owned\",\"isPaid\":true},{\"id\":12,\"title\":\"Not owned\",\"isPaid\":true}]}"),
        _ => (404, "{}")
    };

    [Fact]
    public async Task NotOwnedBuyToPlayApp_StaysLocked()
    {
        // The backend is created first, so the BackendUrl override is in place before any service
        // sends a request.
        using var backend = new LoopbackBackend(Entitlements);
        var entitlements = new EntitlementService(new HttpClient(), SignedIn());
        // The route answers my-entitlements with app 2 and DLC 11 of app 7 only, so app 1 is not
        // owned.
        Assert.True(await entitlements.RefreshAsync());

        var env = new AppEnvironmentDto { Id = 1, IsInstalled = true };
        var app = new AppInfo { App = new AppDto { Id = 1, Title = "B2P", MonetizationSettings = new AppMonetizationSettings { IsBuyToPlay = true }, Environments = { env } } };
        // App 1 is buy-to-play and has an installed environment but is not owned. After
        // ApplyEntitlement, its status for that environment must be locked rather than playable.
        AppStatusManager.ApplyEntitlement(app, entitlements);

        Assert.False(entitlements.IsAppOwned(1));
        Assert.Equal(AppStatus.locked, app.GetAppropriateStatus(env));
    }

    [Fact]
    public async Task DlcList_ComesFromBackend_AndOnlyOwnedPaidDlcUnlocks()
    {
        using var backend = new LoopbackBackend(Entitlements);
        var entitlements = new EntitlementService(new HttpClient(), SignedIn());
        await entitlements.RefreshAsync();

        // The route returns DLCs 11 and 12 for app 7, both paid. Only 11 is in the entitlements,
        // so items[0] is unlocked and items[1] stays locked.
        var dlcs = await new DlcService(new HttpClient()).GetDlcManifestAsync(7);
        var items = dlcs.Select(d => new DlcInfo { Dlc = d, IsOwned = entitlements.IsDlcOwned(d.Id) }).ToList();

        Assert.Equal(new long[] { 11, 12 }, dlcs.Select(d => d.Id));
        Assert.False(items[0].IsLocked);
        Assert.True(items[1].IsLocked);
    }

    [Fact]
    public async Task PlayerTiers_AndOverlays_AreFetchedForSignedInPlayer()
    {
        // Only the path for launcher 5 is answered, which is the LauncherId that LoopbackBackend
        // sets as an override.
        using var backend = new LoopbackBackend((m, p, b) => p == "/launchers/5/tiers/me"
            ? (200, "{\"isSuccess\":true,\"result\":{\"tiers\":[{\"id\":1,\"name\":\"Gold\"}],\"environments\":[{\"environmentId\":9,\"isTierLocked\":true,\"requiredTierNames\":[\"Platinum\"]}]}}")
            : (404, "{}"));
        var tiers = new PlayerTierService(new HttpClient(), SignedIn());

        Assert.True(await tiers.RefreshAsync());
        Assert.Equal("Gold", Assert.Single(tiers.Tiers).Name);
        // Environment 9 has an overlay in the response and is tier-locked. Environment 10 has no
        // overlay, so GetOverlay returns null for it.
        Assert.True(tiers.GetOverlay(9)!.IsTierLocked);
        Assert.Null(tiers.GetOverlay(10));
    }

    [Fact]
    public async Task CloudSave_VersionList_AndZipRoundTrip()
    {
        // The variable is declared before it is assigned so the route lambda can read BaseUrl when
        // it builds upload and download URLs. Requests only arrive after the constructor has
        // returned, so BaseUrl is set by then.
        LoopbackBackend? backend = null;
        backend = new LoopbackBackend((m, p, b) => (m, p) switch
        {
            ("GET", "/apps/3/cloud-saves/status") => (200, "{\"isSuccess\":true,\"result\":{\"head\":{\"id\":2,\"versionNumber\":2,\"isHead\":true},\"versions\":[{\"id\":1,\"versionNumber\":1},{\"id\":2,\"versionNumber\":2,\"isHead\":true}],\"usedBytes\":10,\"perPlayerQuotaBytes\":100}}"),
            ("POST", "/apps/3/cloud-saves/uploads") => (200, $"{{\"isSuccess\":true,\"result\":{{\"versionId\":3,\"uploadUrl\":\"{backend!.BaseUrl}blobs/v3\"}}}}"),
            ("POST", "/apps/3/cloud-saves/uploads/3/complete") => (200, "{\"isSuccess\":true,\"result\":{\"head\":{\"id\":3,\"versionNumber\":3,\"isHead\":true}}}"),
            ("GET", "/apps/3/cloud-saves/download?versionId=3") => (200, $"{{\"isSuccess\":true,\"result\":{{\"versionId\":3,\"downloadUrl\":\"{backend!.BaseUrl}blobs/v3\"}}}}"),
            _ => (404, "{}")
        });
        // Disposes the already-built backend at the end of the test.
        using var _ = backend;
        var client = new CloudSaveApiClient(new HttpClient(), SignedIn());

        var status = await client.GetStatusAsync(3);
        Assert.Equal(new long[] { 1, 2 }, status.Data!.Versions.Select(v => v.Id));

        var zip = Path.GetTempFileName();
        await File.WriteAllBytesAsync(zip, new byte[] { 1, 2, 3, 4 });
        var begin = await client.BeginUploadAsync(3, 4, "hash", DateTimeOffset.UtcNow, 2, false);
        // The upload URL points at /blobs/v3 on the listener, which stores the PUT body in memory.
        Assert.True(await client.UploadZipAsync(begin.Data!.UploadUrl, zip));
        Assert.Equal(3, (await client.CompleteUploadAsync(3, begin.Data.VersionId)).Data!.Head!.Id);

        // The download URL points at the same blob path, so the download returns the four bytes
        // uploaded above.
        var download = await client.GetDownloadAsync(3, 3);
        var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        Assert.True(await client.DownloadZipAsync(download.Data!.DownloadUrl, target, 4));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, await File.ReadAllBytesAsync(target));
        // Checks that the upload request carried the session's token as a Bearer header.
        Assert.Contains(backend.Requests, r => r.Path == "/apps/3/cloud-saves/uploads" && r.Auth == "Bearer tok-1");
    }

    [Fact]
    public async Task CloudSave_Conflict_ReturnsServerHead()
    {
        // Every request gets 409 with conflictHead 8, which the client must expose through
        // IsConflict and ConflictHead.
        using var backend = new LoopbackBackend((m, p, b) => (409, "{\"isSuccess\":false,\"errorCode\":\"CLOUD_SAVES.CONFLICT\",\"conflictHead\":{\"id\":8,\"versionNumber\":8}}"));
        var begin = await new CloudSaveApiClient(new HttpClient(), SignedIn()).BeginUploadAsync(3, 4, "h", DateTimeOffset.UtcNow, 2, false);

        Assert.True(begin.IsConflict);
        Assert.Equal(8, begin.ConflictHead!.Id);
    }
}
