/*
 * Shows a modal dialog for redeeming a key for one app and reports the outcome. The view model
 * raises CloseRequested with a bool, which becomes the window's dialog result that ShowForAppAsync
 * awaits.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using GameLauncher.ViewModels.Dialogs;
using GameLauncher.Models.App;

namespace GameLauncher.Views.Dialogs
{
    public partial class RedeemKeyDialog : Window
    {
        public RedeemKeyDialog()
        {
            InitializeComponent();
        }

        public RedeemKeyDialog(RedeemKeyDialogViewModel viewModel)
            : this()
        {
            DataContext = viewModel;

            viewModel.CloseRequested += (_, redeemed) =>
            {
                Close(redeemed);
            };
        }

        public static async Task<bool> ShowForAppAsync(
            Window owner,
            AppInfo appInfo)
        {
            var dialog = new RedeemKeyDialog(
                new RedeemKeyDialogViewModel(appInfo))
            {
                WindowStartupLocation =
                    WindowStartupLocation.CenterOwner
            };

            var redeemed =
                await dialog.ShowDialog<bool?>(owner);

            // A window closed without CloseRequested yields null, so anything but an explicit true
            // counts as not redeemed.
            return redeemed == true;
        }
    }
}
