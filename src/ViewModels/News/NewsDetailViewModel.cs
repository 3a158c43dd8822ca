using ReactiveUI;
using System.Reactive;

namespace GameLauncher.ViewModels.News
{
    /// <summary>
    /// View model for the news detail panel displayed in the sidebar
    /// </summary>
    public class NewsDetailViewModel : ReactiveObject
    {
        /// <summary>
        /// Starts hidden with an empty title, so the panel shows nothing until a caller sets both.
        /// </summary>
        private bool _isVisible;
        private string _newsTitle = string.Empty;

        /// <summary>
        /// Controls visibility of the NewsDetail panel
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        /// <summary>
        /// Title of the currently displayed news article
        /// </summary>
        public string NewsTitle
        {
            // Defaults to an empty string rather than null, so bindings never receive null unless
            // a caller assigns it.
            get => _newsTitle;
            set => this.RaiseAndSetIfChanged(ref _newsTitle, value);
        }
    }
}
