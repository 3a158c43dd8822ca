using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using GameLauncher.ViewModels.Base;
using GameLauncher.Models.News;
using ReactiveUI;
using System.Globalization;

namespace GameLauncher.ViewModels.News
{
    using App = global::GameLauncher.App;
	// ViewModel for individual sub-news item with content display capabilities
	public class SubNewsViewModel : ControlViewModelBase
	{
		#region Private Fields

		private string _title = string.Empty;
		private string _subtitle = string.Empty;
		private string _date = string.Empty;
		private string _imageUrl = string.Empty;
		private string _interactionUrl = string.Empty;
		private bool _isContentVisible;
		private bool _isTitleVisible;
		private bool _isSubtitleVisible;
		private bool _isDateVisible;
		private bool _isInteractable;
		private bool _isLoadingImage;
		private bool _hasImage;
		private double _imageOpacity;
		private bool _useWideLayout;
		private int _wideSize = 3;
		private bool _useBannerLayout;
		private bool _showIcon;
		private string _iconUrl = string.Empty;
		private string _appIconUrl = string.Empty;
		private bool _useCountdown;
		private bool _showBannerButton;
		private string _bannerButtonLabel = string.Empty;
		private string _bannerButtonUrl = string.Empty;
		private string _countdownDays = "00";
		private string _countdownHours = "00";
		private string _countdownMinutes = "00";
		private string _countdownSeconds = "00";
		private bool _isCountdownVisible;
		private bool _isIconVisible;
		private bool _isHeaderBadgeVisible;
		private string _headerBadgeText = string.Empty;
		private IBrush _headerBadgeBackground = Brush.Parse("#4CAF50");
		private IBrush _titleForeground = Brush.Parse("#FFAF00");
		private IBrush _subtitleForeground = Brushes.White;
		private Cursor _cursor;
		private string _tooltipText;

		// Image control reference for dynamic updates
		private Image? _imageControl;
		private Image? _wideImageControl;
		private Image? _bannerImageControl;
		private Image? _bannerIconControl;
		private Image? _cardIconControl;
		private Image? _wideIconControl;
		private const string DEFAULT_IMAGE = "/Assets/App/Icon.png";
		private DispatcherTimer? _countdownTimer;
		private DateTimeOffset? _countdownTarget;

		#endregion

		#region Properties

		public string Title
		{
			get => _title;
			set => this.RaiseAndSetIfChanged(ref _title, value);
		}

		public string Subtitle
		{
			get => _subtitle;
			set => this.RaiseAndSetIfChanged(ref _subtitle, value);
		}

		public string Date
		{
			get => _date;
			set => this.RaiseAndSetIfChanged(ref _date, value);
		}

		public string ImageUrl
		{
			get => _imageUrl;
			set => this.RaiseAndSetIfChanged(ref _imageUrl, value);
		}

		public string InteractionUrl
		{
			get => _interactionUrl;
			set => this.RaiseAndSetIfChanged(ref _interactionUrl, value);
		}

		// Whether any content (title/subtitle/date) should be visible
		public bool IsContentVisible
		{
			get => _isContentVisible;
			set => this.RaiseAndSetIfChanged(ref _isContentVisible, value);
		}

		// Individual visibility for each text element
		public bool IsTitleVisible
		{
			get => _isTitleVisible;
			set => this.RaiseAndSetIfChanged(ref _isTitleVisible, value);
		}

		public bool IsSubtitleVisible
		{
			get => _isSubtitleVisible;
			set => this.RaiseAndSetIfChanged(ref _isSubtitleVisible, value);
		}

		public bool IsDateVisible
		{
			get => _isDateVisible;
			set => this.RaiseAndSetIfChanged(ref _isDateVisible, value);
		}

		// Whether this item can be clicked (has interaction URL)
		public bool IsInteractable
		{
			get => _isInteractable;
			set => this.RaiseAndSetIfChanged(ref _isInteractable, value);
		}

		// Whether image is currently loading
		public bool IsLoadingImage
		{
			get => _isLoadingImage;
			set => this.RaiseAndSetIfChanged(ref _isLoadingImage, value);
		}

		// Whether this item has an image to display
		public bool HasImage
		{
			get => _hasImage;
			set => this.RaiseAndSetIfChanged(ref _hasImage, value);
		}

