/*
 * Hosts the DLC manager, which loads its data each time the window is opened and closes when
 * Escape is pressed. After loading, and only if the view model has games, a handler mirrors the
 * combo box's multi-selection into the view model's SelectedGames as DlcGame items. Every selected
 * item must therefore be a DlcGame, or the Cast throws.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using GameLauncher.Helpers;
using GameLauncher.Localization;
using GameLauncher.Models.Dlc;
using GameLauncher.Services;
using GameLauncher.ViewModels.Windows;
using GameLauncher.Windows.Classes;
using GameLauncher.Windows.Helpers;
using ReactiveUI;

namespace GameLauncher.Views.Windows;

public partial class DlcManagerWindow : Window
{
    private readonly DlcManagerWindowViewModel _viewModel;

    public DlcManagerWindow() : this(new DlcManagerWindowViewModel())
    {
    }

    public DlcManagerWindow(DlcManagerWindowViewModel viewModel)
    {
        InitializeComponent();
        
        _viewModel = viewModel;
        DataContext = _viewModel;
        
        // Cerrar con ESC
        KeyDown += OnKeyDown;
        
        // Cargar DLCs cuando la ventana se muestra
        Opened += (_, _) => Dispatcher.UIThread.InvokeAsync(LoadDlcsAsync);
    }

    private async Task LoadDlcsAsync()
    {
        await _viewModel.LoadDlcsAsync();
        
        // Setup multi-selection if games are already loaded
        if (_viewModel.Games.Count > 0)
        {
            SetupMultiSelection();
        }
    }
    
    private void SetupMultiSelection()
    {
        if (DlcGamesComboBox.SelectedItems is System.Collections.Specialized.INotifyCollectionChanged notifyCollection)
        {
            // The whole selection is copied into a new list on each change, so SelectedGames
            // always holds a fresh snapshot rather than a live view.
            notifyCollection.CollectionChanged += (_, _) =>
            {
                _viewModel.SelectedGames = DlcGamesComboBox.SelectedItems!.Cast<DlcGame>().ToList();
            };
        }
    }

    private void OnKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        if (e.Key == Avalonia.Input.Key.Escape)
        {
            Close();
        }
    }
}
