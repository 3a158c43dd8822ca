/*
 * Exposes one bindable label for the library view, initialized from the desktop localization table
 * when the instance is created.
 */
using GameLauncher.Localization;
using ReactiveUI;

namespace GameLauncher.ViewModels.UI
{
    public class LibraryViewModel : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// Assigning a different string raises a change notification, while assigning an equal one
        /// does nothing.
        /// </summary>
        public string LibraryText
        {
            get => field;
            set { _ = this.RaiseAndSetIfChanged(ref field, value); }
        } = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Library_Library);

        public LibraryViewModel() {  }
    }
}
