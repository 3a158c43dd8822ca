using ReactiveUI;

namespace GameLauncher.ViewModels.App
{
    /// <summary>
    /// ViewModel containing information about an available icon
    /// </summary>
    public class AppIconViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// This starts empty rather than null, so bindings on a new instance get a non-null string.
        /// </summary>
        private string _iconUrl = "";
        /// <summary>
        /// Nothing here enforces that only one icon is selected. The owner of the list must clear
        /// the other items when selecting one.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Icon URL for the image
        /// </summary>
        public string IconUrl
        {
            get => _iconUrl;
            set => this.RaiseAndSetIfChanged(ref _iconUrl, value);
        }

        /// <summary>
        /// Whether this icon is currently selected
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }
    }
}
