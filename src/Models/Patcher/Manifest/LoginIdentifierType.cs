namespace GameLauncher.Models.Patcher.Manifest;

/// <summary>
/// Identifies which login identifier should be used by the launcher UI.
/// </summary>
public enum LoginIdentifierType
{
    /// <summary>
    /// Use an email address as the login identifier.
    /// </summary>
    Email = 0,

    /// <summary>
    /// Use a profile username as the login identifier.
    /// </summary>
    Username = 1
}
