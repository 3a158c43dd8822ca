/*
 * Plain int constants for app-level analytics events, covering download, install, update, repair,
 * DLC, environment, launch parameters and cloud saves.
 */
namespace GameLauncher.Models.Analytics;

/// <summary>
/// App-level event types.
/// </summary>
public static class AppEventType
{
    /// <summary>
    /// Numbering starts at 1, so 0 is not a defined app event here.
    /// </summary>
    public const int DownloadStarted     = 1;
    public const int DownloadCompleted   = 2;
    public const int InstallCompleted    = 3;
    public const int FirstLaunch         = 4;
    public const int Uninstall           = 5;
    public const int UpdateCompleted     = 6;
    public const int RepairCompleted     = 7;
    public const int LocateInstall       = 8;
    public const int DlcInstallCompleted = 9;
    public const int DlcUninstall        = 10;
    public const int DlcUpdateCompleted  = 11;
    public const int EnvironmentUnlocked = 12;
    public const int AppParamsUsed       = 13;
    public const int AppSelectedTime     = 14;

    // Cloud saves
    public const int CloudSaveDownloadCompleted       = 15;
    /// <summary>
    /// The cloud-save codes continue the same sequence (15 to 23), so every value in this class
    /// stays unique.
    /// </summary>
    public const int CloudSaveDownloadFailed          = 16;
    public const int CloudSaveUploadCompleted         = 17;
    public const int CloudSaveUploadFailed            = 18;
    public const int CloudSaveConflictShown           = 19;
    public const int CloudSaveConflictResolvedLocal   = 20;
    public const int CloudSaveConflictResolvedCloud   = 21;
    public const int CloudSaveRestored                = 22;
    public const int CloudSaveQuotaExceeded           = 23;
}
