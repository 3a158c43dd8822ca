/*
 * Groups three service on/off flags with nested Discord RPC and Modio settings, each nested object
 * built with its defaults at construction.
 */
namespace GameLauncher.API.Models.AppModel;

public class AppIntegrationsSettings
{
    public bool DiscordEnabled { get; set; }
    public bool SlackEnabled  { get; set; }
    public bool GitHubEnabled { get; set; }

    public AppDiscordRPCSettings DiscordRPC { get; set; } = new AppDiscordRPCSettings();
    public AppModioSettings      Modio      { get; set; } = new AppModioSettings();
}
