using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel;

/// <summary>
/// Cloud-save location for one platform. It is off until Enabled is set.
/// </summary>
public class AppCloudSavePlatformPathSettings
{
    public bool Enabled { get; set; }

    [MaxLength(32)] public string BaseLocation { get; set; } = "";
    [MaxLength(512)] public string RelativePath { get; set; } = "";
    [MaxLength(1000)] public string IncludeGlobs { get; set; } = "**/*";
    [MaxLength(1000)] public string ExcludeGlobs { get; set; } = "";
}
