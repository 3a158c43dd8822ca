// Stand-in for the OAuth providers behind Supabase sign-in. The backend's /api/auth/oauth/{provider}/authorize
// gives the authorize URL (redirecting to the launcher's callback listener); /auth/v1/authorize signs in the
// account data/auth/oauth.json names for that provider and redirects to redirect_to with a one-time code,
// which POST /auth/v1/token?grant_type=pkce {auth_code} exchanges for a session (Program.cs).
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Backend;

public sealed class OAuth
{
    /// <summary>The launcher's OAuthCallbackListener address.</summary>
    const string LauncherCallback = "http://localhost:54321/";
    readonly ConcurrentDictionary<string, Account> _codes = new();

    public Account? TakeCode(string? code) => code != null && _codes.TryRemove(code, out var u) ? u : null;

    public static OAuth Map(WebApplication app, RouteGroupBuilder api, Store store)
    {
        var o = new OAuth();
        api.MapGet("/auth/oauth/{provider}/authorize", (HttpContext c, string provider) => store.LauncherByKey(c).Manifest == null
            ? Results.Unauthorized()
            : Results.Json(new { authorization_url = $"{c.Request.Scheme}://{c.Request.Host}/auth/v1/authorize?provider={Uri.EscapeDataString(provider)}&redirect_to={Uri.EscapeDataString(LauncherCallback)}" }));
        // Opened by the browser, so no apikey header (as with GoTrue).
        app.MapGet("/auth/v1/authorize", (HttpContext c, string? provider, string? redirect_to) =>
        {
            var email = (string?)store.Json("auth/oauth.json", c)?[provider ?? ""];
            if (email == null || store.FindUser(email) is not { } user)
                return Program.AuthError(400, "validation_failed", $"Unsupported provider: {provider} is not enabled");
            if (!Uri.TryCreate(redirect_to, UriKind.Absolute, out var target))
                return Program.AuthError(400, "validation_failed", "redirect_to is missing");
            string code = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            o._codes[code] = user;
            return Results.Redirect($"{target.GetLeftPart(UriPartial.Path)}?code={code}");
        });
        return o;
    }
}
