/*
 * Contract for reading the user's profile and for checking or changing the username.
 */
namespace GameLauncher.Services.Auth;

public interface IUserProfileService
{
    Task<UserProfileResponse?> GetProfileAsync();
    Task<UsernameOperationResult> UpdateUsernameAsync(string newUsername);
    Task<UsernameAvailabilityResponse?> CheckUsernameAvailabilityAsync(string username);
}
