/*
 * Generic response envelope mapping the JSON fields statusCode, isSuccess, result and
 * errorMessages onto typed properties.
 */
namespace GameLauncher.Models.Patcher.Manifest;

using Newtonsoft.Json;

public class APIResponse<T>
{
    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }

    [JsonProperty("isSuccess")]
    public bool IsSuccess { get; set; }

    [JsonProperty("result")]
    public T? Result { get; set; }

    [JsonProperty("errorMessages")]
    public List<string> ErrorMessages { get; set; } = [];
}
