namespace GameLauncher.ViewModels.Windows
{
    /// <summary>
    /// Represents the different states of the uninstall dialog
    /// </summary>
    public enum UninstallState
    {
        /// <summary>Confirmation state showing uninstall prompt</summary>
        Confirmation,
        /// <summary>Uninstallation is in progress</summary>
        Uninstalling,
        /// <summary>Uninstallation completed successfully</summary>
        Success,
        /// <summary>Uninstallation failed with error</summary>
        Error
    }
}
