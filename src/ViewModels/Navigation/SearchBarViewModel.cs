/*
 * Holds the search bar placeholder text. It is read from the localization table when the field is
 * initialized and read again by RefreshLocalization, which raises a change notification only when
 * the text differs.
 */
using GameLauncher.Localization;
using ReactiveUI;
using System.Reactive;

namespace GameLauncher.ViewModels.Navigation;

public class SearchBarViewModel : ReactiveObject
{
    private string _placeholderText = DesktopLocalization.Get(  DesktopLocalizationID.Desktop_SearchBar_Placeholder);

    public string PlaceholderText
    {
        get => _placeholderText;
        set => this.RaiseAndSetIfChanged(ref _placeholderText, value);
    }

    public void RefreshLocalization()
    {
        PlaceholderText = DesktopLocalization.Get(  DesktopLocalizationID.Desktop_SearchBar_Placeholder);
    }
}
