/*
 * Shows one news item in a detail view and handles local likes and comments on it. LoadNews is the
 * entry point: it keeps the MainNews as CurrentNews and copies its fields into bindable
 * properties, visibility flags, the subtitle brush, an image, and like, comment and view counts
 * with localized labels. ToggleLike, PostComment and ToggleCommentLike change the view model and
 * also write back into CurrentNews, so the model and the display stay in step. Each comment is
 * wrapped in a NewsCommentViewModel, which reads its text live from the model and copies its like
 * state until RefreshFromModel is called. View and like events are also sent to the analytics
 * service when NewsId parses as a number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using GameLauncher.ViewModels.Base;
using GameLauncher.Models.News;
using GameLauncher.Services.News;
using Microsoft.Extensions.Logging;

namespace GameLauncher.ViewModels.News
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// Every public property raises change notifications through RaiseAndSetIfChanged, so the view
    /// updates on any assignment that changes a value.
    /// </summary>
    public class NewsPageViewModel : ControlViewModelBase
    {
        /// <summary>
        /// Both injected fields stay null when the parameterless constructor is used, which is why
        /// the logger is called with a null-conditional operator.
        /// </summary>
        private readonly INewsService _newsService;
        private readonly ILogger<NewsPageViewModel> _logger;
        
        /// <summary>
        /// Set by LoadNews. ToggleLike, PostComment and ToggleCommentLike do nothing while it is
        /// null.
        /// </summary>
        private MainNews? _currentNews;
        public MainNews? CurrentNews
        {
            get => _currentNews;
            set => this.RaiseAndSetIfChanged(ref _currentNews, value);
        }

        private string _header = string.Empty;
        public string Header
        {
            get => _header;
            set => this.RaiseAndSetIfChanged(ref _header, value);
        }

        private string _title = string.Empty;
        public string Title
        {
            get => _title;
            set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        private string _subtitle = string.Empty;
        public string Subtitle
        {
            get => _subtitle;
            set => this.RaiseAndSetIfChanged(ref _subtitle, value);
        }

        private string _dateText = string.Empty;
        public string DateText
        {
            get => _dateText;
            set => this.RaiseAndSetIfChanged(ref _dateText, value);
        }

        private string _content = string.Empty;
        public string Content
        {
            get => _content;
            set => this.RaiseAndSetIfChanged(ref _content, value);
        }

        private IImage? _imageSource;
        public IImage? ImageSource
        {
            get => _imageSource;
            set => this.RaiseAndSetIfChanged(ref _imageSource, value);
        }

        private string _newCommentText = string.Empty;
        public string NewCommentText
        {
            get => _newCommentText;
            set => this.RaiseAndSetIfChanged(ref _newCommentText, value);
        }

        private bool _headerIsVisible = true;
        public bool HeaderIsVisible
        {
            get => _headerIsVisible;
            set => this.RaiseAndSetIfChanged(ref _headerIsVisible, value);
        }

        private bool _titleIsVisible = true;
        public bool TitleIsVisible
        {
            get => _titleIsVisible;
            set => this.RaiseAndSetIfChanged(ref _titleIsVisible, value);
        }

        private bool _subtitleIsVisible = true;
        public bool SubtitleIsVisible
        {
            get => _subtitleIsVisible;
            set => this.RaiseAndSetIfChanged(ref _subtitleIsVisible, value);
        }

        private bool _dateIsVisible = true;
        public bool DateIsVisible
        {
            get => _dateIsVisible;
            set => this.RaiseAndSetIfChanged(ref _dateIsVisible, value);
        }

        private bool _headerContainerIsVisible = true;
        public bool HeaderContainerIsVisible
        {
            get => _headerContainerIsVisible;
            set => this.RaiseAndSetIfChanged(ref _headerContainerIsVisible, value);
        }

        private bool _contentIsVisible = true;
        public bool ContentIsVisible
        {
            get => _contentIsVisible;
            set => this.RaiseAndSetIfChanged(ref _contentIsVisible, value);
        }

        private bool _imageIsVisible = true;
        public bool ImageIsVisible
        {
            get => _imageIsVisible;
            set => this.RaiseAndSetIfChanged(ref _imageIsVisible, value);
        }

        /// <summary>
        /// Default subtitle brush. UpdateStyleProperties falls back to the same color when a custom
        /// color string cannot be parsed.
        /// </summary>
        private IBrush _subtitleForeground = new SolidColorBrush(Color.FromRgb(36, 255, 0));
        public IBrush SubtitleForeground
        {
            get => _subtitleForeground;
            set => this.RaiseAndSetIfChanged(ref _subtitleForeground, value);
        }

        private string _likeIcon = "HeartOutline";
        public string LikeIcon
        {
            get => _likeIcon;
            set => this.RaiseAndSetIfChanged(ref _likeIcon, value);
        }

        private IBrush _likeIconColor = Brushes.White;
        public IBrush LikeIconColor
        {
            get => _likeIconColor;
            set => this.RaiseAndSetIfChanged(ref _likeIconColor, value);
        }

        /// <summary>
        /// The label is fetched when the object is built, in whatever language is active then.
        /// RefreshTranslations rebuilds it later.
        /// </summary>
        private string _likesText = "0 " + GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Likes);
        public string LikesText
        {
            get => _likesText;
            set => this.RaiseAndSetIfChanged(ref _likesText, value);
        }

        private bool _isLiked;
        public bool IsLiked
        {
            get => _isLiked;
            set => this.RaiseAndSetIfChanged(ref _isLiked, value);
        }

        private int _likesCount;
        public int LikesCount
        {
            get => _likesCount;
            set => this.RaiseAndSetIfChanged(ref _likesCount, value);
        }

        /// <summary>
        /// Holds top-level comments only; replies live inside each NewsCommentViewModel.Replies.
        /// </summary>
        private ObservableCollection<NewsCommentViewModel> _comments = new();
        public ObservableCollection<NewsCommentViewModel> Comments
        {
            get => _comments;
            set => this.RaiseAndSetIfChanged(ref _comments, value);
        }

        private string _commentsText = "0 " + GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Comments);
        public string CommentsText
        {
            get => _commentsText;
            set => this.RaiseAndSetIfChanged(ref _commentsText, value);
        }

        private bool _canPostComment;
        public bool CanPostComment
        {
            get => _canPostComment;
            set => this.RaiseAndSetIfChanged(ref _canPostComment, value);
        }

        private int _viewsCount;
        public int ViewsCount
        {
            get => _viewsCount;
            set => this.RaiseAndSetIfChanged(ref _viewsCount, value);
        }

        private string _viewsText = "0 " + GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Views);
        public string ViewsText
        {
            get => _viewsText;
            set => this.RaiseAndSetIfChanged(ref _viewsText, value);
        }

        public NewsPageViewModel() 
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, which does nothing, and then stores the
        /// services.
        /// </summary>
        public NewsPageViewModel(INewsService newsService, ILogger<NewsPageViewModel> logger) : this()
        {
            _newsService = newsService;
            _logger = logger;
            
            _logger?.LogInformation("NewsPageViewModel initialized");
        }

        /// <summary>
        /// Re-applica traducerile pentru toate textele din ViewModel.
        /// Apelat la schimbarea limbii pentru a actualiza textele statice.
        /// </summary>
        public void RefreshTranslations()
        {
            // Re-trigger logica pentru texte care sunt calculate la runtime
            UpdateLikeDisplay();
            // The comment and view labels are rebuilt from the current counts the same way; no
            // counts are reloaded.
            UpdateCommentsDisplay();
            UpdateViewsDisplay();
        }

        public void ToggleLike()
        {
            ToggleLikeInternal();
        }

        public void PostComment()
        {
            PostCommentInternal();
        }

        /// <summary>
        /// Order matters: CurrentNews is assigned first, so the like and comment handlers can reach
        /// the model once any of the later steps has shown the news.
        /// </summary>
        public void LoadNews(MainNews news)
        {
            CurrentNews = news;
            
            UpdateTextProperties(news);
            UpdateVisibilityProperties(news);
            UpdateStyleProperties(news);
            // Image loading is passed to ExecuteAsync, so the image may appear after the text and
            // counts below are already set.
            LoadImageAsync(news);
            // Likes, comments and views each set their count first and then their label, so a
            // label never shows a stale count.
            LoadLikesData(news);
            LoadCommentsData(news);
            LoadViewsData(news);

            // Track view analytics
            TrackNewsViewAsync(news);
        }

        /// <summary>
        /// Null text fields become empty strings, because the bound properties are non-nullable
        /// strings.
        /// </summary>
        private void UpdateTextProperties(MainNews news)
        {
            Header = news.Header ?? string.Empty;
            Title = news.Title ?? string.Empty;
            Subtitle = news.Subtitle ?? string.Empty;
            Content = news.Content ?? string.Empty;
            
            if (news.Date != null)
            {
                // The fixed format gives a sortable text such as "2024-03-05 14:30", whatever the
                // current culture is.
                DateText = news.Date.Value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        /// <summary>
        /// Content visibility is separate from the header group.
        /// </summary>
        private void UpdateVisibilityProperties(MainNews news)
        {
            HeaderIsVisible = news.ShowHeader;
            TitleIsVisible = news.ShowTitle;
            SubtitleIsVisible = news.ShowSubTitle;
            DateIsVisible = news.ShowDate;
            // The container stays visible if any one of header, title, subtitle or date is shown.
            // With all four false it hides, while Content can still be shown on its own.
            ContentIsVisible = news.ShowContent;
            
            // HeaderContainerIsVisible este true dacă oricare element este vizibil
            HeaderContainerIsVisible = news.ShowHeader || news.ShowTitle || 
                                      news.ShowSubTitle || news.ShowDate;
        }

        private void UpdateStyleProperties(MainNews news)
        {
            // The custom color is used only when the flag is set and a color string is present.
            if (news.UseSubtitleCustomColor && !string.IsNullOrEmpty(news.SubtitleColor))
            {
                try
                {
                    // Color.Parse accepts forms such as "#FF0000" or a known color name and throws
                    // on text it cannot read, which the catch below turns into the default brush.
                    var color = Color.Parse(news.SubtitleColor);
                    SubtitleForeground = new SolidColorBrush(color);
                }
                catch
                {
                    SubtitleForeground = new SolidColorBrush(Color.FromRgb(36, 255, 0));
                }
            }
        }

        /// <summary>
        /// Runs synchronously up to the ExecuteAsync call. An empty or null ImageURL hides the
        /// image at once, without starting any load.
        /// </summary>
        private void LoadImageAsync(MainNews news)
        {
            if (!string.IsNullOrEmpty(news.ImageURL))
            {
                App.LogErrorToFile($"NewsPageViewModel: LoadImageAsync - Loading image from URL: {news.ImageURL}");
                ExecuteAsync(async () =>
                {
                    try
                    {
                        // Curăță imaginea anterioară înainte de a încărca una nouă
                        if (ImageSource is Bitmap oldBitmap)
                        {
                            // The bound property is cleared before the old bitmap is disposed, so
                            // the view is not left pointing at a disposed bitmap.
                            ImageSource = null;
                            oldBitmap.Dispose();
                        }
                        
                        // Pentru URL-uri locale Avalonia sau resurse embedded, folosim Bitmap direct
                        if (news.ImageURL.StartsWith("avares://") || !news.ImageURL.StartsWith("http"))
                        {
                            ImageSource = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource(news.ImageURL);
                            ImageIsVisible = true;
                            App.LogErrorToFile("NewsPageViewModel: Embedded resource image loaded successfully");
                            return;
                        }
                        
                        // Folosim metoda asincronă pentru URL-uri externe
                        var bitmap = await Models.Utility.LoadImageAsBitmapAsync(news.ImageURL);
                        // Only a non-null bitmap is shown.
                        if (bitmap != null)
                        {
                            ImageSource = bitmap;
                            ImageIsVisible = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from either load path ends up here and leads to the
                        // bundled default image.
                        App.LogErrorToFile($"NewsPageViewModel: Failed to load image: {ex.Message}");
                        
                        // Fallback la imaginea implicită
                        try
                        {
                            ImageSource = AvaloniaBrireTro.Helpers.ImageHelper.LoadFromResource("/Assets/Images/Game Launcher Logos/Game Launcher - 2K Full Logo with Background.png");
                            ImageIsVisible = true;
                            App.LogErrorToFile($"NewsPageViewModel: Fallback image loaded");
                        }
                        catch
                        {
                            // If the default image also fails, the image area is hidden instead of
                            // showing nothing.
                            ImageIsVisible = false;
                            App.LogErrorToFile($"NewsPageViewModel: Failed to load fallback image");
                        }
                    }
                }, "Load news image");
            }
            else
            {
                ImageIsVisible = false;
                App.LogErrorToFile($"NewsPageViewModel: No image URL provided");
            }
        }

        /// <summary>
        /// NewsId must parse as a long. For example, "42" is tracked as 42, while "abc" or an empty
        /// id returns without sending anything.
        /// </summary>
        private async Task TrackNewsViewAsync(MainNews news)
        {
            if (!long.TryParse(news.NewsId, out long newsId))
                return;

            await GameLauncher.Services.Analytics.NewsAnalyticsService.TrackViewAsync(newsId);
        }

        /// <summary>
        /// The like state comes straight from the model; UpdateLikeDisplay then derives the icon,
        /// its color and the label from it.
        /// </summary>
        private void LoadLikesData(MainNews news)
        {
            LikesCount = news.LikesCount;
            IsLiked = news.IsLikedByUser;
            UpdateLikeDisplay();
        }

        private void LoadCommentsData(MainNews news)
        {
            // The list is cleared first, so loading another news item replaces its comments rather
            // than appending to them.
            Comments.Clear();
            
            // Sortăm comentariile cu cele mai vechi primele
            var sortedComments = news.Comments.OrderBy(c => c.CreatedDate);
            
            // OrderBy sorts oldest first and keeps the original order when dates are equal. For
            // example, comments dated 10:00, 09:00 and 09:30 appear as 09:00, 09:30, 10:00.
            foreach (var comment in sortedComments)
            {
                Comments.Add(new NewsCommentViewModel(comment));
            }
            
            UpdateCommentsDisplay();
        }

        private void LoadViewsData(MainNews news)
        {
            ViewsCount = news.ViewsCount;
            UpdateViewsDisplay();
        }

        private void UpdateViewsDisplay()
        {
            // Only exactly one view takes the singular label. For example, 0 gives "0 " plus the
            // plural label, and 1250 gives "1250 " plus the plural label.
            if (ViewsCount == 1)
                ViewsText = "1 " + GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_View);
            else
                ViewsText = $"{ViewsCount} {GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Views)}";
        }

        private void LoadExampleComments()
        {
            Comments.Clear();
            
            var comment1 = new NewsComment
            {
                CommentId = Guid.NewGuid().ToString(),
                Username = "GameMaster",
                Content = "Amazing news! I love the new functionality.",
                CreatedDate = DateTimeOffset.Now.AddHours(-2),
                LikesCount = 8,
                IsLikedByUser = false
            };
            Comments.Add(new NewsCommentViewModel(comment1));

            var comment2 = new NewsComment
            {
                CommentId = Guid.NewGuid().ToString(),
                Username = "PlayerPro",
                Content = "Excellent work from the development team. When will it be available?",
                CreatedDate = DateTimeOffset.Now.AddHours(-1),
                LikesCount = 12,
                IsLikedByUser = true
            };
            Comments.Add(new NewsCommentViewModel(comment2));

            var comment3 = new NewsComment
            {
                CommentId = Guid.NewGuid().ToString(),
                Username = "TechGuru",
                Content = "The new features look promising. Can't wait to try them out!",
                CreatedDate = DateTimeOffset.Now.AddMinutes(-30),
                LikesCount = 5,
                IsLikedByUser = false
            };
            Comments.Add(new NewsCommentViewModel(comment3));

            var comment4 = new NewsComment
            {
                CommentId = Guid.NewGuid().ToString(),
                Username = "CommunityLover",
                Content = "Thanks for keeping the community informed! 🎮",
                CreatedDate = DateTimeOffset.Now.AddMinutes(-15),
                LikesCount = 3,
                IsLikedByUser = true
            };
            Comments.Add(new NewsCommentViewModel(comment4));
        }

        private void UpdateLikeDisplay()
        {
            // The icon name and color both follow IsLiked: a red filled heart when liked, a white
            // outline otherwise.
            LikeIcon = IsLiked ? "Heart" : "HeartOutline";
            LikeIconColor = new SolidColorBrush(IsLiked ? Colors.Red : Colors.White);
            
            if (LikesCount == 1)
                LikesText = "1 " + GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Like);
            else
                LikesText = $"{LikesCount} {GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Likes)}";
        }

        private void UpdateCommentsDisplay()
        {
            // Counts top-level comments plus their direct replies; replies of replies are not
            // included. For example, 3 comments with 1 and 2 replies give 6, shown with the plural
            // label.
            var totalComments = Comments.Count + Comments.Sum(c => c.Replies.Count);
            
            if (totalComments == 1)
                CommentsText = "1 " + GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Comment);
            else
                CommentsText = $"{totalComments} {GameLauncher.Localization.DesktopLocalization.Get(GameLauncher.Localization.DesktopLocalizationID.Desktop_NewsDetail_Comments)}";
        }

        /// <summary>
        /// The like is applied locally before the analytics call. For example, 5 likes while not
        /// liked becomes liked with 6, and a second toggle goes back to 5.
        /// </summary>
        private void ToggleLikeInternal()
        {
            if (CurrentNews == null) return;

            IsLiked = !IsLiked;
            LikesCount += IsLiked ? 1 : -1;
            
            // Actualizează modelul original pentru consistență
            CurrentNews.IsLikedByUser = IsLiked;
            // Writing back to CurrentNews keeps the model in step, so loading the same MainNews
            // again shows the toggled state.
            CurrentNews.LikesCount = LikesCount;
            
            UpdateLikeDisplay();
            
            // Track like analytics
            TrackNewsLikeAsync(CurrentNews);
        }

        /// <summary>
        /// Needs both a numeric NewsId and a guest id. Any exception inside is caught and written
        /// to the console, so a failed call does not reach the caller.
        /// </summary>
        private async Task TrackNewsLikeAsync(MainNews news)
        {
            if (!long.TryParse(news.NewsId, out long newsId))
                return;

            try
            {
                var guestId = GameLauncher.Services.Session.GuestIdManager.Instance.GuestId;
                Console.WriteLine($"[Analytics] DEBUG: GuestId obtained: '{guestId}'");
                
                // Without a guest id the request is not sent, while the local like state stays
                // toggled.
                if (string.IsNullOrEmpty(guestId))
                {
                    Console.WriteLine("[Analytics] Cannot track like - no GuestId available");
                    return;
                }
                
                Console.WriteLine($"[Analytics] Sending like request - NewsId: {newsId}, GuestId: {guestId}");
                
                // The returned like state is only logged; IsLiked and LikesCount are not changed
                // from it.
                var isLiked = await GameLauncher.Services.Analytics.NewsAnalyticsService.ToggleLikeAsync(newsId, guestId, null, null);
                if (isLiked != null)
                {
                    Console.WriteLine($"[Analytics] Like toggled for news {newsId} - New state: {isLiked.Value}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Analytics] Error tracking like: {ex.Message}");
            }
        }

        /// <summary>
        /// Does nothing without a loaded news item or with blank text; whitespace-only text counts
        /// as blank.
        /// </summary>
        private void PostCommentInternal()
        {
            if (CurrentNews == null || string.IsNullOrWhiteSpace(NewCommentText))
                return;

            // A fresh GUID id lets ToggleCommentLike later find this comment in the model by
            // CommentId. Its CreatedDate of now keeps it last in the oldest-first order.
            var newComment = new NewsComment
            {
                CommentId = Guid.NewGuid().ToString(),
                Username = "Current User",
                Content = NewCommentText.Trim(),
                CreatedDate = DateTimeOffset.Now,
                LikesCount = 0,
                IsLikedByUser = false
            };

            // Adaugă în modelul original
            CurrentNews.Comments.Add(newComment);
            
            // Adaugă în ViewModel pentru afișare
            Comments.Add(new NewsCommentViewModel(newComment));
            
            // The input is cleared only after the comment has been added to both the model and the
            // display list.
            NewCommentText = string.Empty;
            UpdateCommentsDisplay();
        }

        /// <summary>
        /// Changes the model first and then refreshes the matching view model. For example, 3 likes
        /// while not liked becomes 4 and liked.
        /// </summary>
        public void ToggleCommentLike(NewsComment comment)
        {
            comment.IsLikedByUser = !comment.IsLikedByUser;
            comment.LikesCount += comment.IsLikedByUser ? 1 : -1;
            
            // Actualizează ViewModel-ul corespunzător
            var commentViewModel = Comments.FirstOrDefault(c => c.CommentId == comment.CommentId);
            // Only top-level Comments are searched, so if nothing matches, no view model is
            // refreshed.
            commentViewModel?.RefreshFromModel();
        }

        /// <summary>
        /// Maps the view model back to its model comment by CommentId in CurrentNews.Comments and
        /// returns without changes if none matches.
        /// </summary>
        public void ToggleCommentLike(NewsCommentViewModel commentViewModel)
        {
            if (CurrentNews == null) return;

            // Găsește comentariul original în model
            var originalComment = CurrentNews.Comments.FirstOrDefault(c => c.CommentId == commentViewModel.CommentId);
            if (originalComment != null)
            {
                // Folosește funcția existentă care primește NewsComment
                ToggleCommentLike(originalComment);
            }
        }

        public void ReplyToComment(NewsComment comment)
        {
            // Implementare simplă - pune textul de răspuns în câmpul de comentariu
            NewCommentText = $"@{comment.Username} ";
        }

        private void LoadSampleData()
        {
            Header = "LATEST NEWS";
            Title = "Game Update 2.1.0 Released";
            Subtitle = "NOW AVAILABLE";
            DateText = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            Content = "# Major Update Available\n\nThis update brings exciting new features and improvements:\n\n## New Features\n- Enhanced graphics engine\n- New multiplayer modes\n- Improved user interface\n\n## Bug Fixes\n- Fixed login issues\n- Resolved memory leaks\n- Improved performance\n\n## System Requirements\n- Minimum: 8GB RAM\n- Recommended: 16GB RAM\n- Graphics: DirectX 11 compatible\n\nDownload the update now and enjoy the new experience!";

            LikesCount = 42;
            IsLiked = false;
            UpdateLikeDisplay();

            ViewsCount = 1250;
            UpdateViewsDisplay();

            UpdateCommentsDisplay();

            // Setează CanPostComment când există text
            this.WhenAnyValue(x => x.NewCommentText)
                .Subscribe(value => CanPostComment = !string.IsNullOrWhiteSpace(value));
        }
    }

    /// <summary>
    /// Wraps one NewsComment. The text fields are read live from the model, while the like state is
    /// a copy that RefreshFromModel updates after the model changes.
    /// </summary>
    public class NewsCommentViewModel : ReactiveObject
    {
        private readonly NewsComment _comment;
        
        /// <summary>
        /// These getters read the wrapped comment on every access, so model edits to them show up
        /// without a refresh, though no change notification is raised.
        /// </summary>
        public string CommentId => _comment.CommentId;
        public string Username => _comment.Username;
        public string AvatarUrl => _comment.AvatarUrl;
        public string Content => _comment.Content;
        public DateTimeOffset CreatedDate => _comment.CreatedDate;
        /// <summary>
        /// Built once in the constructor; replies added to the model later do not appear here.
        /// </summary>
        public ObservableCollection<NewsCommentViewModel> Replies { get; }
        
        private int _likesCount;
        public int LikesCount
        {
            get => _likesCount;
            set => this.RaiseAndSetIfChanged(ref _likesCount, value);
        }

        private bool _isLikedByUser;
        public bool IsLikedByUser
        {
            get => _isLikedByUser;
            set => this.RaiseAndSetIfChanged(ref _isLikedByUser, value);
        }
        private string _likeIcon = string.Empty;
        public string LikeIcon
        {
            get => _likeIcon;
            set => this.RaiseAndSetIfChanged(ref _likeIcon, value);
        }

        /// <summary>
        /// Gray is used only until the constructor calls UpdateLikeDisplay.
        /// </summary>
        private ISolidColorBrush _likeIconColor = Brushes.Gray;
        public ISolidColorBrush LikeIconColor
        {
            get => _likeIconColor;
            set => this.RaiseAndSetIfChanged(ref _likeIconColor, value);
        }

        public NewsCommentViewModel(NewsComment comment)
        {
            _comment = comment;
            LikesCount = comment.LikesCount;
            IsLikedByUser = comment.IsLikedByUser;
            // Each reply is wrapped recursively, so nested replies get their own view models at
            // every depth.
            Replies = new ObservableCollection<NewsCommentViewModel>(
                comment.Replies.Select(reply => new NewsCommentViewModel(reply)));
            
            UpdateLikeDisplay();
        }

        /// <summary>
        /// Sets only the like color: red when liked by the user, light gray otherwise.
        /// </summary>
        public void UpdateLikeDisplay()
        {
            LikeIconColor = new SolidColorBrush(IsLikedByUser ? Colors.Red : Colors.LightGray);
        }

        /// <summary>
        /// Copies the count and the liked flag back from the model and then updates the color;
        /// ToggleCommentLike calls it after changing the model.
        /// </summary>
        public void RefreshFromModel()
        {
            LikesCount = _comment.LikesCount;
            IsLikedByUser = _comment.IsLikedByUser;
            UpdateLikeDisplay();
        }
    }
}
