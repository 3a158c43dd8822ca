/*
 * Bindable text and icon string for one drop-down menu entry. Both start empty rather than null
 * and raise change notifications when set.
 */
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{
    public class DropDownMenuItemViewModel : ReactiveObject
    {
        private string _text = string.Empty;
        public string Text
        {
            get => _text;
            set => this.RaiseAndSetIfChanged(ref _text, value);
        }

        private string _icon = string.Empty;
        public string Icon
        {
            get => _icon;
            set => this.RaiseAndSetIfChanged(ref _icon, value);
        }
    }
}
