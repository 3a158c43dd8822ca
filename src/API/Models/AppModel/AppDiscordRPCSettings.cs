/*
 * Holds party options, off by default: a join button's label and URL, an ID format string and a
 * maximum party size defaulting to 4.
 */
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel;

public class AppDiscordRPCSettings
{
    public bool EnableParty        { get; set; }

    [MaxLength(32)]  public string ButtonLabel   { get; set; } = "Join Game";
    [MaxLength(512)] public string ButtonUrl     { get; set; } = "";
    [MaxLength(128)] public string PartyIdFormat { get; set; } = "";

    public int PartyMaxSize { get; set; } = 4;
}
