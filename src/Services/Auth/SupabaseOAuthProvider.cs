/*
 * OAuth providers that can be passed when asking for a sign-in URL.
 */
namespace GameLauncher.Services.Auth;

public enum SupabaseOAuthProvider
{
    Google,
    Facebook,
    Apple,
    Discord,
    Twitch,
    GitHub,
    Twitter,
    Spotify,
    Slack
}
