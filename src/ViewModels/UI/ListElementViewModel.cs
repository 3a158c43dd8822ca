/*
 * Tracks whether one list item is selected, notifying bound views only when the flag actually
 * changes.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{

    public class ListElementViewModel : ReactiveUI.ReactiveObject
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _ = this.RaiseAndSetIfChanged(ref _isSelected, value); }
        }
    }
}
