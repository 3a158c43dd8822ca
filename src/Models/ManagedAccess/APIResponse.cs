/*
 * System.Text.Json shapes for the managed-access API: a generic envelope with success flag, status
 * code, typed result and error list, plus the request and response bodies of the email whitelist
 * check.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GameLauncher.Models.ManagedAccess
{
    // Generic API Response wrapper
    public class APIResponse<T>
    {
        [JsonPropertyName("isSuccess")]
        public bool IsSuccess { get; set; }

        [JsonPropertyName("statusCode")]
        public int StatusCode { get; set; }

        [JsonPropertyName("result")]
        public T? Result { get; set; }

        /// <summary>
        /// Starts empty, so a payload without errorMessages still gives a list to iterate.
        /// </summary>
        [JsonPropertyName("errorMessages")]
        public List<string> ErrorMessages { get; set; } = new();
    }

    // Email whitelist check request/response
    public class CheckEmailWhitelistRequest
    {
        [JsonPropertyName("email")]
        public required string Email { get; set; }
    }

    public class CheckEmailWhitelistResponse
    {
        [JsonPropertyName("email")]
        public string Email { get; set; } = string.Empty;

        [JsonPropertyName("isWhitelisted")]
        public bool IsWhitelisted { get; set; }

        [JsonPropertyName("note")]
        public string? Note { get; set; }
    }
}
