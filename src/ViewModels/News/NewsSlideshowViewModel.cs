/*
 * Runs a news slideshow panel: it takes NewsContent from the news service's events (or from
 * LoadNewsAsync), copies the items into MainNewsElements, and copies the item at CurrentNewsIndex
 * into flat bindable News_* properties for the view. Three DispatcherTimers drive it. The
 * slideshow timer advances the index, the progress timer turns the time since _slideStartTime into
 * the indicator fill, and the countdown timer refreshes the day/hour/minute/second digits for
 * slides with a countdown. Every manual navigation pauses playback and then resets the slide start
 * time and progress. Images load into one of two Image controls, so the view has to call
 * SetImageControls before any image can appear.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.Models;
using GameLauncher.Models.News;
using GameLauncher.Models.Patcher;
using GameLauncher.Services.Analytics;
using GameLauncher.Services.Configuration;
using GameLauncher.Services.Navigation;
using GameLauncher.Services.News;
using GameLauncher.ViewModels.Base;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using AnimatedImage.Avalonia;
using System.Linq;

namespace GameLauncher.ViewModels.News
{
    using App = global::GameLauncher.App;
    /// <summary>
    /// ViewModel for NewsSlideshowControl
    /// </summary>
    public class NewsSlideshowViewModel : ControlViewModelBase
    {
        /// <summary>
        /// Null when the parameterless constructor is used; then no fetch events are subscribed,
        /// and LoadNewsAsync passes null content, which ends in ClearNews.
        /// </summary>
        private readonly INewsService? _newsService;
        private readonly ILogger<NewsSlideshowViewModel>? _logger;
        /// <summary>
        /// Only read to get the current app id for analytics and URL tracking; while it is unset
        /// that id is passed as null.
        /// </summary>
        private MainWindow? _mainWindow;
        
        /// <summary>
        /// Created lazily by PlaySlideshow, kept and restarted across pause/play, and discarded
        /// only by StopSlideshow.
        /// </summary>
        private DispatcherTimer? _slideshowTimer;
        /// <summary>
        /// Ticks every 50 ms while playing and recomputes SlideshowProgressPercent from
        /// _slideStartTime; it shares the slideshow timer's lifetime.
        /// </summary>
        private DispatcherTimer? _progressTimer;
        /// <summary>
        /// Recreated each time a slide with a countdown is shown, and stopped when a slide without
        /// one is shown or the target passes.
        /// </summary>
        private DispatcherTimer? _countdownTimer;
        /// <summary>
        /// Target instant of the current countdown slide, read by UpdateCountdownDisplay on every
        /// tick; it is only assigned, never cleared, by UpdateDisplayProperties.
        /// </summary>
        private DateTimeOffset? _countdownTarget;
        private const int PROGRESS_UPDATE_INTERVAL_MS = 50;
        /// <summary>
        /// Fallback image handed to the image loader for when the news image URL cannot be loaded.
        /// </summary>
        private const string DEFAULT_NEWS_IMAGE = "pack://application:,,,/Resources/Images/Game Launcher Logos/Game Launcher - 2K Full Logo with Background.png";
        /// <summary>
        /// True only while SlideshowTimer_Tick changes the index, so SelectNewsIndex calls
        /// triggered by that change are ignored instead of pausing playback.
        /// </summary>
        private bool _isChangingIndexProgrammatically;
        /// <summary>
        /// Start of the current slide's interval; the progress timer measures elapsed time from
        /// here, so each navigation path resets it together with the progress value.
        /// </summary>
        private DateTime _slideStartTime = DateTime.Now;
        
        #region Properties - Individual News Element Display
        
        /// <summary>
        /// Whether the news section is visible
        /// </summary>
        public bool News_Visible
        {
            get => _News_Visible;
            set => this.RaiseAndSetIfChanged(ref _News_Visible, value);
        }
        private bool _News_Visible;
        
        /// <summary>
        /// Header text
        /// </summary>
        public string News_Header
        {
            get => _News_Header;
            set => this.RaiseAndSetIfChanged(ref _News_Header, value);
        }
        private string _News_Header = string.Empty;
        
        /// <summary>
        /// Title text
        /// </summary>
        public string News_Title
        {
            get => _News_Title;
            set => this.RaiseAndSetIfChanged(ref _News_Title, value);
        }
        private string _News_Title = string.Empty;
        
        /// <summary>
        /// Subtitle text
        /// </summary>
        public string News_SubTitle
        {
            get => _News_SubTitle;
            set => this.RaiseAndSetIfChanged(ref _News_SubTitle, value);
        }
        private string _News_SubTitle = string.Empty;
        
        /// <summary>
        /// Date text
        /// </summary>
        public string News_Date
        {
            get => _News_Date;
            set => this.RaiseAndSetIfChanged(ref _News_Date, value);
        }
        private string _News_Date = string.Empty;
        
        /// <summary>
        /// Content/description text
        /// </summary>
        public string News_Content
        {
            get => _News_Content;
            set => this.RaiseAndSetIfChanged(ref _News_Content, value);
        }
        private string _News_Content = string.Empty;
        
        /// <summary>
        /// Button label
        /// </summary>
        public string News_ButtonContent
        {
            get => _News_ButtonContent;
            set => this.RaiseAndSetIfChanged(ref _News_ButtonContent, value);
        }
        /// <summary>
        /// Matches the fallback label UpdateDisplayProperties uses when a news item has no
        /// ButtonLabel.
        /// </summary>
        private string _News_ButtonContent = "Read More";
        
        /// <summary>
        /// Whether a custom button URL is defined
        /// </summary>
        public bool News_HasButtonUrl
        {
            get => _News_HasButtonUrl;
            set => this.RaiseAndSetIfChanged(ref _News_HasButtonUrl, value);
        }
        private bool _News_HasButtonUrl;
        
        /// <summary>
        /// Video/GIF URL
        /// </summary>
        public Uri? News_Video_Source
        {
            get => _News_Video_Source;
            set => this.RaiseAndSetIfChanged(ref _News_Video_Source, value);
        }
        private Uri? _News_Video_Source;
        
        /// <summary>
        /// Whether video/GIF is visible
        /// </summary>
        public bool News_Video_Visible
        {
            get => _News_Video_Visible;
            set => this.RaiseAndSetIfChanged(ref _News_Video_Visible, value);
        }
        private bool _News_Video_Visible;
        
        /// <summary>
        /// Whether to use horizontal layout (image on top, text below)
        /// </summary>
        public bool News_UseHorizontalLayout
        {
            get => _News_UseHorizontalLayout;
            set => this.RaiseAndSetIfChanged(ref _News_UseHorizontalLayout, value);
        }
        private bool _News_UseHorizontalLayout;
        
        /// <summary>
        /// URL of the current news image
        /// </summary>
        public string News_ImageUrl
        {
            get => _News_ImageUrl;
            set => this.RaiseAndSetIfChanged(ref _News_ImageUrl, value);
        }
        private string _News_ImageUrl = string.Empty;
        
        /// <summary>
        /// Whether an image was loaded
        /// </summary>
        public bool News_HasImage
        {
            get => _News_HasImage;
            set => this.RaiseAndSetIfChanged(ref _News_HasImage, value);
        }
        private bool _News_HasImage;
        
        /// <summary>
        /// Image opacity
        /// </summary>
        public double News_ImageOpacity
        {
            get => _News_ImageOpacity;
            set => this.RaiseAndSetIfChanged(ref _News_ImageOpacity, value);
        }
        /// <summary>
        /// Starts at 0 and is set by the image loader's callback: 1 when the image loaded, 0 when
        /// it failed.
        /// </summary>
        private double _News_ImageOpacity;
        
        /// <summary>
        /// Whether the image is loading
        /// </summary>
        public bool News_IsLoadingImage
        {
            get => _News_IsLoadingImage;
            set => this.RaiseAndSetIfChanged(ref _News_IsLoadingImage, value);
        }
        private bool _News_IsLoadingImage;
        
        /// <summary>
        /// Header is visible
        /// </summary>
        public bool News_HeaderIsVisible
        {
            get => _News_HeaderIsVisible;
            set
            {
                // News_ContentHeight and News_HorizontalOverlayVisible are computed from these
                // visibility flags and have no backing field, so each flag setter must raise their
                // change notifications itself or bound views keep stale values.
                this.RaiseAndSetIfChanged(ref _News_HeaderIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
                this.RaisePropertyChanged(nameof(News_HorizontalOverlayVisible));
            }
        }
        private bool _News_HeaderIsVisible = true;
        
        /// <summary>
        /// Title is visible
        /// </summary>
        public bool News_TitleIsVisible
        {
            get => _News_TitleIsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _News_TitleIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
                this.RaisePropertyChanged(nameof(News_HorizontalOverlayVisible));
            }
        }
        private bool _News_TitleIsVisible = true;
        
        /// <summary>
        /// Subtitle is visible
        /// </summary>
        public bool News_SubTitleIsVisible
        {
            get => _News_SubTitleIsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _News_SubTitleIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
                this.RaisePropertyChanged(nameof(News_HorizontalOverlayVisible));
            }
        }
        private bool _News_SubTitleIsVisible = true;
        
        /// <summary>
        /// Date is visible
        /// </summary>
        public bool News_DateIsVisible
        {
            get => _News_DateIsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _News_DateIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
                this.RaisePropertyChanged(nameof(News_HorizontalOverlayVisible));
            }
        }
        private bool _News_DateIsVisible = true;
        
        /// <summary>
        /// Button is visible
        /// </summary>
        public bool News_ButtonIsVisible
        {
            get => _News_ButtonIsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _News_ButtonIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
            }
        }
        private bool _News_ButtonIsVisible = true;
        
        /// <summary>
        /// Countdown is visible
        /// </summary>
        public bool News_CountdownIsVisible
        {
            get => _News_CountdownIsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _News_CountdownIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
                this.RaisePropertyChanged(nameof(News_HorizontalOverlayVisible));
            }
        }
        private bool _News_CountdownIsVisible;
        
        /// <summary>
        /// Countdown days text
        /// </summary>
        public string News_CountdownDays
        {
            get => _News_CountdownDays;
            set => this.RaiseAndSetIfChanged(ref _News_CountdownDays, value);
        }
        /// <summary>
        /// Each countdown part is a two-digit string; "00" is shown when there is no target or the
        /// target has passed.
        /// </summary>
        private string _News_CountdownDays = "00";
        
        /// <summary>
        /// Countdown hours text
        /// </summary>
        public string News_CountdownHours
        {
            get => _News_CountdownHours;
            set => this.RaiseAndSetIfChanged(ref _News_CountdownHours, value);
        }
        private string _News_CountdownHours = "00";
        
        /// <summary>
        /// Countdown minutes text
        /// </summary>
        public string News_CountdownMinutes
        {
            get => _News_CountdownMinutes;
            set => this.RaiseAndSetIfChanged(ref _News_CountdownMinutes, value);
        }
        private string _News_CountdownMinutes = "00";
        
        /// <summary>
        /// Countdown seconds text
        /// </summary>
        public string News_CountdownSeconds
        {
            get => _News_CountdownSeconds;
            set => this.RaiseAndSetIfChanged(ref _News_CountdownSeconds, value);
        }
        private string _News_CountdownSeconds = "00";
        
        /// <summary>
        /// Whether horizontal overlay container is visible (any element visible)
        /// </summary>
        public bool News_HorizontalOverlayVisible => 
            News_HeaderIsVisible || News_TitleIsVisible || News_SubTitleIsVisible || News_DateIsVisible || News_CountdownIsVisible;
        
        /// <summary>
        /// Calculated content height based on visible elements
        /// Total height: 306px
        /// Element heights: Header=21px, Title=30px, SubTitle=21px, Date=17px, Line=6px, Countdown=30px
        /// Returns remaining height after visible elements
        /// </summary>
        public double News_ContentHeight
        {
            get
            {
                // Starts from the fixed panel height and subtracts each visible element. Example:
                // with all six visible, 306-21-30-21-17-30-6 = 181; without countdown and
                // separator it is 217. With these heights the result stays between 181 and 306.
                double height = 306;
                
                if (News_HeaderIsVisible) height -= 21;
                if (News_TitleIsVisible) height -= 30;
                if (News_SubTitleIsVisible) height -= 21;
                if (News_DateIsVisible) height -= 17;
                if (News_CountdownIsVisible) height -= 30;
                if (News_LineSeparationIsVisible) height -= 6;
                
                // Ensure minimum height of 100 to show content
                return Math.Max(100, height);
            }
        }
        
        /// <summary>
        /// Line separator is visible
        /// </summary>
        public bool News_LineSeparationIsVisible
        {
            get => _News_LineSeparationIsVisible;
            set
            {
                // Notifies News_ContentHeight because the separator's 6 px is part of that
                // calculation.
                this.RaiseAndSetIfChanged(ref _News_LineSeparationIsVisible, value);
                this.RaisePropertyChanged(nameof(News_ContentHeight));
            }
        }
        private bool _News_LineSeparationIsVisible = true;
        
        /// <summary>
        /// Subtitle text foreground color
        /// </summary>
        public IBrush News_SubTitleForeground
        {
            get => _News_SubTitleForeground;
            set => this.RaiseAndSetIfChanged(ref _News_SubTitleForeground, value);
        }
        /// <summary>
        /// One shared brush, used both as the default and as the fallback when a custom subtitle
        /// colour fails to parse.
        /// </summary>
        private static readonly SolidColorBrush DefaultSubTitleBrush = new SolidColorBrush(Color.Parse("#a78bfa"), 1);
        private IBrush _News_SubTitleForeground = DefaultSubTitleBrush;
        
        #endregion Properties - Individual News Element Display
        
        #region Properties - Slideshow Controls
        
        /// <summary>
        /// Collection of all MainNews elements
        /// </summary>
        public ObservableCollection<MainNews> MainNewsElements
        {
            get => _MainNewsElements;
            set => this.RaiseAndSetIfChanged(ref _MainNewsElements, value);
        }
        /// <summary>
        /// LoadNewsContent and ClearNews clear and refill this same instance instead of replacing
        /// it, so controls bound to the collection see item changes.
        /// </summary>
        private ObservableCollection<MainNews> _MainNewsElements = new ObservableCollection<MainNews>();
        
        /// <summary>
        /// Currently visible news element
        /// </summary>
        public MainNews? CurrentNewsElement
        {
            get => _CurrentNewsElement;
            set => this.RaiseAndSetIfChanged(ref _CurrentNewsElement, value);
        }
        private MainNews? _CurrentNewsElement;
        
        /// <summary>
        /// Current index in the slideshow
        /// </summary>
        public int CurrentNewsIndex
        {
            get => _CurrentNewsIndex;
            // Setting the index only raises change notification; callers must also call
            // UpdateCurrentNewsElement for CurrentNewsElement and the display properties to
            // follow.
            set => this.RaiseAndSetIfChanged(ref _CurrentNewsIndex, value);
        }
        private int _CurrentNewsIndex;
        
        /// <summary>
        /// Whether the slideshow is playing
        /// </summary>
        public bool IsSlideshowPlaying
        {
            get => _IsSlideshowPlaying;
            set => this.RaiseAndSetIfChanged(ref _IsSlideshowPlaying, value);
        }
        private bool _IsSlideshowPlaying;
        
        /// <summary>
        /// Whether news are available
        /// </summary>
        public bool HasNews
        {
            get => _HasNews;
            set => this.RaiseAndSetIfChanged(ref _HasNews, value);
        }
        private bool _HasNews;
        
        /// <summary>
        /// Play/pause button text
        /// </summary>
        public string PlayPauseButtonText
        {
            get => _PlayPauseButtonText;
            set => this.RaiseAndSetIfChanged(ref _PlayPauseButtonText, value);
        }
        private string _PlayPauseButtonText = "Play";
        
        /// <summary>
        /// Index text (e.g., "1/3")
        /// </summary>
        public string CurrentIndexText
        {
            get => _CurrentIndexText;
            set => this.RaiseAndSetIfChanged(ref _CurrentIndexText, value);
        }
        private string _CurrentIndexText = "0/0";
        
        /// <summary>
        /// Whether slideshow controls should be visible
        /// </summary>
        public bool ShowSlideshowControls
        {
            get => _ShowSlideshowControls;
            set => this.RaiseAndSetIfChanged(ref _ShowSlideshowControls, value);
        }
        private bool _ShowSlideshowControls;
        
        /// <summary>
        /// Progress bar percentage (0-100)
        /// </summary>
        public double SlideshowProgressPercent
        {
            get => _SlideshowProgressPercent;
            set
            {
                // ProgressBarWidth is derived from this percentage, so its notification is raised
                // with every progress change.
                this.RaiseAndSetIfChanged(ref _SlideshowProgressPercent, value);
                this.RaisePropertyChanged(nameof(ProgressBarWidth));
            }
        }
        private double _SlideshowProgressPercent;
        
        /// <summary>
        /// Play/pause button icon (FontAwesome)
        /// </summary>
        public string PlayPauseButtonIcon
        {
            get => _PlayPauseButtonIcon;
            set => this.RaiseAndSetIfChanged(ref _PlayPauseButtonIcon, value);
        }
        private string _PlayPauseButtonIcon = "fa-play";
        
        /// <summary>
        /// Indicator width based on number of indicators (max 1160px, min 60px)
        /// </summary>
        public double IndicatorWidth
        {
            get
            {
                // Example: 9 items need 9×128 = 1152 px, which fits in 1160, so each is 120 px. 10
                // items need 1280, so each gets 1160/10 − 8 = 108 px. 20 items would get 50,
                // raised to the 60 px minimum.
                int count = MainNewsElements?.Count ?? 0;
                if (count == 0) return 120;
                
                const double maxWidth = 1160;
                const double indicatorSpacing = 4; // Margin between indicators
                const double minWidth = 60; // Minimum width for usability
                
                // If all indicators fit at hardcoded width (120px + 8px margin = 128px each)
                double hardcodedTotal = count * (120 + indicatorSpacing * 2);
                // Each indicator occupies its width plus 4 px margin on both sides, which is why
                // the spacing is doubled in both branches.
                if (hardcodedTotal <= maxWidth)
                    return 120;
                
                // Otherwise, divide available space equally
                double dynamicWidth = (maxWidth / count) - (indicatorSpacing * 2);
                
                // Apply minimum width
                return Math.Max(minWidth, dynamicWidth);
            }
        }
        
        /// <summary>
        /// Width of the progress bar fill (0-indicatorWidth)
        /// </summary>
        public double ProgressBarWidth
        {
            get
            {
                // Zero only after StopSlideshow resets progress to 0. Example: 50% of a 120 px
                // indicator gives 0.5 × 118 = 59 px, and the 0.1% start value gives 0.118, raised
                // to 1 px so the bar is visible at once.
                if (SlideshowProgressPercent <= 0)
                    return 0;
                
                // Subtract padding (1px left + 1px right)
                double availableWidth = IndicatorWidth - 2;
                double width = (SlideshowProgressPercent / 100.0) * availableWidth;
                return Math.Max(1, width); // Minimum 1px for visibility
            }
        }
        
        #endregion Properties - Slideshow Controls
        
        #region Constructor
        
        /// <summary>
        /// Parameterless form: fills placeholder text with no news service, and leaves
        /// OpenButtonUrlCommand null, because only the other constructor creates it.
        /// </summary>
        public NewsSlideshowViewModel()
        {
            // Default state
            News_Visible = true;
            News_Header = "LATEST NEWS";
            News_Title = "PATCH 1.0.0";
            News_SubTitle = "NOW AVAILABLE";
            News_Date = "14/06/22";
            News_Content = "THE CONTENT/IMAGES/VIDEO OF THESE ELEMENTS ARE GOT FROM HOST IN RUNTIME.\r\nBinary Diff updates\r\nNews/Feed and Alerts\r\n\r\nMulti-Language support\r\n\r\nAnd much more features, get more info!\r\n";
            News_ButtonContent = "More info...";
            News_Video_Visible = false;
            News_HeaderIsVisible = true;
            News_TitleIsVisible = true;
            News_SubTitleIsVisible = true;
            News_DateIsVisible = true;
            News_ButtonIsVisible = true;
            News_LineSeparationIsVisible = true;
        }
        
        /// <summary>
        /// Constructor with DI (for general use)
        /// </summary>
        public NewsSlideshowViewModel(INewsService newsService, ILogger<NewsSlideshowViewModel> logger) : this()
        {
            // Chains to the parameterless constructor first, so the placeholder text is set before
            // real news replaces it.
            _newsService = newsService;
            _logger = logger;
            
            // Initialize command
            OpenButtonUrlCommand = ReactiveCommand.Create(OpenButtonUrl);
            
            // The fetch handlers marshal their work to the UI thread when an Avalonia application
            // is running; Dispose removes these subscriptions.
            if (_newsService != null)
            {
                _newsService.NewsFetched += OnNewsFetched;
                _newsService.NewsFetchFailed += OnNewsFetchFailed;
            }
            
            _logger?.LogInformation("NewsSlideshowViewModel initialized");
        }
        
        #endregion
        
        /// <summary>
        /// Set the main window reference
        /// </summary>
        public void SetMainWindow(MainWindow mainWindow)
        {
            // Needed only for the app id sent with analytics and URL tracking from the detail and
            // button actions.
            _mainWindow = mainWindow;
        }
        
        /// <summary>
        /// Command that opens the button URL
        /// </summary>
        public ReactiveCommand<Unit, Unit>? OpenButtonUrlCommand
        {
            get => _OpenButtonUrlCommand;
            set => this.RaiseAndSetIfChanged(ref _OpenButtonUrlCommand, value);
        }
        private ReactiveCommand<Unit, Unit>? _OpenButtonUrlCommand;
        
        #region Methods
        
        /// <summary>
        /// Toggles play/pause state
        /// </summary>
        public void ToggleSlideshow()
        {
            // Unlike TogglePlayPause it has no count check here, but PlaySlideshow itself returns
            // early with no news or a single item.
            if (IsSlideshowPlaying)
            {
                PauseSlideshow();
            }
            else
            {
                PlaySlideshow();
            }
        }
        
        /// <summary>
        /// Navigate to next news element
        /// </summary>
        public void NextNews()
        {
            // HasNews is true only when the collection has items, which keeps the modulo below
            // from dividing by zero.
            if (!HasNews) return;
            
            if (IsSlideshowPlaying)
                PauseSlideshow();
                
            // Wraps forward: with 3 items, index 2 becomes (2+1) % 3 = 0.
            CurrentNewsIndex = (CurrentNewsIndex + 1) % MainNewsElements.Count;
            UpdateCurrentNewsElement();
            _slideStartTime = DateTime.Now;
            // Because playback was paused above, progress stays at this 0.1% (1 px) until the user
            // plays again.
            SlideshowProgressPercent = 0.1;
        }
        
        /// <summary>
        /// Navigate to previous news element
        /// </summary>
        public void PreviousNews()
        {
            if (!HasNews) return;
            
            if (IsSlideshowPlaying)
                PauseSlideshow();
                
            // Adding Count before the modulo keeps the result non-negative: with 3 items, index 0
            // becomes (0−1+3) % 3 = 2.
            CurrentNewsIndex = (CurrentNewsIndex - 1 + MainNewsElements.Count) % MainNewsElements.Count;
            UpdateCurrentNewsElement();
            _slideStartTime = DateTime.Now;
            SlideshowProgressPercent = 0.1;
        }
        
        /// <summary>
        /// Jump to specific news element by index
        /// </summary>
        public void SelectNewsIndex(int index)
        {
            App.LogErrorToFile($"ViewModel.SelectNewsIndex() called - index={index}, CurrentNewsIndex={CurrentNewsIndex}, _isChangingIndexProgrammatically={_isChangingIndexProgrammatically}");
            // Out-of-range indices and an empty slideshow are ignored without changing state.
            if (!HasNews || index < 0 || index >= MainNewsElements.Count)
            {
                App.LogErrorToFile($"ViewModel.SelectNewsIndex() - ABORTED (invalid index or no news)");
                return;
            }
            
            // Skip if this is a programmatic change (from timer)
            if (_isChangingIndexProgrammatically)
            {
                // A call that arrives while SlideshowTimer_Tick is changing the index returns
                // here, so an automatic advance does not pause the slideshow or reload the slide a
                // second time.
                App.LogErrorToFile($"ViewModel.SelectNewsIndex() - SKIPPED (programmatic change in progress)");
                return;
            }
                
            // Pause slideshow when user manually selects an indicator
            if (IsSlideshowPlaying)
            {
                App.LogErrorToFile($"ViewModel.SelectNewsIndex() - Pausing slideshow (manual selection)");
                PauseSlideshow();
            }
            
            // Update CurrentNewsIndex if different (avoids double call)
            if (CurrentNewsIndex != index)
            {
                // Skipping an identical assignment avoids raising the index notification again for
                // the slide already shown.
                App.LogErrorToFile($"ViewModel.SelectNewsIndex() - Updating CurrentNewsIndex from {CurrentNewsIndex} to {index}");
                CurrentNewsIndex = index;
            }
            
            // Runs even when the index was unchanged, so selecting the current slide reloads its
            // image and restarts its progress.
            UpdateCurrentNewsElement();
            _slideStartTime = DateTime.Now;
            SlideshowProgressPercent = 0.1;
            App.LogErrorToFile($"ViewModel.SelectNewsIndex() - COMPLETED - CurrentNewsIndex={CurrentNewsIndex}, CurrentTitle={News_Title}");
        }
        
        /// <summary>
        /// Reads the service's current content and applies it straight away; with no service the
        /// content is null and the panel is cleared.
        /// </summary>
        public async Task LoadNewsAsync()
        {
            try
            {
                var newsContent = _newsService?.CurrentNewsContent;
                LoadNewsContent(newsContent);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading news");
            }
        }
        
        /// <summary>
        /// Loads news content and updates the view state (slideshow or clear)
        /// </summary>
        public void LoadNewsContent(NewsContent? newsContent)
        {
            // Both a null list and an empty list fall through to ClearNews.
            if (newsContent?.News != null && newsContent.News.Any())
            {
                _logger?.LogInformation($"Loading {newsContent.News.Count} news elements");
                
                // Clear existing
                MainNewsElements.Clear();
                
                // Add all news elements
                foreach (var news in newsContent.News)
                {
                    // Items are added one by one into the existing collection rather than by
                    // swapping in a new collection.
                    MainNewsElements.Add(news);
                }
                
                // Set before UpdateCurrentNewsElement, which refuses to show anything while
                // HasNews is false.
                HasNews = MainNewsElements.Count > 0;
                CurrentNewsIndex = 0;
                // Navigation controls only make sense with two or more slides; PlaySlideshow uses
                // the same threshold. Loading does not start playback itself.
                ShowSlideshowControls = MainNewsElements.Count > 1;
                
                // Initialize progress for immediate visibility
                _slideStartTime = DateTime.Now;
                // Progress and IndicatorWidth are refreshed before the first slide is shown,
                // because the item count may have changed.
                SlideshowProgressPercent = 0.1;
                
                // Notify that IndicatorWidth has changed (count changed)
                this.RaisePropertyChanged(nameof(IndicatorWidth));
                
                // Show first news element
                UpdateCurrentNewsElement();
            }
            else
            {
                _logger?.LogInformation("No news elements to display");
                // Empty or missing content hides the panel entirely rather than keeping the
                // previous slides.
                ClearNews();
            }
        }
        
        /// <summary>
        /// Clears all news and stops slideshow
        /// </summary>
        public void ClearNews()
        {
            _logger?.LogInformation("Clearing news content");
            
            // Stops and discards the timers before the collection is emptied; a slideshow tick on
            // an empty collection would divide by zero in its modulo.
            StopSlideshow();
            
            MainNewsElements.Clear();
            CurrentNewsElement = null;
            CurrentNewsIndex = 0;
            HasNews = false;
            // Hides the panel; UpdateCurrentNewsElement sets it visible again when news loads.
            News_Visible = false;
            ShowSlideshowControls = false;
            
            // Clear loaded images tracking
            _loadedImages.Clear();
            
            // Runs after HasNews is false, so the text becomes "0/0".
            UpdateIndexText();
            
            // Notify that IndicatorWidth has changed
            this.RaisePropertyChanged(nameof(IndicatorWidth));
        }
        
        #endregion
        
        #region Video Methods
        
        public void News_SetVideo(Uri url)
        {
            // Only sets the source; visibility is controlled separately through
            // News_Video_Visible.
            News_Video_Source = url;
        }
        
        #endregion
        
        #region Image Methods
        
        /// <summary>
        /// Sets the Image control references for targeted image loading
        /// </summary>
        public void SetImageControls(Image newsImage, Image newsImageHorizontal)
        {
            // Must be called by the view before images can load; until then LoadNewsImageAsync
            // logs a warning and returns without loading.
            _newsImageControl = newsImage;
            _newsImageHorizontalControl = newsImageHorizontal;
        }
        
        /// <summary>
        /// Keyed by image URL and marked after each load request; ClearNews empties it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, bool> _loadedImages = new();
        private Image? _newsImageControl;
        private Image? _newsImageHorizontalControl;

        /// <summary>
        /// Load news image from URL (supports both regular images and animated GIFs)
        /// </summary>
        private async Task LoadNewsImageAsync(string imageUrl)
        {
            try
            {
                // The URL is recorded before the empty check, so an empty string is stored when a
                // slide has no image.
                News_IsLoadingImage = true;
                News_ImageUrl = imageUrl;
                
                if (string.IsNullOrWhiteSpace(imageUrl))
                {
                    // Picks the control for the current layout, which UpdateDisplayProperties has
                    // already set for the new slide; only that control is cleared.
                    var targetControlClear = News_UseHorizontalLayout ? _newsImageHorizontalControl : _newsImageControl;
                    if (targetControlClear != null)
                    {
                        // Dispose old bitmap before clearing
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            Utility.DisposeOldImageSource(targetControlClear);
                            ImageBehavior.SetAnimatedSource(targetControlClear, null);
                        });
                    }
                    
                    News_HasImage = false;
                    News_IsLoadingImage = false;
                    return;
                }
                
                // Use the URL directly without cache-buster
                var urlToLoad = imageUrl;
                
                // Determine which control to use based on layout
                var targetControl = News_UseHorizontalLayout ? _newsImageHorizontalControl : _newsImageControl;
                var controlName = News_UseHorizontalLayout ? "Horizontal" : "SideBySide";
                
                if (targetControl == null)
                {
                    // Without a target control there is nowhere to put the image, so the method
                    // ends with the loading flag reset.
                    _logger?.LogWarning($"Target control ({controlName}) not set. Call SetImageControls from View first.");
                    News_IsLoadingImage = false;
                    return;
                }
                
                // Dispose old bitmap and clear on UI thread before loading new image
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // The old source is disposed and removed on the UI thread, and awaited, so it
                    // is gone before the new load begins.
                    Utility.DisposeOldImageSource(targetControl);
                    ImageBehavior.SetAnimatedSource(targetControl, null);
                });
                
                // The outcome arrives through the callback, which sets News_HasImage and full or
                // zero opacity; the default logo path is passed as the fallback source.
                Utility.LoadImageWithGifSupportAndMirrorFallbackAsync(
                    urlToLoad, 
                    targetControl,
                    DEFAULT_NEWS_IMAGE,
                    success =>
                    {
                        News_HasImage = success;
                        News_ImageOpacity = success ? 1 : 0;
                    });
                
                News_IsLoadingImage = false;
                
                // Mark this URL as loaded
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    // The URL is non-empty here because the empty case returned earlier.
                    _loadedImages[imageUrl] = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from clearing or starting the load is logged, and the loading flag
                // is reset so the view does not stay in a loading state.
                _logger?.LogError(ex, "Error loading news image");
                News_IsLoadingImage = false;
            }
        }
        
        #endregion
        
        #region Slideshow Control Methods
        
        /// <summary>
        /// Toggles between play and pause
        /// </summary>
        public void TogglePlayPause()
        {
            // Starting is only tried with at least two slides; with one or none this method does
            // nothing while paused.
            if (IsSlideshowPlaying)
                PauseSlideshow();
            else if (HasNews && MainNewsElements.Count > 1)
                PlaySlideshow();
        }
        
        /// <summary>
        /// Starts the slideshow timer
        /// </summary>
        public void PlaySlideshow()
        {
            App.LogErrorToFile($"ViewModel.PlaySlideshow() called - HasNews={HasNews}, Count={MainNewsElements.Count}");
            // A single slide has nothing to cycle to, so playback never starts for it.
            if (!HasNews || MainNewsElements.Count <= 1)
            {
                App.LogErrorToFile($"ViewModel.PlaySlideshow() - ABORTED (no news or single element)");
                return;
            }
            
            _logger?.LogInformation("Starting slideshow");
            
            IsSlideshowPlaying = true;
            PlayPauseButtonText = "Pause";
            PlayPauseButtonIcon = "fa-pause";
            App.LogErrorToFile($"ViewModel.PlaySlideshow() - Set IsSlideshowPlaying=true, Icon=fa-pause");
            
            // Get interval from config (in milliseconds)
            int intervalMs = (Models.Patcher.LauncherConfig.SlideShowInterval > 0
                ? Models.Patcher.LauncherConfig.SlideShowInterval
                : 5) * 1000;
            
            // Create/configure slideshow timer
            if (_slideshowTimer == null)
            {
                // The interval is the configured SlideShowInterval in seconds, or 5 seconds when
                // that value is zero or negative; for example 8 gives 8000 ms.
                _slideshowTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(intervalMs)
                };
                _slideshowTimer.Tick += SlideshowTimer_Tick;
            }
            else
            {
                // The interval is reapplied on every play, so a changed configuration value takes
                // effect the next time playback starts.
                _slideshowTimer.Interval = TimeSpan.FromMilliseconds(intervalMs);
            }
            
            // Create progress timer for smooth progress bar
            if (_progressTimer == null)
            {
                // The 50 ms period only controls how smoothly the bar moves; its value is always
                // computed from elapsed time, so the number of ticks does not matter.
                _progressTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(50) // Higher frequency for smooth progress
                };
                _progressTimer.Tick += ProgressTimer_Tick;
            }
            
            // Progress restarts from this moment, so resuming after a pause begins the bar again
            // from zero.
            _slideStartTime = DateTime.Now;
            _slideshowTimer.Start();
            _progressTimer.Start();
            App.LogErrorToFile($"ViewModel.PlaySlideshow() - Timers started (_slideshowTimer.IsEnabled={_slideshowTimer.IsEnabled}, _progressTimer.IsEnabled={_progressTimer.IsEnabled})");
            
            // Initialize progress to minimum for immediate visibility
            if (SlideshowProgressPercent <= 0)
            {
                SlideshowProgressPercent = 0.1;
            }
            App.LogErrorToFile($"ViewModel.PlaySlideshow() - COMPLETED - IsSlideshowPlaying={IsSlideshowPlaying}, Progress={SlideshowProgressPercent}");
        }
        
        /// <summary>
        /// Pauses the slideshow
        /// </summary>
        public void PauseSlideshow()
        {
            App.LogErrorToFile($"ViewModel.PauseSlideshow() called - Current IsSlideshowPlaying={IsSlideshowPlaying}");
            _logger?.LogInformation("Pausing slideshow");
            
            // Pause only stops the timers and keeps them for the next PlaySlideshow; progress is
            // left where it was.
            IsSlideshowPlaying = false;
            PlayPauseButtonText = "Play";
            PlayPauseButtonIcon = "fa-play";
            
            _slideshowTimer?.Stop();
            _progressTimer?.Stop();
            App.LogErrorToFile($"ViewModel.PauseSlideshow() - COMPLETED");
        }
        
        /// <summary>
        /// Stops the slideshow and resets
        /// </summary>
        public void StopSlideshow()
        {
            _logger?.LogInformation("Stopping slideshow");
            
            IsSlideshowPlaying = false;
            PlayPauseButtonText = "Play";
            PlayPauseButtonIcon = "fa-play";
            // Zero makes ProgressBarWidth return 0, unlike the 0.1 used elsewhere, which always
            // shows at least 1 px.
            SlideshowProgressPercent = 0;
            
            if (_slideshowTimer != null)
            {
                _slideshowTimer.Stop();
                // Handlers are detached before the timers are dropped so a stopped timer cannot
                // call back into this instance.
                _slideshowTimer.Tick -= SlideshowTimer_Tick;
                _slideshowTimer = null;
            }
            
            if (_progressTimer != null)
            {
                _progressTimer.Stop();
                _progressTimer.Tick -= ProgressTimer_Tick;
                _progressTimer = null;
            }
        }
        
        private void SlideshowTimer_Tick(object? sender, EventArgs e)
        {
            // Set only for the duration of this advance; see SelectNewsIndex for the calls it
            // suppresses.
            _isChangingIndexProgrammatically = true;
            // Wraps forward like NextNews, but without pausing, so playback continues.
            CurrentNewsIndex = (CurrentNewsIndex + 1) % MainNewsElements.Count;
            UpdateCurrentNewsElement();
            _slideStartTime = DateTime.Now;
            SlideshowProgressPercent = 0.1; // Reset to minimum for immediate visibility
            // Cleared after the slide, start time and progress are all updated.
            _isChangingIndexProgrammatically = false;
        }
        
        private void ProgressTimer_Tick(object? sender, EventArgs e)
        {
            // The interval is read again on every tick with the same 5-second default. Example:
            // interval 5 s and 2500 ms elapsed gives 2500/5000×100 = 50%.
            var currentInterval = Models.Patcher.LauncherConfig.SlideShowInterval > 0
                ? Models.Patcher.LauncherConfig.SlideShowInterval
                : 5;
            int intervalMs = currentInterval * 1000;
            double elapsed = (DateTime.Now - _slideStartTime).TotalMilliseconds;
            double progress = (elapsed / intervalMs) * 100;
            // Clamped to 0.1–100, so the bar never drops to 0 and stays full if the advance comes
            // slightly late.
            SlideshowProgressPercent = Math.Min(100, Math.Max(0.1, progress));
        }
        
        #endregion
        
        
        private void UpdateCurrentNewsElement()
        {
            App.LogErrorToFile($"ViewModel.UpdateCurrentNewsElement() - CurrentNewsIndex={CurrentNewsIndex}, HasNews={HasNews}, Count={MainNewsElements.Count}");
            // An empty slideshow or an out-of-range index clears the current element and hides the
            // panel.
            if (!HasNews || CurrentNewsIndex < 0 || CurrentNewsIndex >= MainNewsElements.Count)
            {
                CurrentNewsElement = null;
                News_Visible = false;
                App.LogErrorToFile($"ViewModel.UpdateCurrentNewsElement() - ABORTED (no news or invalid index)");
                return;
            }
            
            // The display properties are filled from this element before the image load starts, so
            // the load uses the new slide's layout to pick its target control.
            CurrentNewsElement = MainNewsElements[CurrentNewsIndex];
            UpdateIndexText();
            
            // Update individual element display
            UpdateDisplayProperties(CurrentNewsElement);
            
            // Load image for current news
            if (CurrentNewsElement != null && !string.IsNullOrEmpty(CurrentNewsElement.ImageURL))
            {
                App.LogErrorToFile($"ViewModel.UpdateCurrentNewsElement() - Loading image: {CurrentNewsElement.ImageURL}");
                // The returned task is discarded; failures are logged inside LoadNewsImageAsync
                // rather than surfacing here.
                _ = LoadNewsImageAsync(CurrentNewsElement.ImageURL);
            }
            else
            {
                App.LogErrorToFile($"ViewModel.UpdateCurrentNewsElement() - No image URL, showing placeholder");
                // An empty URL takes the clearing path in LoadNewsImageAsync, which removes the
                // previous slide's image.
                _ = LoadNewsImageAsync(string.Empty);
            }
            App.LogErrorToFile($"ViewModel.UpdateCurrentNewsElement() - COMPLETED - Title={News_Title}");
            
            _logger?.LogDebug($"Current news element: {CurrentNewsIndex + 1}/{MainNewsElements.Count}");
        }
        
        private void UpdateDisplayProperties(MainNews news)
        {
            News_Visible = true;
            // Missing text fields become empty strings so bindings never receive null.
            News_Header = news.Header ?? string.Empty;
            News_Title = news.Title ?? string.Empty;
            News_SubTitle = news.Subtitle ?? string.Empty;
            // A missing date gives an empty string; otherwise the date is shown with an
            // abbreviated month, two-digit day and four-digit year.
            News_Date = news.Date?.ToString("MMM dd, yyyy") ?? string.Empty;
            News_Content = news.Content ?? string.Empty;
            // A blank or whitespace label falls back to "Read More".
            News_ButtonContent = string.IsNullOrWhiteSpace(news.ButtonLabel) ? "Read More" : news.ButtonLabel;
            News_ButtonIsVisible = news.ShowButton;
            News_HasButtonUrl = !string.IsNullOrWhiteSpace(news.ButtonUrl);
            
            News_HeaderIsVisible = news.ShowHeader;
            News_TitleIsVisible = news.ShowTitle;
            News_SubTitleIsVisible = news.ShowSubTitle;
            News_DateIsVisible = news.ShowDate;
            
            // Configure countdown timer
            if (news.UseCountdown && news.CountdownTarget != null)
            {
                News_CountdownIsVisible = true;
                // The target is stored before StartCountdownTimer, which shows the digits
                // immediately from this value.
                _countdownTarget = news.CountdownTarget;
                StartCountdownTimer();
            }
            else
            {
                News_CountdownIsVisible = false;
                // Only the timer stops; the last digits remain in the properties but are hidden by
                // the visibility flag above.
                StopCountdownTimer();
            }
            
            // The separator appears only when at least one heading element and the content are
            // both shown; for example title on and content off hides it.
            News_LineSeparationIsVisible = (news.ShowHeader || news.ShowTitle || news.ShowSubTitle || news.ShowDate) && news.ShowContent;
            
            // Horizontal layout
            News_UseHorizontalLayout = news.UseHorizontalImageLayout;
            
            // Visibility needs both the ShowVideo flag and a non-empty URL, independent of whether
            // the URL later parses as absolute.
            News_Video_Visible = news.ShowVideo && !string.IsNullOrEmpty(news.VideoURL);
            // A relative or malformed VideoURL leaves the video source empty for that slide.
            News_Video_Source = Uri.TryCreate(news.VideoURL, UriKind.Absolute, out var videoUri) ? videoUri : null;
            
            // Subtitle color
            if (news.UseSubtitleCustomColor && !string.IsNullOrEmpty(news.SubtitleColor))
            {
                try
                {
                    // Color.Parse throws on text it cannot read, and the catch below falls back to
                    // the default brush instead.
                    News_SubTitleForeground = new SolidColorBrush(Color.Parse(news.SubtitleColor), 1);
                }
                catch
                {
                    News_SubTitleForeground = DefaultSubTitleBrush; // Default #a78bfa
                }
            }
            else
            {
                News_SubTitleForeground = DefaultSubTitleBrush; // Default #a78bfa
            }
        }
        
        private void UpdateIndexText()
        {
            // Shown one-based: index 1 of 3 items gives "2/3".
            CurrentIndexText = HasNews ? $"{CurrentNewsIndex + 1}/{MainNewsElements.Count}" : "0/0";
        }
        
        /// <summary>
        /// Opens the detail page for the current news
        /// </summary>
        public void OpenCurrentNewsDetail()
        {
            if (CurrentNewsElement != null)
            {
                // The click is tracked before navigating, so it is recorded even if the navigation
                // below throws.
                AnalyticsService.TrackUiClick("link-news", $"news-detail-{CurrentNewsElement.NewsId}", CurrentNewsElement.Title, appId: _mainWindow?.CurrentApp?.App?.Id);
                try
                {
                    // Navigation failures are written to the error log and not rethrown, so a
                    // broken detail page does not take down the launcher.
                    NavigationService.Instance.NavigateToNewsDetail(CurrentNewsElement);
                }
                catch (Exception ex)
                {
                    App.LogErrorToFile($"[NewsSlideshowViewModel] Error navigating to news detail: {ex.Message}");
                }
            }
        }
        
        /// <summary>
        /// Opens the button URL (secondary action)
        /// </summary>
        private void OpenButtonUrl()
        {
            if (CurrentNewsElement != null)
            {
                // A blank ButtonUrl makes the button act like opening the detail page.
                if (!string.IsNullOrWhiteSpace(CurrentNewsElement.ButtonUrl))
                {
                    try
                    {
                        Utility.OpenURL(CurrentNewsElement.ButtonUrl, "link-news", $"news-button-{CurrentNewsElement.NewsId}", CurrentNewsElement.Title, appId: _mainWindow?.CurrentApp?.App?.Id);
                        _logger?.LogInformation($"Opening ButtonUrl: {CurrentNewsElement.ButtonUrl}");
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Error opening ButtonUrl");
                        App.LogErrorToFile($"[NewsSlideshowViewModel] Error opening ButtonUrl: {ex.Message}");
                    }
                }
                else
                {
                    // If no custom ButtonUrl, navigate to detail
                    OpenCurrentNewsDetail();
                }
            }
        }
        
        #region News Loading Handlers
        
        private void OnNewsFetched(object? sender, NewsContent? newsContent)
        {
            _logger?.LogInformation("News fetched event received");
            
            // InvokeAsync only queues the work, so the handler returns before the content is
            // applied; without a running Avalonia application the content is applied on the
            // calling thread.
            if (Application.Current != null)
            {
                // UI mode: dispatch to UI thread
                Dispatcher.UIThread.InvokeAsync(() => LoadNewsContent(newsContent));
            }
            else
            {
                // Non-UI mode: execute directly
                LoadNewsContent(newsContent);
            }
        }
        
        private void OnNewsFetchFailed(object? sender, EventArgs e)
        {
            _logger?.LogWarning("News fetch failed event received");
            
            // A failed fetch hides the panel and drops any previously loaded slides.
            if (Application.Current != null)
            {
                // UI mode: dispatch to UI thread
                Dispatcher.UIThread.InvokeAsync(() => ClearNews());
            }
            else
            {
                // Non-UI mode: execute directly
                ClearNews();
            }
        }
        
        #endregion
        
        #region IDisposable
        
        /// <summary>
        /// Stops all three timers and detaches from the service, whose events would otherwise keep
        /// calling into this instance.
        /// </summary>
        public void Dispose()
        {
            _logger?.LogInformation("Disposing NewsSlideshowViewModel");
            
            StopSlideshow();
            StopCountdownTimer();
            
            if (_newsService != null)
            {
                // Uses the same handler methods that were added in the constructor, so the removal
                // matches those subscriptions.
                _newsService.NewsFetched -= OnNewsFetched;
                _newsService.NewsFetchFailed -= OnNewsFetchFailed;
            }
        }
        
        #endregion
        
        #region Countdown
        
        private void StartCountdownTimer()
        {
            // Stops any earlier countdown first, so only one countdown timer exists at a time; the
            // immediate update shows correct digits without waiting for the first one-second tick.
            StopCountdownTimer();
            UpdateCountdownDisplay();
            
            _countdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _countdownTimer.Tick += OnCountdownTick;
            _countdownTimer.Start();
        }
        
        private void StopCountdownTimer()
        {
            if (_countdownTimer != null)
            {
                _countdownTimer.Stop();
                // Detached before being dropped so a stopped timer cannot update the digits again.
                _countdownTimer.Tick -= OnCountdownTick;
                _countdownTimer = null;
            }
        }
        
        private void OnCountdownTick(object? sender, EventArgs e)
        {
            UpdateCountdownDisplay();
        }
        
        private void UpdateCountdownDisplay()
        {
            // No target shows all zeros without touching the timer.
            if (_countdownTarget == null)
            {
                News_CountdownDays = "00";
                News_CountdownHours = "00";
                News_CountdownMinutes = "00";
                News_CountdownSeconds = "00";
                return;
            }
            
            // Both values are DateTimeOffset, so the subtraction accounts for the target's offset
            // against UTC.
            var remaining = _countdownTarget.Value - DateTimeOffset.UtcNow;
            
            // Once the target passes, the display stays at zeros and the timer stops itself; the
            // countdown remains visible.
            if (remaining <= TimeSpan.Zero)
            {
                News_CountdownDays = "00";
                News_CountdownHours = "00";
                News_CountdownMinutes = "00";
                News_CountdownSeconds = "00";
                StopCountdownTimer();
                return;
            }
            
            // The cast drops the fractional second. Example: 93784 s gives 93784/86400 = 1 day,
            // 7384/3600 = 2 h, 184/60 = 3 min and 4 s, shown as "01", "02", "03", "04".
            long totalSeconds = (long)remaining.TotalSeconds;
            // D2 sets a minimum of two digits, so a countdown of 100 days or more shows three
            // digits.
            News_CountdownDays = (totalSeconds / 86400).ToString("D2");
            News_CountdownHours = ((totalSeconds % 86400) / 3600).ToString("D2");
            News_CountdownMinutes = ((totalSeconds % 3600) / 60).ToString("D2");
            News_CountdownSeconds = (totalSeconds % 60).ToString("D2");
        }
        
        #endregion
    }
}
