/*
 * Shows one news article through a NewsPageViewModel and passes the page's button clicks on to
 * that view model. The view model is the DataContext and also the source for the markdown viewer:
 * LoadNews and every Content change on a subscribed view model copy its Content into
 * MarkdownViewer. Localized labels are looked up again on each read and refreshed by raising
 * PropertyChanged when the desktop language changes. Going back is not handled here; it is raised
 * as BackRequested for the owning view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using System;
using System.ComponentModel;
using GameLauncher.Models.News;
using GameLauncher.ViewModels.News;
using GameLauncher.Localization;

namespace GameLauncher.Views.News;
using App = global::GameLauncher.App;

public partial class NewsDetailControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Set by the constructor, so it is null only after the ViewModel setter is given null.
    /// </summary>
    private NewsPageViewModel? _viewModel;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? BackRequested;

    /// <summary>
    /// Each label is fetched on every read, so raising PropertyChanged for its name is enough to
    /// show the current language.
    /// </summary>
    public string BackToNewsText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_BackToNews);
    public string CommunityDiscussionText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_CommunityDiscussion);
    public string CommunityDiscussionSubtitleText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_CommunityDiscussionSubtitle);
    public string CommentFeatureComingSoonText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_CommentFeatureComingSoon);
    public string CommentFeatureComingSoonDescriptionText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_CommentFeatureComingSoonDescription);
    public string CommentPlaceholderText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_CommentPlaceholder);
    public string PostCommentText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_PostComment);
    public string ReplyText => DesktopLocalization.Get(DesktopLocalizationID.Desktop_NewsDetail_Reply);

    /// <summary>
    /// The getter uses the null-forgiving operator, so after the setter receives null it returns
    /// null.
    /// </summary>
    public NewsPageViewModel ViewModel
    {
        get => _viewModel!;
        set
        {
            if (_viewModel != null)
            {
                // Detaching first means Content changes on a replaced view model no longer reach
                // this control's viewer.
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            
            _viewModel = value;
            DataContext = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ViewModel)));
            
            // Subscribe to ViewModel property changes
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                // The new model may already hold Content, and the subscription only catches later
                // changes, so the viewer is filled right away.
                UpdateMarkdownContent();
            }
        }
    }

    public NewsDetailControl()
    {
        InitializeComponent();
        // Assigned to the field directly, not through the setter, so this default model gets no
        // PropertyChanged subscription and its Content reaches the viewer only via LoadNews.
        _viewModel = new NewsPageViewModel();
        DataContext = _viewModel;
        
        DesktopLocalization.LanguageChanged += OnLanguageChanged;
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        RefreshLocalization();
        _viewModel?.RefreshTranslations();
    }

    public void LoadNews(MainNews news)
    {
        _viewModel?.LoadNews(news);
        // This explicit update is what makes loading work with the default model, which has no
        // subscription.
        UpdateMarkdownContent();
    }

    /// <summary>
    /// Sends one notification per localized label; a new label property needs its own line here.
    /// </summary>
    public void RefreshLocalization()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackToNewsText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CommunityDiscussionText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CommunityDiscussionSubtitleText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CommentFeatureComingSoonText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CommentFeatureComingSoonDescriptionText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CommentPlaceholderText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PostCommentText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReplyText)));
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NewsPageViewModel.Content))
        {
            UpdateMarkdownContent();
        }
    }

    private void UpdateMarkdownContent()
    {
        if (_viewModel != null && MarkdownViewer != null)
        {
            App.LogErrorToFile($"NewsDetailControl: Updating MarkdownViewer content - Content length: {_viewModel.Content?.Length ?? 0}");
            // A null Content becomes an empty string, matching the length of 0 written to the log.
            MarkdownViewer.MarkdownContent = _viewModel.Content ?? string.Empty;
        }
    }

    private void BackButton_Click(object? sender, RoutedEventArgs e)
    {
        BackRequested?.Invoke(this, EventArgs.Empty);
    }

    private void LikeButton_Click(object? sender, RoutedEventArgs e)
    {
        ViewModel.ToggleLike();
    }

    private void CommentsButton_Click(object? sender, RoutedEventArgs e)
    {
        if (CommentsContainer != null)
        {
            // Asks the enclosing scrollable parent to scroll the comments section into sight.
            CommentsContainer.BringIntoView();
        }
    }

    private void PostCommentButton_Click(object? sender, RoutedEventArgs e)
    {
        ViewModel.PostComment();
    }

    private void CommentLikeButton_Click(object? sender, RoutedEventArgs e)
    {
        // Comment buttons carry their comment view model in CommandParameter; a click from any
        // other sender or parameter type is ignored.
        if (sender is Avalonia.Controls.Button button && button.CommandParameter is NewsCommentViewModel comment)
        {
            ViewModel?.ToggleCommentLike(comment);
        }
    }

    private void ReplyButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Avalonia.Controls.Button button && button.CommandParameter is NewsCommentViewModel comment)
        {
            // Create a NewsComment from the ViewModel for reply
            var newsComment = new NewsComment
            {
                CommentId = comment.CommentId,
                Username = comment.Username,
                Content = comment.Content
            };
            // The reply target carries only the comment id, username and content; any other
            // NewsComment fields keep their defaults.
            ViewModel.ReplyToComment(newsComment);
        }
    }
}
