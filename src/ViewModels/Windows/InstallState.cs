namespace GameLauncher.ViewModels.Windows
{
    /// <summary>
    /// Represents the different states of the pre-installation dialog
    /// </summary>
    public enum InstallState
    {
        /// <summary>Dialog is loading build information</summary>
        Loading,
        /// <summary>Dialog is ready to start installation</summary>
        Ready,
        /// <summary>Error occurred while loading build information</summary>
        Error,
        /// <summary>No builds are available for installation</summary>
        NoBuild
    }
}
