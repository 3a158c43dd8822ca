/*
 * Starts the Backend program on a free loopback port with the stubs data and login enabled, then
 * points LauncherSettings at it. The test then checks the OAuth round trip. The authorize URL
 * sends an HttpClient to an OAuthCallbackListener. The callback the listener captures is passed to
 * SupabaseAuthService, which must sign in the expected user.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using GameLauncher.Helpers;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Auth;
using Microsoft.AspNetCore.Builder;

namespace GameLauncher.Tests.Jobs;

/// <summary>
/// Tests in one xUnit collection run one after another, which matters because LauncherSettings
/// overrides are process-wide.
/// </summary>
[Collection("Backend")]
public class SignInAndSettingsTests
{
    /// <summary>
    /// Binding to port 0 lets the system pick a free port, which is read and released for the
    /// caller to bind.
    /// </summary>
    internal static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static async Task<(WebApplication App, string Url)> StartBackendAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "GameLauncher.sln"))) root = Path.GetDirectoryName(root)!;
        var url = $"http://127.0.0.1:{FreePort()}";
        var app = Backend.Program.Create(["--urls", url, "--data", Path.Combine(root, "stubs/Backend/data"), "--login"]);
        await app.StartAsync();
        LauncherSettings.SetOverride("BackendUrl", url + "/api/");
        LauncherSettings.SetOverride("ClientId", "local-client-1001");
        LauncherSettings.SetOverride("LauncherId", "1001");
        return (app, url);
    }

    [Fact]
    public async Task OAuth_ProviderRedirectsToCallbackListener_AndTheCodeSignsIn()
    {
        var (backend, url) = await StartBackendAsync();
        await using var _ = backend;
        var listenerUrl = $"http://localhost:{FreePort()}/";
        using var listener = new OAuthCallbackListener(listenerUrl);
        // The token cancels the wait after 30 seconds, so a missing redirect cannot hang the test.
        var callback = listener.WaitForCallbackAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
        // A browser may open a spare connection first and send nothing on it.
        using var spare = new TcpClient();
        await spare.ConnectAsync(IPAddress.Loopback, new Uri(listenerUrl).Port);

        // Stands in for the browser: the authorize URL redirects to the listener with a code.
        using (var browser = new HttpClient())
            await browser.GetAsync($"{url}/auth/v1/authorize?provider=google&redirect_to={Uri.EscapeDataString(listenerUrl)}");
        var auth = new SupabaseAuthService(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        await auth.InitializeAsync(url, "local-anon-key");
        // The ! asserts the listener captured a callback before the token expired.
        var result = await auth.HandleOAuthCallbackAsync((await callback)!);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal("player@example.test", auth.CurrentUser.Email);
    }
}
