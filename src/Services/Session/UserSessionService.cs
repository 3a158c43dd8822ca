using System;
using GameLauncher.Services.Auth;

namespace GameLauncher.Services.Session
{
    /// <summary>
    /// In-memory holder of who is signed in for this run. The tokens themselves are cached by
    /// SupabaseAuthService; the guest id is kept by GuestIdManager.
    /// </summary>
    public class UserSessionService : IUserSessionService
    {
        private readonly object _lock = new();

        public bool IsAuthenticated { get; private set; }
        public bool IsGuest { get; private set; } = true;
        public SupabaseUser? CurrentUser { get; private set; }
        public SupabaseSession? CurrentSession { get; private set; }

        public event EventHandler<UserSessionChangedEventArgs>? SessionChanged;

        public void SetSession(SupabaseUser user, SupabaseSession session)
        {
            // A missing user or token cannot stand for a signed-in player.
            if (user == null || session == null || string.IsNullOrEmpty(session.AccessToken))
            {
                ClearSession();
                return;
            }

            lock (_lock)
            {
                CurrentUser = user;
                CurrentSession = session;
                IsAuthenticated = true;
                IsGuest = false;
            }
            Raise();
        }

        public void SetGuestSession()
        {
            lock (_lock)
            {
                CurrentUser = null;
                CurrentSession = null;
                IsAuthenticated = false;
                IsGuest = true;
            }
            Raise();
        }

        public void ClearSession() => SetGuestSession();

        private void Raise()
        {
            GameLauncher.App.LogErrorToFile($"[UserSession] Changed: authenticated={IsAuthenticated}, guest={IsGuest}");
            SessionChanged?.Invoke(this, new UserSessionChangedEventArgs { IsAuthenticated = IsAuthenticated, IsGuest = IsGuest, User = CurrentUser });
        }
    }

    /// <summary>
    /// Raised by IUserSessionService whenever the session changes.
    /// </summary>
    public class UserSessionChangedEventArgs : EventArgs
    {
        public bool IsAuthenticated { get; init; }
        public bool IsGuest { get; init; }
        public SupabaseUser? User { get; init; }
    }
}