		// Image opacity for fade-in effect
		public double ImageOpacity
		{
			get => _imageOpacity;
			set => this.RaiseAndSetIfChanged(ref _imageOpacity, value);
		}

		// Whether to use wide layout for this item
		public bool UseWideLayout
		{
			get => _useWideLayout;
			set => this.RaiseAndSetIfChanged(ref _useWideLayout, value);
		}

		// Wide size multiplier for single wide news
		public int WideSize
		{
			get => _wideSize;
			set => this.RaiseAndSetIfChanged(ref _wideSize, value);
		}

		// Whether to use banner layout for this item
		public bool UseBannerLayout
		{
			get => _useBannerLayout;
			set => this.RaiseAndSetIfChanged(ref _useBannerLayout, value);
		}

		// Whether to show an icon above the title
		public bool ShowIcon
		{
			get => _showIcon;
			set => this.RaiseAndSetIfChanged(ref _showIcon, value);
		}

		// URL for the icon image (falls back to the app icon if empty)
		public string IconUrl
		{
			get => _iconUrl;
			set => this.RaiseAndSetIfChanged(ref _iconUrl, value);
		}

		// Default app icon URL
		public string AppIconUrl
		{
			get => _appIconUrl;
			set => this.RaiseAndSetIfChanged(ref _appIconUrl, value);
		}

		/// <summary>Game/app ID passed along when a link is opened.</summary>
		public long? AppId { get; set; }

		// Display order for ordering sub-news
		public int DisplayOrder { get; set; }

		// Whether to show countdown timer
		public bool UseCountdown
		{
			get => _useCountdown;
			set => this.RaiseAndSetIfChanged(ref _useCountdown, value);
		}

		// Whether to show banner button
		public bool ShowBannerButton
		{
			get => _showBannerButton;
			set => this.RaiseAndSetIfChanged(ref _showBannerButton, value);
		}

		// Banner button label
		public string BannerButtonLabel
		{
			get => _bannerButtonLabel;
			set => this.RaiseAndSetIfChanged(ref _bannerButtonLabel, value);
		}

		// Banner button URL
		public string BannerButtonUrl
		{
			get => _bannerButtonUrl;
			set => this.RaiseAndSetIfChanged(ref _bannerButtonUrl, value);
		}

		// Whether this is a card layout (not wide or banner)
		public bool IsCardLayout => !UseWideLayout && !UseBannerLayout;

		// Countdown properties
		public string CountdownDays
		{
			get => _countdownDays;
			set => this.RaiseAndSetIfChanged(ref _countdownDays, value);
		}

		public string CountdownHours
		{
			get => _countdownHours;
			set => this.RaiseAndSetIfChanged(ref _countdownHours, value);
		}

		public string CountdownMinutes
		{
			get => _countdownMinutes;
			set => this.RaiseAndSetIfChanged(ref _countdownMinutes, value);
		}

		public string CountdownSeconds
		{
			get => _countdownSeconds;
			set => this.RaiseAndSetIfChanged(ref _countdownSeconds, value);
		}

		// Whether countdown is visible
		public bool IsCountdownVisible
		{
			get => _isCountdownVisible;
			set => this.RaiseAndSetIfChanged(ref _isCountdownVisible, value);
		}

		// Whether icon is visible
		public bool IsIconVisible
		{
			get => _isIconVisible;
			set => this.RaiseAndSetIfChanged(ref _isIconVisible, value);
		}

		// Whether header badge is visible
		public bool IsHeaderBadgeVisible
		{
			get => _isHeaderBadgeVisible;
			set => this.RaiseAndSetIfChanged(ref _isHeaderBadgeVisible, value);
		}

		// Header badge text
		public string HeaderBadgeText
		{
			get => _headerBadgeText;
			set => this.RaiseAndSetIfChanged(ref _headerBadgeText, value);
		}

		// Header badge background color
		public IBrush HeaderBadgeBackground
		{
			get => _headerBadgeBackground;
			set => this.RaiseAndSetIfChanged(ref _headerBadgeBackground, value);
		}

		// Title text color. Defaults to brand orange.
		public IBrush TitleForeground
		{
			get => _titleForeground;
			set => this.RaiseAndSetIfChanged(ref _titleForeground, value);
		}

