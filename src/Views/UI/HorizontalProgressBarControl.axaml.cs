/*
 * Shows a horizontal progress bar whose XAML binds to a view model, either passed in by the caller
 * or created new by the parameterless constructor.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;

public partial class HorizontalProgressBarControl : UserControl
{
    public HorizontalProgressBarViewModel ViewModel { get; }

    public HorizontalProgressBarControl()
        : this(new HorizontalProgressBarViewModel())
    {
    }

    public HorizontalProgressBarControl(HorizontalProgressBarViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        // The supplied view model becomes the binding source for the loaded XAML, so callers
        // update the bar through ViewModel.
        DataContext = ViewModel;
    }
}
