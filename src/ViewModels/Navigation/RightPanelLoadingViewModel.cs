/*
 * Holds one visibility flag for a right-panel loading view. The flag starts true and notifies
 * bindings through RaiseAndSetIfChanged when it changes.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.Navigation
{
    public class RightPanelLoadingViewModel : ReactiveObject
    {
        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public RightPanelLoadingViewModel()
        {
        }
    }
}