		// Subtitle text color. Defaults to white.
		public IBrush SubtitleForeground
		{
			get => _subtitleForeground;
			set => this.RaiseAndSetIfChanged(ref _subtitleForeground, value);
		}

		// Cursor for mouse hover (Hand when interactable, Arrow otherwise)
		public Cursor Cursor
		{
			get => _cursor;
			set => this.RaiseAndSetIfChanged(ref _cursor, value);
		}

		// Tooltip text shown on hover (null = no tooltip)
		public string? TooltipText
		{
			get => _tooltipText;
			set => this.RaiseAndSetIfChanged(ref _tooltipText, value);
		}

		#endregion

		#region Constructor

		public SubNewsViewModel()
		{
			// Default to visible for image loading
			IsVisible = true;
			IsContentVisible = true;
			IsTitleVisible = true;
			IsSubtitleVisible = true;
			IsDateVisible = true;
		}

		#endregion

		#region Public Methods

		// Sets the image control reference for dynamic image updates
		public void SetImageControl(Image imageControl)
		{
			_imageControl = imageControl;
		}

		// Sets the wide image control reference for dynamic wide image updates
		public void SetWideImageControl(Image imageControl)
		{
			_wideImageControl = imageControl;
		}

		// Sets the banner image control reference for banner image updates
		public void SetBannerImageControl(Image imageControl)
		{
			_bannerImageControl = imageControl;
		}

		// Sets the banner icon control reference
		public void SetBannerIconControl(Image imageControl)
		{
			_bannerIconControl = imageControl;
		}

		// Sets the card icon control reference
		public void SetCardIconControl(Image imageControl)
		{
			_cardIconControl = imageControl;
		}

		// Sets the wide icon control reference
		public void SetWideIconControl(Image imageControl)
		{
			_wideIconControl = imageControl;
		}


		// Updates this view model from a SubNews model and loads its image
		public async Task UpdateFromModelAsync(SubNews subNews)
		{
			// A null model is allowed and means "nothing to show": the item fades out over 300 and
			// keeps its previous text.
			App.LogErrorToFile($"SubNewsViewModel: UpdateFromModelAsync called - SubNews: {subNews?.Title}, IsNull: {subNews == null}");
			if (subNews == null)
			{
				App.LogErrorToFile("SubNewsViewModel: SubNews is null, hiding control");
				await HideAsync(false, 300);
				return;
			}

			// Errors are logged and swallowed, so a bad item leaves the card partly updated rather
			// than failing the caller.
			try
			{
				App.LogErrorToFile($"SubNewsViewModel: UpdateFromModelAsync - Updating properties for '{subNews.Title}'");

				// Update properties immediately for instant visual transition
				UpdateTextProperties(subNews);
				// Text must be set first because the image and icon loads below read ImageUrl,
				// IconUrl and the layout flags set here.
				UpdateVisibility(subNews);
				UpdateStyling(subNews);

				App.LogErrorToFile("SubNewsViewModel: UpdateFromModelAsync - About to load image");
				await LoadImageAsync();

				App.LogErrorToFile($"SubNewsViewModel: UpdateFromModelAsync completed for '{subNews.Title}'");
			}
			catch (Exception ex)
			{
				App.LogErrorToFile($"SubNewsViewModel: Error in UpdateFromModelAsync: {ex.Message}");
				App.LogErrorToFile($"SubNewsViewModel: Stack trace: {ex.StackTrace}");
			}
		}

		// Updates text-related properties (title, subtitle, date, URLs)
		private void UpdateTextProperties(SubNews subNews)
		{
			DisplayOrder = subNews.DisplayOrder;
			Title = subNews.Title ?? string.Empty;
			Subtitle = subNews.Subtitle ?? string.Empty;
			// Invariant culture keeps month names in English regardless of user locale, e.g. "Mar
			// 05, 2025".
			Date = subNews.Date?.ToLocalTime().ToString("MMM dd, yyyy", CultureInfo.InvariantCulture) ?? string.Empty;
			ImageUrl = subNews.ImageURL ?? string.Empty;
			InteractionUrl = subNews.InteractionUrl ?? string.Empty;
			IconUrl = subNews.IconUrl ?? string.Empty;
			BannerButtonLabel = subNews.BannerButtonLabel ?? string.Empty;
			BannerButtonUrl = subNews.BannerButtonUrl ?? string.Empty;
		}

