using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

/// <summary>
/// A live status readout that can be placed in three positions. The
/// <see cref="Slot"/> property picks which position this instance represents,
/// and it renders only while its view model shows that position.
/// </summary>
public partial class LiveStatusControl : UserControl
{
    private LiveStatusViewModel? _viewModel;

    /// <summary>
    /// Which of the three positions this instance represents.
    /// Defaults to the environment row.
    /// </summary>
    public LiveStatusSlot Slot
    {
        get => GetValue(SlotProperty);
        set => SetValue(SlotProperty, value);
    }

    /// <summary>Backing store for <see cref="Slot"/>.</summary>
    public static readonly StyledProperty<LiveStatusSlot> SlotProperty =
        AvaloniaProperty.Register<LiveStatusControl, LiveStatusSlot>(nameof(Slot), LiveStatusSlot.EnvironmentRow);

    public LiveStatusControl()
    {
        InitializeComponent();

        // Start hidden; the control renders only once a view model places this slot.
        IsVisible = false;
        DataContextChanged += OnDataContextChanged;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property != SlotProperty)
        {
            return;
        }

        // The pill class gives the inside slot its padding.
        LiveStatusRoot.Classes.Set("pill", Slot == LiveStatusSlot.InsidePlayButton);
        // A new slot reads a different placement flag, so visibility is re-evaluated.
        UpdateVisibility();
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Detach from the previous view model first, so its placement changes stop driving this
        // control and a repeated DataContext change never adds a second handler.
        Unsubscribe();

        // Any other DataContext type leaves this null, which keeps the control hidden.
        _viewModel = DataContext as LiveStatusViewModel;

        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        UpdateVisibility();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the placement flags affect visibility; text, brush and tooltip update through
        // bindings.
        if (e.PropertyName is nameof(LiveStatusViewModel.ShowInEnvironmentRow)
            or nameof(LiveStatusViewModel.ShowAbovePlayButton)
            or nameof(LiveStatusViewModel.ShowInsidePlayButton))
        {
            UpdateVisibility();
        }
    }

    private void Unsubscribe()
    {
        if (_viewModel is null)
        {
            return;
        }

        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel = null;
    }

    private void UpdateVisibility()
    {
        if (_viewModel is null)
        {
            IsVisible = false;
            return;
        }

        // Only the position the current view model placed renders; the other two
        // positions of this same shared view model stay hidden.
        IsVisible = Slot switch
        {
            LiveStatusSlot.EnvironmentRow => _viewModel.ShowInEnvironmentRow,
            LiveStatusSlot.AbovePlayButton => _viewModel.ShowAbovePlayButton,
            LiveStatusSlot.InsidePlayButton => _viewModel.ShowInsidePlayButton,
            _ => false,
        };
    }
}
