/*
 * Shows a modal window for resolving a cloud save conflict and returns the user's choice.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GameLauncher.Services.CloudSaves;
using GameLauncher.ViewModels.CloudSaves;

namespace GameLauncher.Views;

public partial class CloudSaveConflictDialog : Window
{
    public CloudSaveConflictDialog()
    {
        InitializeComponent();
    }

    public CloudSaveConflictDialog(CloudSaveConflictDialogViewModel viewModel) : this()
    {
        DataContext = viewModel;
        // The choice carried by the view model's CloseRequested event becomes the dialog result
        // that ShowDialog returns.
        viewModel.CloseRequested += (_, choice) => Close(choice);
    }

    public static async Task<CloudSaveConflictChoice> ShowAsync(
        Window owner,
        CloudSaveConflictContext context)
    {
        var result = await new CloudSaveConflictDialog(new CloudSaveConflictDialogViewModel(context))
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        }.ShowDialog<CloudSaveConflictChoice?>(owner);

        // A null result means the window closed without a choice, which falls back to UseLocal.
        return result ?? CloudSaveConflictChoice.UseLocal;
    }
}