		// Updates visibility and interaction properties
		private void UpdateVisibility(SubNews subNews)
		{
			// Content is shown only when at least one enabled text element actually has text, so
			// an empty title with ShowTitle set does not leave a blank panel.
			var hasContentToShow = (subNews.ShowTitle && !string.IsNullOrWhiteSpace(subNews.Title))
								  || (subNews.ShowSubtitle && !string.IsNullOrWhiteSpace(subNews.Subtitle));
			IsContentVisible = subNews.ShowContent && hasContentToShow;
			IsTitleVisible = subNews.ShowTitle;
			IsSubtitleVisible = subNews.ShowSubtitle;

			IsDateVisible = subNews.ShowDate;
			// Requires both the flag and a URL; Cursor, TooltipText and HandleInteraction all rely
			// on this combined value.
			IsInteractable = subNews.IsInteractable && !string.IsNullOrEmpty(subNews.InteractionUrl);
			IsVisible = subNews.IsActive;

			UseWideLayout = subNews.UseWideLayout;
			WideSize = subNews.WideSize;
			UseBannerLayout = subNews.UseBannerLayout;
			ShowIcon = subNews.ShowIcon;
			UseCountdown = subNews.UseCountdown;
			ShowBannerButton = subNews.ShowBannerButton;
			IsIconVisible = subNews.ShowIcon;
			IsCountdownVisible = subNews.UseCountdown;

			IsHeaderBadgeVisible = subNews.ShowHeaderBadge && !string.IsNullOrWhiteSpace(subNews.HeaderBadgeText);
			HeaderBadgeText = subNews.HeaderBadgeText ?? string.Empty;
			// An unparsable or missing colour falls back to green instead of throwing, which would
			// abort the whole update.
			if (!string.IsNullOrEmpty(subNews.HeaderBadgeColor))
			{
				try
				{
					HeaderBadgeBackground = new SolidColorBrush(Color.Parse(subNews.HeaderBadgeColor));
				}
				catch
				{
					HeaderBadgeBackground = Brush.Parse("#4CAF50");
				}
			}
			else
			{
				HeaderBadgeBackground = Brush.Parse("#4CAF50");
			}

			// IsCardLayout is computed from the two layout flags, so it needs an explicit change
			// notification after they are set.
			this.RaisePropertyChanged(nameof(IsCardLayout));
			Cursor = IsInteractable ? new Cursor(StandardCursorType.Hand) : new Cursor(StandardCursorType.Arrow);
			TooltipText = IsInteractable ? "Open external link" : null;
			// Target is stored before starting because StartCountdownTimer renders immediately
			// from _countdownTarget; without a target any running timer is stopped.
			if (subNews.UseCountdown && subNews.CountdownTarget.HasValue)
			{
				_countdownTarget = subNews.CountdownTarget;
				StartCountdownTimer();
			}
			else
			{
				StopCountdownTimer();
			}
		}

		// Updates styling properties
		private void UpdateStyling(SubNews subNews)
		{
			// Custom colours apply only when enabled and non-empty; parse failures fall back to
			// the defaults so one bad value never breaks the update.
			if (subNews.UseTitleCustomColor && !string.IsNullOrEmpty(subNews.TitleColor))
			{
				try
				{
					TitleForeground = Brush.Parse(subNews.TitleColor);
				}
				catch
				{
					// Fallback to game's default title color
					TitleForeground = Brush.Parse("#FFAF00");
				}
			}
			else
			{
				// Fallback to game's default title color
				TitleForeground = Brush.Parse("#FFAF00");
			}

			if (subNews.UseSubtitleCustomColor && !string.IsNullOrEmpty(subNews.SubtitleColor))
			{
				try
				{
					SubtitleForeground = Brush.Parse(subNews.SubtitleColor);
				}
				catch
				{
					// Fallback to game's default subtitle color (white)
					SubtitleForeground = Brushes.White;
				}
			}
			else
			{
				// Fallback to game's default subtitle color (white)
				SubtitleForeground = Brushes.White;
			}
		}

