namespace GameLauncher.Services.Auth;

public interface IPlayerAuthService
{
    /// <summary>
    /// These reflect the signed-in player and are only useful while IsAuthenticated is true.
    /// </summary>
    SupabaseUser         CurrentUser    { get; }
    SupabaseSession      CurrentSession { get; }
    bool                 IsAuthenticated { get; }

    Task<SupabaseAuthResult> SignInWithIdentifierAsync(string identifier, string password);
    Task                     SignOutAsync();
    Task                     ClearSessionAsync();

    Task<bool> HasCachedSessionAsync();

    /// <summary>Rehidrata a sessão apenas com o cache local, evitando revalidação de rede.</summary>
    Task<SupabaseAuthResult> RestoreOfflineSessionAsync();
}
