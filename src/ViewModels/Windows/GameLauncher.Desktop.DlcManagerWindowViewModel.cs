/*
 * Holds the state the DLC manager window binds to: the observable list of DlcInfo items, empty and
 * loading flags, a count caption and the window title. Each command takes the DlcInfo the user
 * acted on as its parameter. The settable properties raise change notifications. DlcItems can only
 * be replaced from inside the class, and replacing it notifies bindings of the new collection.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Threading;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models.Dlc;
using GameLauncher.Services;
using GameLauncher.Windows.Helpers;
using ReactiveUI;

namespace GameLauncher.ViewModels.Windows;

public partial class DlcManagerWindowViewModel : ViewModelBase
{
    private ObservableCollection<DlcInfo> _dlcItems = [];
    private bool _isEmpty;
    private bool _isLoading;
    private string _dlcCountText = string.Empty;

    public string DlcCountText
    {
        get => _dlcCountText;
        set => this.RaiseAndSetIfChanged(ref _dlcCountText, value);
    }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public string AppTitle { get; set; } = string.Empty;

    public ObservableCollection<DlcInfo> DlcItems
    {
        get => _dlcItems;
        private set => this.RaiseAndSetIfChanged(ref _dlcItems, value);
    }

    public ReactiveCommand<DlcInfo, Unit> OpenInteractionUrlCommand { get; }

    public ReactiveCommand<DlcInfo, Unit> OpenInstallFolderCommand { get; }

    public ReactiveCommand<DlcInfo, Unit> UpdateDlcCommand { get; }

    public ReactiveCommand<DlcInfo, Unit> RedeemDlcCommand { get; }

    public bool IsEmpty
    {
        get => _isEmpty;
        set => this.RaiseAndSetIfChanged(ref _isEmpty, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }
}
