/*
 * Plain property bags sent as request bodies: one for an app event, one for a launcher event, and
 * two snapshots, one of launcher settings and one of the machine's hardware. Nothing here
 * validates or computes; the sender fills every field. Each shape has both UserId and GuestId as
 * nullable strings, so either identity can be sent while the other stays null.
 */
namespace GameLauncher.Models.Analytics;

// Request bodies the analytics service posts to the backend (System.Text.Json, camelCase by default).

public class TrackAppEventDto
{
    /// <summary>
    /// EventType is a plain int, so any event kind goes over the wire as a number rather than a
    /// name.
    /// </summary>
    public int EventType { get; set; }
    public string? UserId { get; set; }
    public string? GuestId { get; set; }
    public string? SessionId { get; set; }
    public long? AppBuildId { get; set; }
    public string? AppVersion { get; set; }
    /// <summary>
    /// The From fields sit beside AppBuildId and AppVersion so one event can name two builds of the
    /// app.
    /// </summary>
    public long? FromAppBuildId { get; set; }
    public string? FromAppVersion { get; set; }
    public string? Os { get; set; }
    /// <summary>
    /// LauncherBuildId is not nullable, so it is always written, and it is zero when the sender
    /// never set it.
    /// </summary>
    public long LauncherBuildId { get; set; }
    public long? EntityId { get; set; }
    public string? Detail { get; set; }
    public int? DurationSeconds { get; set; }
}

public class TrackLauncherEventDto
{
    public int EventType { get; set; }
    public string? UserId { get; set; }
    public string? GuestId { get; set; }
    public string? SessionId { get; set; }
    public long FromLauncherBuildId { get; set; }
    public long LauncherBuildId { get; set; }
    public string? Os { get; set; }
}

public class LauncherSettingsSnapshotDto
{
    public string? UserId { get; set; }
    public string? GuestId { get; set; }
    public long LauncherBuildId { get; set; }
    public string? Language { get; set; }
    public string? Resolution { get; set; }
    public string? OnAppLaunchAction { get; set; }
    public bool UseDefaultInstallLocation { get; set; }
    public int MaxDownloadSpeedMBps { get; set; }
    public bool AutoLogin { get; set; }
}

public class HardwareSnapshotDto
{
    /// <summary>
    /// The hardware fields are nullable, so a value that was never filled in stays null instead of
    /// turning into a zero that looks like a real reading.
    /// </summary>
    public string? UserId { get; set; }
    public string? GuestId { get; set; }
    public long LauncherBuildId { get; set; }
    public string? OsName { get; set; }
    public string? OsVersion { get; set; }
    public int? OsBuild { get; set; }
    public string? OsDisplayVersion { get; set; }
    public string? OsArchitecture { get; set; }
    public string? OsLocale { get; set; }
    public string? CpuModel { get; set; }
    public string? CpuVendor { get; set; }
    public int? CpuPhysicalCores { get; set; }
    public int? CpuLogicalCores { get; set; }
    public int? CpuMhz { get; set; }
    public long? RamTotalMb { get; set; }
    public string? GpuName { get; set; }
    public string? GpuVendor { get; set; }
    public long? GpuVramMb { get; set; }
    public string? GpuDriverVersion { get; set; }
    public string? ScreenResolution { get; set; }
    public int? ScreenCount { get; set; }
    public int? DpiScalingPercent { get; set; }
    public double? DriveTotalGb { get; set; }
    public double? DriveFreeGb { get; set; }
    public string? DriveType { get; set; }
}
