/*
 * Holds Modio settings, off by default: an API key string, a numeric GameId that starts at 0, an
 * embed hub URL, extra domains in one string, an install folder name defaulting to "Mods" and
 * navigation styling.
 */
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel;

public class AppModioSettings
{
    public bool Enabled { get; set; }

    [MaxLength(64)] public string ApiKey     { get; set; } = "";

    public long   GameId     { get; set; }

    [MaxLength(512)] public string EmbedHubUrl { get; set; } = "";

    [MaxLength(1000)] public string ExtraAllowedDomains { get; set; } = "";

    [MaxLength(64)] public string InstallFolderName { get; set; } = "Mods";

    [MaxLength(20)] public string NavigationColor   { get; set; } = "Default";
    public bool   NavigationShowIcon { get; set; } = true;

    public bool NavigationIconOnly { get; set; }
}
