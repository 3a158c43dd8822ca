/*
 * Holds a root name defaulting to "AppName" and a list of location strings that starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel;

public class AppAdvancedSettings
{
    public string       RootName                   { get; set; } = "AppName";
    public List<string> PossiblePreviousInstallLocations { get; set; } = new();
}
