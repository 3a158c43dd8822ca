/*
 * Contract for a Supabase authentication client, set up with a project URL and anon key through
 * InitializeAsync and reported by IsInitialized. It covers sign-in by email, as a guest, by magic
 * link and by OAuth, plus sign-up, session refresh and password recovery. It holds the current
 * user and session and can save, restore, offline-restore or clear a cached session. It also
 * checks an email whitelist and raises AuthStateChanged with a result.
 */
namespace GameLauncher.Services.Auth;

public interface ISupabaseAuthService
{
    Task InitializeAsync(string supabaseUrl, string supabaseAnonKey);
    bool IsInitialized { get; }

    SupabaseUser CurrentUser { get; }
    SupabaseSession CurrentSession { get; }
    bool IsAuthenticated { get; }

    Task<SupabaseAuthResult> SignInWithEmailAsync(string email, string password);

    Task<SupabaseAuthResult> SignInAsGuestAsync();

    Task<SupabaseAuthResult> SignUpWithEmailAsync(string email, string password);

    Task<bool> SignInWithMagicLinkAsync(string email);

    /// <summary>
    /// OAuth is two steps: this call yields a sign-in URL, and HandleOAuthCallbackAsync later takes
    /// the callback URL to finish the sign-in.
    /// </summary>
    Task<string> GetOAuthSignInUrlAsync(SupabaseOAuthProvider provider);

    Task<SupabaseAuthResult> HandleOAuthCallbackAsync(string callbackUrl);

    Task<SupabaseAuthResult> RefreshSessionAsync();

    Task SignOutAsync();

    Task<SupabaseAuthResult> SendPasswordResetEmailAsync(string email, string? redirectUrl = null);
    Task<bool> SetRecoverySessionAsync(string accessToken, string? refreshToken = null, int expiresIn = 3600);
    Task<bool> UpdatePasswordAsync(string newPassword);
    Task<SupabaseAuthResult> VerifyRecoveryOtpAsync(string email, string otpCode);

    Task<bool> RestoreSessionAsync();

    Task<SupabaseAuthResult> RestoreSessionWithResultAsync();

    Task<SupabaseAuthResult> RestoreOfflineSessionAsync();

    Task<bool> HasCachedSessionAsync();

    Task SaveSessionAsync();

    Task ClearSessionAsync();

    Task<(bool isWhitelisted, string message)> IsEmailWhitelistedAsync(string email);

    event EventHandler<SupabaseAuthResult> AuthStateChanged;
}
