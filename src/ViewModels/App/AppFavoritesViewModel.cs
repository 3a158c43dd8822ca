using GameLauncher.Services.App;
using ReactiveUI;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel for the favorites menu item in the header.
    /// Shows the count of locally-stored favorite games.
    /// </summary>
    public class AppFavoritesViewModel : ReactiveObject
    {
        /// <summary>
        /// The count and HasFavorites are independent fields and nothing here keeps them in sync.
        /// Whoever sets FavoriteGamesCount must also set HasFavorites to count &gt; 0.
        /// </summary>
        private int _favoriteGamesCount;
        private bool _hasFavorites;

        /// <summary>
        /// Number of favorite games currently stored
        /// </summary>
        public int FavoriteGamesCount
        {
            get => _favoriteGamesCount;
            set => this.RaiseAndSetIfChanged(ref _favoriteGamesCount, value);
        }

        /// <summary>
        /// Whether the user has any favorite games
        /// </summary>
        public bool HasFavorites
        {
            get => _hasFavorites;
            set => this.RaiseAndSetIfChanged(ref _hasFavorites, value);
        }
    }
}
