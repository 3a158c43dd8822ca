namespace GameLauncher.Services.UI
{
    /// <summary>
    /// Service for managing version and region display in the main window footer
    /// </summary>
    public interface IVersionDisplayService
    {
        /// <summary>
        /// Version and region shown in the footer.
        /// </summary>
        string CurrentAppVersion { get; }
        string CurrentRegion { get; }
        /// <summary>
        /// The version is read from a file inside the given game directory.
        /// </summary>
        string GetGameVersionFromFile(string gameDirectory);
        void UpdateRegionVersionDisplay(string gameDirectory);
        void SetCurrentRegion(string region);
    }
}
