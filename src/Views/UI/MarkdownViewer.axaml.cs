/*
 * Shows markdown text through a view model that the control sets as its data context. If loading
 * the XAML throws, the control logs the error, puts a plain wrapped text block in its place and
 * records the failure in a flag. The MarkdownContent setter writes to the view model and, after
 * such a failure, also copies the text into that text block.
 */
using Avalonia.Controls;
using GameLauncher.ViewModels.UI;

namespace GameLauncher.Views.UI;
using App = global::GameLauncher.App;

public partial class MarkdownViewer : UserControl
{
    private readonly MarkdownViewerViewModel _viewModel;
    /// <summary>
    /// Stays false when InitializeComponent throws; the MarkdownContent setter reads it to tell
    /// whether Content holds the fallback text block.
    /// </summary>
    private bool _componentInitialized = false;

    public MarkdownViewer()
    {
        try
        {
            InitializeComponent();
            _componentInitialized = true;
        }
        catch (System.IO.FileNotFoundException ex)
        {
            // Dependency missing - use fallback
            App.LogErrorToFile($"[MarkdownViewer] CRITICAL: Failed to load Markdown.Avalonia or dependencies: {ex.Message}");
            App.LogErrorToFile($"[MarkdownViewer] This usually means Markdown.Avalonia.dll or ColorTextBlock.Avalonia.dll are missing from Dependencies folder");
            CreateFallbackUI();
            _componentInitialized = false;
        }
        catch (System.Exception ex)
        {
            App.LogErrorToFile($"[MarkdownViewer] ERROR initializing component: {ex.Message}");
            CreateFallbackUI();
            _componentInitialized = false;
        }
        
        // Always set up ViewModel even if XAML failed
        _viewModel = new MarkdownViewerViewModel();
        // Set after the try block so the view model is in place whether the XAML loaded or the
        // fallback was used.
        DataContext = _viewModel;
    }

    private void CreateFallbackUI()
    {
        try
        {
            // Create a simple fallback UI that doesn't require Markdown.Avalonia
            var fallbackTextBlock = new Avalonia.Controls.TextBlock
            {
                Text = "Markdown viewer not available. Please ensure all dependencies are installed.",
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(10)
            };
            // Replacing Content drops whatever InitializeComponent built before it threw.
            Content = fallbackTextBlock;
        }
        catch (System.Exception ex)
        {
            // The failure is only logged, so Content may not be a TextBlock and the setter's
            // fallback branch will then not match.
            App.LogErrorToFile($"[MarkdownViewer] ERROR creating fallback UI: {ex.Message}");
        }
    }

    public string MarkdownContent
    {
        get
        {
            // The setter stores the empty string for null, so setting null and then reading
            // returns "".
            return _viewModel.MarkdownContent;
        }
        set
        {
            if (_viewModel != null)
            {
                _viewModel.MarkdownContent = value ?? string.Empty;
            }
            
            // Also update fallback TextBlock if XAML failed
            if (!_componentInitialized && Content is Avalonia.Controls.TextBlock fallbackTextBlock)
            {
                fallbackTextBlock.Text = value ?? string.Empty;
            }
        }
    }
}
