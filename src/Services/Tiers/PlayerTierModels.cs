using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GameLauncher.Services.Tiers
{
    /// <summary>A tier the signed-in player holds.</summary>
    public class PlayerTierDto
    {
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("priority")] public int Priority { get; set; }
    }

    /// <summary>Per-environment verdict of the backend for this player.</summary>
    public class PlayerEnvironmentOverlayDto
    {
        [JsonPropertyName("environmentId")] public long EnvironmentId { get; set; }
        [JsonPropertyName("isTierLocked")] public bool IsTierLocked { get; set; }
        [JsonPropertyName("requiredTierNames")] public List<string>? RequiredTierNames { get; set; }
        [JsonPropertyName("tierLockReason")] public string? TierLockReason { get; set; }
    }
}
