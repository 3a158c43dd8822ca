/*
 * Carries one add-on as the backend's JSON describes it. The JsonPropertyName attributes fix the
 * camelCase keys, so renaming a C# property does not change the wire name. Title defaults to empty
 * and Environments to an empty list, so a response that omits them still yields non-null values,
 * while the other text fields stay null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GameLauncher.Models.Dlc
{
    /// <summary>
    /// One add-on as the backend lists it for an app, with its per-environment builds.
    /// </summary>
    public class DlcDto
    {
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("slug")] public string? Slug { get; set; }
        [JsonPropertyName("version")] public string? Version { get; set; }
        [JsonPropertyName("description")] public string? Description { get; set; }
        [JsonPropertyName("imageUrl")] public string? ImageUrl { get; set; }
        [JsonPropertyName("interactionUrl")] public string? InteractionUrl { get; set; }
        [JsonPropertyName("subfolderPath")] public string? SubfolderPath { get; set; }
        [JsonPropertyName("installMode")] public DlcInstallMode InstallMode { get; set; }
        [JsonPropertyName("isPaid")] public bool IsPaid { get; set; }
        [JsonPropertyName("environments")] public List<DlcEnvironmentDto> Environments { get; set; } = new();
    }
}
