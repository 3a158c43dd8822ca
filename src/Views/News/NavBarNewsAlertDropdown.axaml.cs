/*
 * Code-behind for the alert dropdown: a press on an alert item's Border runs that item's click
 * command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GameLauncher.ViewModels.News;
using System.Reactive.Linq;

namespace GameLauncher.Views.News
{
    public partial class NavBarNewsAlertDropdown : UserControl
    {
        public NavBarNewsAlertDropdown()
        {
            InitializeComponent(); // AVLN3001 ignore.
        }

        private async void OnAlertItemPressed(object? sender, PointerPressedEventArgs e)
        {
            // Presses whose source is a Button inside the item are ignored, so that button does
            // not also trigger the item command.
            if (sender is Border border &&
                border.DataContext is NavBarAlertItemViewModel item &&
                e.Source is not Avalonia.Controls.Button)
            {
                // Execute returns an observable, and awaiting it waits for the command to finish.
                await item.ItemClickedCommand.Execute().GetAwaiter();
            }
        }
    }
}