		// Clears all content and resets to default state
		public async Task ClearAsync()
		{
			// Timer stops first so a tick cannot repaint countdown values during or after the
			// fade-out.
			StopCountdownTimer();

			// Fade out current content before clearing
			await HideAsync(false, 300);

			Title = string.Empty;
			Subtitle = string.Empty;
			Date = string.Empty;
			ImageUrl = string.Empty;
			InteractionUrl = string.Empty;
			IconUrl = string.Empty;
			BannerButtonLabel = string.Empty;
			BannerButtonUrl = string.Empty;

			IsContentVisible = false;
			IsTitleVisible = false;
			IsSubtitleVisible = false;
			IsDateVisible = false;
			IsInteractable = false;
			UseCountdown = false;
			ShowIcon = false;
			ShowBannerButton = false;
			IsCountdownVisible = false;
			IsIconVisible = false;
			IsHeaderBadgeVisible = false;
			HeaderBadgeText = string.Empty;

			HasImage = false;
			ImageOpacity = 0.0;

			// Clear sub-news image control
			if (_imageControl != null)
			{
				_imageControl.Source = null;
			}

			// Clear wide image control
			if (_wideImageControl != null)
			{
				_wideImageControl.Source = null;
			}

			// Clear banner image control
			if (_bannerImageControl != null)
			{
				_bannerImageControl.Source = null;
			}

			// Clear banner icon control
			if (_bannerIconControl != null)
			{
				_bannerIconControl.Source = null;
			}

			// Clear card icon control
			if (_cardIconControl != null)
			{
				_cardIconControl.Source = null;
			}

			// Clear wide icon control
			if (_wideIconControl != null)
			{
				_wideIconControl.Source = null;
			}
		}

		// Handles interaction (clicking on the sub-news item)
		public void HandleInteraction()
		{
			// Re-checks the URL because InteractionUrl can be set directly without
			// UpdateVisibility recomputing IsInteractable.
			if (IsInteractable && !string.IsNullOrEmpty(InteractionUrl))
			{
				Models.Utility.OpenURL(InteractionUrl, "link-news", $"sub-news-{DisplayOrder}", Title, AppId);
			}
		}

		// Handles banner button interaction
		public void HandleBannerButtonInteraction()
		{
			// Without a button URL, the click falls through to the card's own link and still needs
			// IsInteractable.
			if (!string.IsNullOrEmpty(BannerButtonUrl))
			{
				Models.Utility.OpenURL(BannerButtonUrl, "link-news", $"sub-news-{DisplayOrder}-button", BannerButtonLabel, AppId);
			}
			else
			{
				// Fallback to regular interaction if no banner button URL
				HandleInteraction();
			}
		}

		#endregion

		#region Private Methods

		// Loads and displays the image from the image URL
		private async Task LoadImageAsync()
		{
			App.LogErrorToFile($"SubNewsViewModel: LoadImageAsync called - ImageUrl: {ImageUrl}, _imageControl: {_imageControl != null}, _wideImageControl: {_wideImageControl != null}");

			LoadIconIfEnabled();

			// Use banner image control for banner layout, wide image control for wide layout, otherwise use regular image control
			Image? activeImageControl = UseBannerLayout ? _bannerImageControl :
										UseWideLayout ? _wideImageControl : _imageControl;

			// Image controls are registered by the view; if the matching one is not yet set, the
			// icon is still loaded but the main image is skipped.
			if (activeImageControl == null)
			{
				App.LogErrorToFile("SubNewsViewModel: LoadImageAsync aborted - target image control is null!");
				return;
			}

			try
			{
				// Set loading state
				IsLoadingImage = true;

				App.LogErrorToFile($"SubNewsViewModel: Starting image load with GIF support - URL: {ImageUrl}");

				if (string.IsNullOrWhiteSpace(ImageUrl))
				{
					// Show placeholder or hide image
					activeImageControl.Source = null;
					HasImage = false;
					IsLoadingImage = false;
					App.LogErrorToFile("SubNewsViewModel: No image URL, showing placeholder");
					return;
				}

				App.LogErrorToFile($"SubNewsViewModel: Loading image from URL: {ImageUrl}");

				// Load image using utility method (with GIF support)
				Models.Utility.LoadImageWithGifSupportAndMirrorFallbackAsync(ImageUrl, activeImageControl, null, success =>
				{
					HasImage = success;
					ImageOpacity = success ? 1.0 : 0.0;
					IsLoadingImage = false;

					if (success)
					{
						App.LogErrorToFile("SubNewsViewModel: Image loaded successfully with GIF support");
					}
					else
					{
						App.LogErrorToFile("SubNewsViewModel: Image load failed, showing placeholder");
					}
				});
			}
			catch (Exception ex)
			{
				App.LogErrorToFile($"SubNewsViewModel: Error loading image: {ex.Message}");
				App.LogErrorToFile($"SubNewsViewModel: Stack trace: {ex.StackTrace}");
				IsLoadingImage = false;
			}
		}

