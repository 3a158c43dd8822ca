using System;
using GameLauncher.Services.Auth;

namespace GameLauncher.Services.Session
{
    /// <summary>
    /// Service that tracks the current user's authentication state for the current session.
    /// </summary>
    public interface IUserSessionService
    {
        /// <summary>
        /// True when a real authenticated user is signed in.
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// True when no user is signed in (guest / anonymous session).
        /// </summary>
        bool IsGuest { get; }

        /// <summary>
        /// The currently signed-in user profile, or null when not authenticated.
        /// </summary>
        SupabaseUser? CurrentUser { get; }

        /// <summary>
        /// The current Supabase session, or null when not signed in.
        /// </summary>
        SupabaseSession? CurrentSession { get; }

        /// <summary>
        /// Raised whenever the session state changes.
        /// </summary>
        event EventHandler<UserSessionChangedEventArgs>? SessionChanged;

        /// <summary>
        /// Sets an authenticated session.
        /// </summary>
        void SetSession(SupabaseUser user, SupabaseSession session);

        /// <summary>
        /// Clears the session and marks the session as a guest session.
        /// </summary>
        void SetGuestSession();

        /// <summary>
        /// Fully resets the session state.
        /// </summary>
        void ClearSession();
    }
}
