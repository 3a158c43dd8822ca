/*
 * Refresh button control that binds to a view model it creates itself, records an analytics event
 * on each click and then forwards the click to listeners through RefreshClicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GameLauncher.ViewModels.UI;
using System;

namespace GameLauncher.Views.UI
{
    public partial class RefreshButtonControl : UserControl
    {
        private readonly RefreshButtonViewModel _viewModel;

        public event EventHandler<RoutedEventArgs>? RefreshClicked;

        public RefreshButtonControl()
        {
            InitializeComponent();

            // Initialize ViewModel
            _viewModel = new RefreshButtonViewModel();

            // Set DataContext for bindings
            DataContext = _viewModel;
        }

        private void Button_RefreshAll_Click(object sender, RoutedEventArgs e)
        {
            Services.Analytics.AnalyticsService.TrackUiClick(
                "action-launcher",
                "refresh-library",
                "Refresh Library"
            );
            // Listeners see this control as the sender, not the inner button; with no subscribers
            // nothing is raised.
            RefreshClicked?.Invoke(this, e);
        }
    }
}
