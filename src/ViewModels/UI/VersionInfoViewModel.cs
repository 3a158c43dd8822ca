/*
 * Exposes a single bindable build-identifier string, empty until set, that raises change
 * notifications through ReactiveUI when assigned a different value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using GameLauncher.Models.Downloads;
using ReactiveUI;
using Newtonsoft.Json;
using GameLauncher.Localization;
using Avalonia.Media;
using GameLauncher.Views;

namespace GameLauncher.ViewModels.UI;

public class VersionInfoViewModel : ReactiveObject
{
    private string _BuildIdText = "";
    public string BuildIdText
    {
        get => _BuildIdText;
        set => this.RaiseAndSetIfChanged(ref _BuildIdText, value);
    }

}
