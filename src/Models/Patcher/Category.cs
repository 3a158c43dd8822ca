namespace GameLauncher.Models.Patcher
{
    /// <summary>
    /// Game library categories (the list on the left of the library view).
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
}
