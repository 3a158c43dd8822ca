/*
 * One webhook record: a key Id, owning AppId, a URL capped at 300 characters, an off-by-default
 * flag and an event type.
 */
using System.ComponentModel.DataAnnotations;

namespace GameLauncher.API.Models.AppModel
{
    public class AppWebhook
    {
        [Key]
        public long Id { get; set; }

        [Required] public long AppId { get; set; }

        [Required]
        [MaxLength(300)]
        public string WebhookUrl { get; set; } = "";

        public bool IsEnabled { get; set; } = false;

        public AppWebHookType EventType { get; set; }
    }
}
