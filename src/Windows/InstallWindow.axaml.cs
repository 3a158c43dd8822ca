using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using GameLauncher.ViewModels.Windows;
using System.Runtime.CompilerServices;

namespace GameLauncher.Windows
{
    public partial class InstallWindow : Window
    {
        /// <summary>
        /// The path is passed straight to the view model, which keeps the button text at "SELECT
        /// FOLDER..." and the button disabled until a folder is chosen.
        /// </summary>
        public InstallWindow(string defaultInstallPath)
        {
            InitializeComponent();
            DataContext = new InstallWindowViewModel(defaultInstallPath);
        }

        // ========== EVENT HANDLERS ==========

        private void TitleBar_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Allow window dragging from anywhere in the title bar
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                // BeginMoveDrag needs the pointer-pressed event args, so dragging can only start
                // from this handler.
                BeginMoveDrag(e);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close the window
            Close();
        }

        private void BackToLauncher_Click(object sender, RoutedEventArgs e)
        {
            // After install completes, return user to launcher
            Close();
        }
    }
}
