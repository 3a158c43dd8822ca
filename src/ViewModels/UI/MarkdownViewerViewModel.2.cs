/*
 * Holds one Markdown string for a viewer to bind to, stored unchanged through SetProperty.
 */
using GameLauncher.ViewModels.Base;


namespace GameLauncher.ViewModels.UI;

public class MarkdownViewerViewModel : ViewModelBase
{
    private string _markdownContent;

    public string MarkdownContent
    {
        get => _markdownContent;
        set => SetProperty(ref _markdownContent, value);
    }
}
