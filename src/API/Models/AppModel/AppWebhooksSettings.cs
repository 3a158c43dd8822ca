/*
 * Holds a webhook switch, off by default, and an empty SecretKey string.
 */
namespace GameLauncher.API.Models.AppModel;

public class AppWebhooksSettings
{
    public bool   IsEnabled { get; set; }
    public string SecretKey { get; set; } = "";
}