		private void LoadIconIfEnabled()
		{
			if (!ShowIcon)
			{
				return;
			}

			// Fallback chain: item icon, then app icon, then bundled default; DEFAULT_IMAGE is
			// also passed as the failure fallback for each control.
			var iconSource = !string.IsNullOrWhiteSpace(IconUrl) ? IconUrl
				: !string.IsNullOrWhiteSpace(AppIconUrl) ? AppIconUrl
				: DEFAULT_IMAGE;
			if (_bannerIconControl != null)
			{
				Models.Utility.LoadImageWithGifSupportAndMirrorFallbackAsync(iconSource, _bannerIconControl, DEFAULT_IMAGE, _ => { });
			}

			if (_cardIconControl != null)
			{
				Models.Utility.LoadImageWithGifSupportAndMirrorFallbackAsync(iconSource, _cardIconControl, DEFAULT_IMAGE, _ => { });
			}

			if (_wideIconControl != null)
			{
				Models.Utility.LoadImageWithGifSupportAndMirrorFallbackAsync(iconSource, _wideIconControl, DEFAULT_IMAGE, _ => { });
			}
		}

		/// <summary>
		/// Stops any previous timer first so repeated updates never leave two timers ticking the
		/// same handlers.
		/// </summary>
		private void StartCountdownTimer()
		{
			// Stop any existing timer
			StopCountdownTimer();

			// Rendered once before the first tick so the display is correct right away rather than
			// one second later.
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
			if (_countdownTarget == null)
			{
				CountdownDays = "00";
				CountdownHours = "00";
				CountdownMinutes = "00";
				CountdownSeconds = "00";
				return;
			}

			// Both sides are DateTimeOffset, so the difference is absolute and unaffected by local
			// time zone.
			var timeLeft = _countdownTarget.Value - DateTimeOffset.UtcNow;

			// At or past the target everything shows zero and the timer stops itself.
			if (timeLeft <= TimeSpan.Zero)
			{
				CountdownDays = "00";
				CountdownHours = "00";
				CountdownMinutes = "00";
				CountdownSeconds = "00";
				StopCountdownTimer();
				return;
			}

			// Truncates fractional seconds. Example: 90061 s gives 1 day, 1 hour, 1 minute, 1
			// second.
			var totalSeconds = (long)timeLeft.TotalSeconds;
			var days = totalSeconds / 86400;
			var hours = (totalSeconds % 86400) / 3600;
			var minutes = (totalSeconds % 3600) / 60;
			var seconds = totalSeconds % 60;

			// D2 pads to at least two digits; days above 99 show three or more.
			CountdownDays = days.ToString("D2");
			CountdownHours = hours.ToString("D2");
			CountdownMinutes = minutes.ToString("D2");
			CountdownSeconds = seconds.ToString("D2");
		}

		#endregion

		/// <summary>
		/// Content arrives only through UpdateFromModelAsync, so the base automatic load is turned
		/// off.
		/// </summary>
		protected override bool ShouldAutoLoad() => false;

		/// <summary>
		/// Stops the timer so its Tick handler no longer fires for a deactivated item, and drops
		/// the Image references so the view model keeps no view controls alive.
		/// </summary>
		protected override void OnDeactivated()
		{
			base.OnDeactivated();
			StopCountdownTimer();

			_imageControl = null;
			_wideImageControl = null;
			_bannerImageControl = null;
			_bannerIconControl = null;
			_cardIconControl = null;
			_wideIconControl = null;
		}
	}
}
