/*
 * Describes per-platform launch settings: AppPlatformsSettings holds one AppPlatformConfiguration
 * for each of Windows, Linux and Mac, each created at construction with every flag false. A
 * configuration holds an external link with button and status text, link-only and maintenance
 * flags, and two parallel executable setups, primary and secondary, each with name, extension,
 * display names, arguments, per-instance overrides and a run limit.
 */
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel;

public class AppPlatformsSettings
{
    public AppPlatformConfiguration Windows { get; set; } = new();
    public AppPlatformConfiguration Linux   { get; set; } = new();
    public AppPlatformConfiguration Mac     { get; set; } = new();
}

public class AppPlatformConfiguration
{
    public bool IsEnabled { get; set; }

    [MaxLength(300)] public string LinkUrl        { get; set; } = "";
    [MaxLength(50)]  public string LinkButtonText { get; set; } = "Open";
    [MaxLength(200)] public string LinkStatusText { get; set; } = "";
    public bool IsLinkOnly        { get; set; }
    public bool MaintenanceMode   { get; set; }

    [MaxLength(100)] public string ExecutableName      { get; set; } = "";
    [MaxLength(10)]  public string ExecutableExtension { get; set; } = "";

    public bool EnableCustomLaunchArguments { get; set; }
    public bool EnableMultipleExecutions    { get; set; }

    [MaxLength(100)] public string DisplayName       { get; set; } = "";
    [MaxLength(10)]  public string AbbreviatedName   { get; set; } = "";

    [MaxLength(300)] public string LaunchArguments   { get; set; } = "";

    /// <summary>
    /// A plain int with no Range attribute, so validation does not bound it; the secondary limit
    /// likewise defaults to 5.
    /// </summary>
    public int    MaxSimultaneousExecutions { get; set; } = 5;

    /// <summary>
    /// Allows 5000 characters against 300 for LaunchArguments.
    /// </summary>
    [MaxLength(5000)] public string InstanceArgumentOverrides { get; set; } = "";

    public bool EnableSecondaryExecutable    { get; set; }
    public bool AllowSimultaneousExecution   { get; set; }
    /// <summary>
    /// Has no initializer, so it starts at the enum's zero value.
    /// </summary>
    public SecondaryExecutableDisplayMode SecondaryExecutableDisplayMode { get; set; }

    [MaxLength(100)] public string SecondaryExecutableName      { get; set; } = "";
    [MaxLength(10)]  public string SecondaryExecutableExtension { get; set; } = "";
    [MaxLength(100)] public string SecondaryDisplayName          { get; set; } = "";
    [MaxLength(10)]  public string SecondaryAbbreviatedName      { get; set; } = "";
    [MaxLength(300)] public string SecondaryLaunchArguments      { get; set; } = "";
    public int       SecondaryMaxSimultaneousExecutions            { get; set; } = 5;
    public bool EnableSecondaryLaunchArguments    { get; set; }
    public bool EnableSecondaryMultipleExecutions { get; set; }
    [MaxLength(5000)] public string SecondaryInstanceArgumentOverrides { get; set; } = "";
}
