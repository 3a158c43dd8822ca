namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// Identifies the user identity authority configured for an application.
/// </summary>
public enum AuthProviderType
{
    /// <summary>
    /// Use the platform-managed Supabase authentication and profile environment.
    /// </summary>
    Supabase = 0,

    /// <summary>
    /// Use an application-managed external user database and authentication service.
    /// </summary>
    CustomAuth = 1
}
