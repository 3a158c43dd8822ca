namespace GameLauncher.Models.Patcher;

/// <summary>
/// Game library filters.
/// </summary>
public enum Category
{
    All,
    FreeToPlay,
    Multiplayer,
    MacOS,
    Mobile,
    Installed,
    Favorites
}
