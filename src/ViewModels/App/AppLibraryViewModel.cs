using ReactiveUI;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel for the library menu item in the header.
    /// Shows locally-stored games.
    /// </summary>
    public class AppLibraryViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// This starts empty so the toggle button shows no text until an environment or category is
        /// known.
        /// </summary>
        private string _currentCategory = "";
        /// <summary>
        /// The count is set from outside and is not derived from any collection here.
        /// </summary>
        private int _gameCount;

        /// <summary>
        /// Name of the current environment/category shown in the toggle button
        /// </summary>
        public string CurrentCategory
        {
            get => _currentCategory;
            set => this.RaiseAndSetIfChanged(ref _currentCategory, value);
        }

        /// <summary>
        /// Number of locally-stored games
        /// </summary>
        public int GameCount
        {
            get => _gameCount;
            set => this.RaiseAndSetIfChanged(ref _gameCount, value);
        }
    }
}
