/*
 * Hosts the right navigation panel, creating its own view model as data context and mirroring the
 * current language's flow direction, registering with the localization manager when built and
 * unregistering once detached from the logical tree.
 */
using GameLauncher.ViewModels.Navigation;
using Avalonia.Controls;

namespace GameLauncher.Views.Navigation;

public partial class RightPanelControl : UserControl, GameLauncher.Localization.ILocalizable
{
    private readonly RightPanelViewModel _viewModel;

    public RightPanelControl()
    {
        InitializeComponent();
        GameLauncher.Localization.LocalizationManager.Register(this);
        _viewModel = new RightPanelViewModel();
        DataContext = _viewModel;
        // Applied once here so the first layout already uses the current direction.
        RefreshLocalization();
    }

    public RightPanelViewModel ViewModel => _viewModel;

    public void RefreshLocalization()
    {
        FlowDirection = GameLauncher.Localization.DesktopLocalization.CurrentFlowDirection;
    }

    protected override void OnDetachedFromLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromLogicalTree(e);
        GameLauncher.Localization.LocalizationManager.Unregister(this);
    }
}
