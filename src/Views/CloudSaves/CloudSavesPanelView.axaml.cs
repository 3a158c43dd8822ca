/*
 * Avalonia user control whose constructor only loads the layout defined in its XAML.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Markup.Xaml;

namespace GameLauncher.Views.CloudSaves;

public partial class CloudSavesPanelView : UserControl
{
    public CloudSavesPanelView()
    {
        InitializeComponent();
    }
}
