using Avalonia.Controls;
using GameLauncher.ViewModels.Navigation;
using System;

namespace GameLauncher.Views.Navigation
{
    /// <summary>
    /// Search box of the game library; raises SearchTextChanged on every edit.
    /// </summary>
    public partial class SearchBarControl : UserControl
    {
        private readonly SearchBarViewModel _viewModel;

        public event EventHandler<string>? SearchTextChanged;

        public SearchBarControl()
        {
            InitializeComponent();
            _viewModel = new SearchBarViewModel();
            DataContext = _viewModel;
        }

        public void RefreshLocalization()
        {
            _viewModel.RefreshLocalization();
        }

        private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // A cleared box reports an empty string, not null, so handlers never need a null
            // check.
            SearchTextChanged?.Invoke(this, SearchTextBox.Text ?? string.Empty);
        }
    }
}
