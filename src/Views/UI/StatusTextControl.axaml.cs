/*
 * Avalonia user control that loads its XAML, then makes a caller-supplied or newly created
 * status-text view model its binding context.
 */
using Avalonia.Controls;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI
{
    public partial class StatusTextControl : UserControl
    {
        /// <summary>
        /// Set only during construction, and the same object becomes the DataContext.
        /// </summary>
        public StatusTextViewModel ViewModel { get; }

        public StatusTextControl()
            : this(new StatusTextViewModel())
        {
        }

        public StatusTextControl(StatusTextViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            // Set the DataContext so the XAML bindings work
            DataContext = ViewModel;
        }
    }
}
