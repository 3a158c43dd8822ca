using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GameLauncher.Services.Auth
{
    /// <summary>
    /// The signed-in player as GoTrue reports it, plus the launcher profile fields the account tab shows.
    /// </summary>
    public class SupabaseUser
    {
        public string Id { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? DisplayName { get; set; }
        public string? AvatarUrl { get; set; }
        public string? Provider { get; set; }
        public List<string>? Providers { get; set; }
        public bool EmailConfirmed { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public string? CustomUsername { get; set; }
        public bool CanChangeUsername { get; set; } = true;
        public int DaysUntilUsernameChange { get; set; }
    }

    /// <summary>
    /// Tokens of a GoTrue session. ExpiresAt is absolute (UTC).
    /// </summary>
    public class SupabaseSession
    {
        public string AccessToken { get; set; } = string.Empty;
        public string? RefreshToken { get; set; }
        public string TokenType { get; set; } = "bearer";
        public DateTimeOffset ExpiresAt { get; set; }

        [JsonIgnore]
        public bool IsExpired => DateTimeOffset.UtcNow >= ExpiresAt.AddSeconds(-60);
    }

    public class SupabaseAuthResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public SupabaseUser? User { get; set; }
        public SupabaseSession? Session { get; set; }
        public bool IsBanned { get; set; }
        public bool IsManagedAccessDenied { get; set; }
        public bool UserAlreadyExists { get; set; }
        public bool RequiresEmailConfirmation { get; set; }

        public static SupabaseAuthResult Success(SupabaseUser? user, SupabaseSession? session) =>
            new() { IsSuccess = true, User = user, Session = session };

        public static SupabaseAuthResult Failure(string? message) => new() { IsSuccess = false, ErrorMessage = message };
    }

    /// <summary>Backend envelope used by the profile endpoints.</summary>
    public class ApiResponse<T>
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public T? Result { get; set; }
        public string[]? ErrorMessages { get; set; }
    }

    public class UserProfileResponse
    {
        public string? CustomUsername { get; set; }
        public bool CanChangeUsername { get; set; }
        public int DaysUntilUsernameChange { get; set; }
        public DateTimeOffset? NextChangeAllowedAt { get; set; }
    }

    public class UsernameAvailabilityResponse
    {
        public string? Username { get; set; }
        public bool IsAvailable { get; set; }
        public string? Message { get; set; }
    }

    public class UpdateUsernameResponse
    {
        public string? CustomUsername { get; set; }
        public DateTimeOffset? NextChangeAllowedAt { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
