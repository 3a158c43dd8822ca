/*
 * Avalonia user control that binds a progress view model and hands it the view models of its two
 * child progress bars.
 */
using Avalonia.Controls;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI
{
    public partial class ProgressIndicatorControl : UserControl
    {
        public ProgressIndicatorViewModel ViewModel { get; }

        public ProgressIndicatorControl() : this(new ProgressIndicatorViewModel()) { }

        public ProgressIndicatorControl(ProgressIndicatorViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            DataContext = ViewModel;
            // Runs after InitializeComponent, because the named child controls exist only once the
            // XAML has loaded.
            ViewModel.OverallProgressBarVM = OverallProgressBarControl.ViewModel;
            ViewModel.SingleProcessProgressBarVM = SingleProcessProgressBarControl.ViewModel;
        }
    }
}
