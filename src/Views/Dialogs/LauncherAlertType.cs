namespace GameLauncher.Views.Dialogs
{
    /// <summary>
    /// Types of launcher alerts available to the user
    /// </summary>
    public enum LauncherAlertType
    {
        /// <summary>General alert for errors</summary>
        Alert,
         /// <summary>Maintenance alert for server/update issues</summary>
        Maintenance,
        /// <summary>Informational alert for general messages</summary>
        Info,
      
    }
}
