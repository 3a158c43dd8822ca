namespace GameLauncher.Views.Dialogs
{
    /// <summary>
    /// Types of launcher confirmation dialogs available to the user
    /// </summary>
    public enum LauncherConfirmType
    {
        /// <summary>Question dialog for general confirmations</summary>
        Question,
        /// <summary>Warning dialog for potentially destructive actions</summary>
        Warning,
        /// <summary>Critical dialog for actions that may cause data loss</summary>
        Critical
    }
}
