/*
 * Tests SupabaseAuthService sign-in and session restore against LoopbackBackend. Each service is
 * initialised with the listener's BaseUrl and given its own fresh temp path as the session cache.
 * The route answers the allow-list check, the password token grant and the user lookup, and gives
 * 404 to everything else.
 */
using GameLauncher.Services.Auth;

namespace GameLauncher.Tests.Services;

[Collection("Backend")]
public class SupabaseAuthServiceTests
{
    /// <summary>
    /// The user record the route returns from both the token grant and /auth/v1/user; its id is
    /// u-1.
    /// </summary>
    private const string UserJson = "{\"id\":\"u-1\",\"email\":\"ada@example.test\",\"user_metadata\":{\"full_name\":\"Ada\"}}";

    private static (int, string) Route(string method, string path, string body) => path switch
    {
        _ when path.EndsWith("/managed-access/check-email") => (200, "{\"isSuccess\":true,\"result\":{\"isWhitelisted\":true}}"),
        _ when path.StartsWith("/auth/v1/token?grant_type=password") => body.Contains("\"right-pass\"")
            ? (200, "{\"access_token\":\"tok-1\",\"refresh_token\":\"ref-1\",\"expires_in\":3600,\"user\":" + UserJson + "}")
            : (400, "{\"error_code\":\"invalid_credentials\",\"msg\":\"Invalid login credentials\"}"),
        "/auth/v1/user" => (200, UserJson),
        _ => (404, "{}")
    };

    [Fact]
    public async Task SignIn_WithRightPassword_GivesSessionAndCachesIt()
    {
        using var backend = new LoopbackBackend(Route);
        var cache = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        var auth = new SupabaseAuthService(cache);
        await auth.InitializeAsync(backend.BaseUrl, "anon");

        var result = await auth.SignInWithEmailAsync("ada@example.test", "right-pass");

        Assert.True(result.IsSuccess);
        Assert.Equal("u-1", auth.CurrentUser.Id);
        Assert.Equal("tok-1", auth.CurrentSession.AccessToken);
        // A successful sign-in must write the session to the cache path.
        Assert.True(File.Exists(cache));
    }

    [Fact]
    public async Task SignIn_WithWrongPassword_FailsWithServerMessage()
    {
        using var backend = new LoopbackBackend(Route);
        var auth = new SupabaseAuthService(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        await auth.InitializeAsync(backend.BaseUrl, "anon");

        var result = await auth.SignInWithEmailAsync("ada@example.test", "wrong");

        Assert.False(result.IsSuccess);
        Assert.Equal("Invalid login credentials", result.ErrorMessage);
        Assert.False(auth.IsAuthenticated);
    }

    [Fact]
    public async Task RestoreSession_FromCache_ValidatesTokenWithServer()
    {
        using var backend = new LoopbackBackend(Route);
        var cache = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        var first = new SupabaseAuthService(cache);
        await first.InitializeAsync(backend.BaseUrl, "anon");
        await first.SignInWithEmailAsync("ada@example.test", "right-pass");

        // The second instance shares only the cache path with the first. Restoring must read the
        // cached session and check it with the server, as the Requests assert below confirms for
        // /auth/v1/user with the cached token.
        var next = new SupabaseAuthService(cache);
        await next.InitializeAsync(backend.BaseUrl, "anon");
        Assert.True(await next.RestoreSessionAsync());

        Assert.Equal("ada@example.test", next.CurrentUser.Email);
        Assert.Contains(backend.Requests, r => r.Path == "/auth/v1/user" && r.Auth == "Bearer tok-1");
    }
}
