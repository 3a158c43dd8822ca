/*
 * Builds the whole downloads page in code instead of markup. A gradient root grid holds a scroll
 * viewer whose stack shows, in order, the game status card (banner, info bar, progress or idle
 * status), the no-game card, the download queue and the completed list. A statistics strip sits on
 * top of that. Named elements are stored in fields and registered in a NameScope. Text,
 * visibility, commands and colors bind by path to the DataContext, and theme brushes bind to
 * resource keys. The helper methods below build the repeated cards, buttons and text styles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Platform.Storage;
using GameLauncher.Controls;
using GameLauncher.Localization;
using GameLauncher.Views.App;
using GameLauncher.Views.UI;
using Projektanker.Icons.Avalonia;
using GameLauncher.ViewModels.Downloads;
using GameLauncher.Services;

namespace GameLauncher.Views.Downloads
{
    public partial class DownloadsPageControl : UserControl, INotifyPropertyChanged, ILocalizable
    {
        /// <summary>
        /// InitializeComponent assigns each of these fields once, under the same name it registers
        /// in the name scope. They stay null until it has run.
        /// </summary>
        private ScrollViewer ContentScrollViewer;
        private Border GameStatusCard;
        private Image DefaultBannerImage;
        private Image GameSplashImage;
        private Image GameIconImage;
        private Border StatusBadgeBorder;
        private Ellipse StatusBadgeIndicator;
        private TextBlock StatusBadgeText;
        private TextBlock LastUpdateText;
        private AppMiniLinksControl AppLinks;
        private AppSocialLinksControl SocialLinks;
        private Grid DownloadProgressSection;
        private TextBlock DownloadProgressLabel;
        private TextBlock DownloadProgressText;
        private TextBlock DownloadProgressPercentText;
        private TextBlock CancelDownloadText;
        private ProgressBar DownloadProgressBar;
        private TextBlock InstallProgressLabel;
        private TextBlock InstallProgressText;
        private ProgressBar InstallProgressBar;
        private Border IdleStatusSection;
        private TextBlock StatusMessage;
        private Icon StatusMessageIcon;
        private Run StatusMessageText;
        private TextBlock StatusDescription;
        private Border NoGameSelectedCard;
        private StackPanel QueueSection;
        private ItemsControl QueueItemsList;
        private StackPanel CompletedSection;
        private Button ClearAllButton;
        private ItemsControl CompletedItemsList;
        private Border EmptyCompletedCard;
        private TextBlock NetworkSpeedText;
        private TextBlock PeakSpeedText;
        private TextBlock DiskUsageText;

        /// <summary>
        /// The three resources are added first because FindResource and GetStaticBrush read them
        /// straight away. textPrimary and textSecondary are read once, so controls given them keep
        /// those brushes even if the resources change later, unlike controls using BindResource.
        /// The progress section and the idle section bind to HasActiveDownload and to its negation,
        /// so they swap places. The statistics strip is added to rootGrid after the scroll viewer,
        /// so it draws above the content and does not scroll. The name scope is attached and
        /// completed only after every Register call.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            Resources.Add("ColorToBrushConverter", CreateColorToBrushConverter());
            Resources.Add("TextPrimary", CreateTextPrimaryBrush());
            Resources.Add("TextSecondary", CreateTextSecondaryBrush());

            var colorToBrush = this.FindResource("ColorToBrushConverter") as IValueConverter;
            IBrush textPrimary = GetStaticBrush("TextPrimary");
            IBrush textSecondary = GetStaticBrush("TextSecondary");

            var rootGrid = new Grid
            {
                Background = new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                    GradientStops =
                    {
                        new GradientStop(Color.Parse("#FF0A0E14"), 0),
                        new GradientStop(Color.Parse("#FF0D1117"), 0.3),
                        new GradientStop(Color.Parse("#FF13151C"), 0.7),
                        new GradientStop(Color.Parse("#FF16181F"), 1)
                    }
                }
            };
            Content = rootGrid;

            // Scrollable page content
            ContentScrollViewer = Register(nameScope, "ContentScrollViewer", new ScrollViewer
            {
                Padding = new Thickness(0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            });
            rootGrid.Children.Add(ContentScrollViewer);

            var mainPanel = new StackPanel();
            ContentScrollViewer.Content = mainPanel;

            // Game status card
            GameStatusCard = Register(nameScope, "GameStatusCard", new Border
            {
                Margin = new Thickness(0, 0, 0, 16),
                CornerRadius = new CornerRadius(0)
            });
            BindResource(GameStatusCard, Border.BackgroundProperty, "GlassBackground");
            BindProperty(GameStatusCard, Visual.IsVisibleProperty, "ShowNoActiveDownloadsCard");
            mainPanel.Children.Add(GameStatusCard);

            var cardGrid = new Grid { RowDefinitions = new RowDefinitions("310,Auto") };
            GameStatusCard.Child = cardGrid;

            // Banner area
            var bannerGrid = new Grid { MaxHeight = 310 };
            Grid.SetRow(bannerGrid, 0);
            cardGrid.Children.Add(bannerGrid);

            DefaultBannerImage = Register(nameScope, "DefaultBannerImage", new Image
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Stretch = Stretch.UniformToFill
            });
            bannerGrid.Children.Add(DefaultBannerImage);

            var overlayGrid = new Grid();
            bannerGrid.Children.Add(overlayGrid);

            overlayGrid.Children.Add(new Rectangle
            {
                Width = 400,
                HorizontalAlignment = HorizontalAlignment.Left,
                Fill = new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
                    GradientStops =
                    {
                        new GradientStop(Color.Parse("#DD16202D"), 0),
                        new GradientStop(Color.Parse("#8816202D"), 0.7),
                        new GradientStop(Color.Parse("#0016202D"), 1)
                    }
                }
            });

            var bannerGlass = new GlassMorphism
            {
                Height = 54,
                VerticalAlignment = VerticalAlignment.Bottom,
                IsHitTestVisible = false,
                TintColor = Colors.Black,
                TintOpacity = 0.2,
                OverlayColor = Colors.Black,
                OverlayOpacity = 0.15,
                CornerRadius = new CornerRadius(0),
                SourceControl = DefaultBannerImage
            };
            bannerGlass.Bind(GlassMorphism.BlurSourceImageProperty, new Binding(nameof(Image.Source)) { Source = DefaultBannerImage });
            overlayGrid.Children.Add(bannerGlass);

            GameSplashImage = Register(nameScope, "GameSplashImage", new Image { Stretch = Stretch.Uniform });
            bannerGrid.Children.Add(new Border
            {
                Width = 280,
                Height = 280,
                Margin = new Thickness(0, 15, 20, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Background = SolidBrush("#00FFFFFF"),
                Child = GameSplashImage
            });

            var titlePanel = new StackPanel
            {
                Margin = new Thickness(20, 150, 0, 20),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                MaxHeight = 100,
                MaxWidth = 700
            };
            bannerGrid.Children.Add(titlePanel);

            var titleRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Height = 50,
                MaxHeight = 50
            };
            titlePanel.Children.Add(titleRow);

            GameIconImage = Register(nameScope, "GameIconImage", new Image { Stretch = Stretch.UniformToFill });
            titleRow.Children.Add(new Border
            {
                Width = 70,
                Height = 70,
                Margin = new Thickness(0, 0, 16, 0),
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(12),
                ClipToBounds = true,
                Effect = CreateShadow(15, 0.5, 2),
                Child = GameIconImage
            });

            var gameTitle = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 28,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 600,
                Effect = CreateShadow(8, 0.8, 2)
            };
            BindProperty(gameTitle, TextBlock.TextProperty, "CurrentGameTitle");
            titleRow.Children.Add(gameTitle);

            var descriptionPanel = new StackPanel
            {
                Margin = new Thickness(0),
                MaxWidth = 600
            };
            titlePanel.Children.Add(descriptionPanel);

            var gameDescription = new TextBlock
            {
                Margin = new Thickness(0, 6, 0, 0),
                FontSize = 13,
                Foreground = SolidBrush("#FFCCD5DD"),
                LineHeight = 18,
                MaxLines = 2,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Opacity = 0.9,
                Effect = CreateShadow(6, 0.6, 1)
            };
            BindProperty(gameDescription, TextBlock.TextProperty, "CurrentGameDescription");
            descriptionPanel.Children.Add(gameDescription);

            // Info bar at the bottom of the banner
            var infoBar = new Border
            {
                Padding = new Thickness(20, 12, 20, 12),
                VerticalAlignment = VerticalAlignment.Bottom,
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(infoBar, 0);
            BindResource(infoBar, Border.BorderBrushProperty, "GlassBorder");
            cardGrid.Children.Add(infoBar);

            var infoGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            infoBar.Child = infoGrid;

            var infoLeft = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };
            Grid.SetColumn(infoLeft, 0);
            infoGrid.Children.Add(infoLeft);

            StatusBadgeBorder = Register(nameScope, "StatusBadgeBorder", new Border
            {
                Margin = new Thickness(0, 0, 15, 0),
                Padding = new Thickness(10, 5, 10, 5),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12)
            });
            BindProperty(StatusBadgeBorder, Border.BackgroundProperty, "StatusBadgeBorderBackgroundColor", colorToBrush);
            BindProperty(StatusBadgeBorder, Border.BorderBrushProperty, "StatusBadgeBorderColor", colorToBrush);
            infoLeft.Children.Add(StatusBadgeBorder);

            var badgeContent = new StackPanel { Orientation = Orientation.Horizontal };
            StatusBadgeBorder.Child = badgeContent;

            StatusBadgeIndicator = Register(nameScope, "StatusBadgeIndicator", new Ellipse
            {
                Width = 8,
                Height = 8,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            BindProperty(StatusBadgeIndicator, Shape.FillProperty, "StatusBadgeIndicatorColor", colorToBrush);
            badgeContent.Children.Add(StatusBadgeIndicator);

            StatusBadgeText = Register(nameScope, "StatusBadgeText", new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.SemiBold
            });
            BindProperty(StatusBadgeText, TextBlock.ForegroundProperty, "StatusBadgeTextColor", colorToBrush);
            BindProperty(StatusBadgeText, TextBlock.TextProperty, "StatusBadgeText");
            badgeContent.Children.Add(StatusBadgeText);

            var platformPanel = new StackPanel
            {
                Margin = new Thickness(0, 0, 15, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };
            infoLeft.Children.Add(platformPanel);

            platformPanel.Children.Add(new Icon
            {
                Value = "fa-desktop",
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Foreground = SolidBrush("#FF0078D4")
            });

            var platformText = new TextBlock
            {
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 11,
                Foreground = textPrimary
            };
            BindProperty(platformText, TextBlock.TextProperty, "PlatformsText");
            platformPanel.Children.Add(platformText);

            platformPanel.Children.Add(new Border
            {
                Width = 28,
                Height = 28,
                Margin = new Thickness(0, 0, 4, 0),
                Background = SolidBrush("#FF0078D4"),
                CornerRadius = new CornerRadius(14),
                Child = new Icon
                {
                    Value = "fa-brands fa-windows",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 14,
                    Foreground = Brushes.White
                }
            });

            var lastUpdatePanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                IsVisible = false
            };
            infoLeft.Children.Add(lastUpdatePanel);

            lastUpdatePanel.Children.Add(new Icon
            {
                Value = "fa-calendar-alt",
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Foreground = SolidBrush("#FF0078D4")
            });

            LastUpdateText = Register(nameScope, "LastUpdateText", new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 11,
                Foreground = textPrimary,
                Text = "Updated 4h ago"
            });
            lastUpdatePanel.Children.Add(LastUpdateText);

            var infoRight = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };
            Grid.SetColumn(infoRight, 1);
            infoGrid.Children.Add(infoRight);

            AppLinks = Register(nameScope, "AppLinks", new AppMiniLinksControl
            {
                VerticalAlignment = VerticalAlignment.Center
            });
            infoRight.Children.Add(AppLinks);

            SocialLinks = Register(nameScope, "SocialLinks", new AppSocialLinksControl
            {
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            infoRight.Children.Add(SocialLinks);

            // Download / install progress and idle status
            var statusArea = new StackPanel { Margin = new Thickness(20) };
            Grid.SetRow(statusArea, 1);
            cardGrid.Children.Add(statusArea);

            DownloadProgressSection = Register(nameScope, "DownloadProgressSection", new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            });
            BindProperty(DownloadProgressSection, Visual.IsVisibleProperty, "HasActiveDownload");
            statusArea.Children.Add(DownloadProgressSection);

            var progressCards = new StackPanel { Margin = new Thickness(0, 0, 20, 0) };
            Grid.SetColumn(progressCards, 0);
            DownloadProgressSection.Children.Add(progressCards);

            DownloadProgressLabel = Register(nameScope, "DownloadProgressLabel", CreateProgressLabel());
            BindProperty(DownloadProgressLabel, TextBlock.TextProperty, "DownloadProgressLabel");

            DownloadProgressText = Register(nameScope, "DownloadProgressText", CreateProgressDetails());
            BindProperty(DownloadProgressText, TextBlock.TextProperty, "DownloadProgressText");

            DownloadProgressPercentText = Register(nameScope, "DownloadProgressPercentText", new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 20,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White
            });
            BindProperty(DownloadProgressPercentText, TextBlock.TextProperty, "DownloadProgressPercentText");

            DownloadProgressBar = Register(nameScope, "DownloadProgressBar", CreateProgressBar());
            BindResource(DownloadProgressBar, TemplatedControl.ForegroundProperty, "ThemePrimaryColor");
            BindProperty(DownloadProgressBar, RangeBase.ValueProperty, "DownloadProgress");

            var downloadCard = CreateProgressCard("ThemePrimaryColor", "fa-download", DownloadProgressLabel, DownloadProgressText, DownloadProgressPercentText, DownloadProgressBar);
            downloadCard.Margin = new Thickness(0, 0, 0, 15);
            progressCards.Children.Add(downloadCard);

            InstallProgressLabel = Register(nameScope, "InstallProgressLabel", CreateProgressLabel());
            BindProperty(InstallProgressLabel, TextBlock.TextProperty, "InstallProgressLabel");

            InstallProgressText = Register(nameScope, "InstallProgressText", CreateProgressDetails());
            BindProperty(InstallProgressText, TextBlock.TextProperty, "InstallProgressText");

            var installCheckIcon = new Icon
            {
                Value = "fa-check-circle",
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 18,
                Foreground = Brushes.White,
                Opacity = 0.9
            };

            InstallProgressBar = Register(nameScope, "InstallProgressBar", CreateProgressBar());
            BindResource(InstallProgressBar, TemplatedControl.ForegroundProperty, "SuccessGreen");
            BindProperty(InstallProgressBar, RangeBase.ValueProperty, "InstallProgress");

            progressCards.Children.Add(CreateProgressCard("SuccessGreen", "fa-cog", InstallProgressLabel, InstallProgressText, installCheckIcon, InstallProgressBar));

            CancelDownloadText = CreateSmallButtonText(textSecondary);
            CancelDownloadText.Text = DesktopLocalization.Get(DesktopLocalizationID.Desktop_Common_Cancel);
            var cancelDownloadButton = CreateSmallButton(CancelDownloadText);
            cancelDownloadButton.HorizontalAlignment = HorizontalAlignment.Center;
            cancelDownloadButton.Margin = new Thickness(0, 12, 0, 0);
            BindProperty(cancelDownloadButton, Button.CommandProperty, "CancelCommand");

            var progressPlayHost = new Border
            {
                VerticalAlignment = VerticalAlignment.Center,
                Child = new StackPanel
                {
                    Children =
                    {
                        new PlayButtonControl
                        {
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        cancelDownloadButton
                    }
                }
            };
            Grid.SetColumn(progressPlayHost, 1);
            DownloadProgressSection.Children.Add(progressPlayHost);

            IdleStatusSection = Register(nameScope, "IdleStatusSection", new Border
            {
                Padding = new Thickness(30, 25, 30, 25),
                Background = SolidBrush("#22000000"),
                BorderBrush = SolidBrush("#33FFFFFF"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Effect = CreateShadow(20, 0.3, 4)
            });
            BindProperty(IdleStatusSection, Visual.IsVisibleProperty, "!HasActiveDownload");
            statusArea.Children.Add(IdleStatusSection);

            var idleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            IdleStatusSection.Child = idleGrid;

            var idleTexts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(idleTexts, 0);
            idleGrid.Children.Add(idleTexts);

            StatusMessage = Register(nameScope, "StatusMessage", new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeight.SemiBold,
                Foreground = textPrimary
            });
            idleTexts.Children.Add(StatusMessage);

            StatusMessageIcon = Register(nameScope, "StatusMessageIcon", new Icon
            {
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 16
            });
            BindProperty(StatusMessageIcon, Icon.ValueProperty, "StatusIconValue");
            BindProperty(StatusMessageIcon, TemplatedControl.ForegroundProperty, "StatusIconColor", colorToBrush);
            StatusMessage.Inlines.Add(StatusMessageIcon);
            StatusMessage.Inlines.Add(" ");

            StatusMessageText = Register(nameScope, "StatusMessageText", new Run());
            BindProperty(StatusMessageText, Run.TextProperty, "StatusMessageText");
            StatusMessage.Inlines.Add(StatusMessageText);

            StatusDescription = Register(nameScope, "StatusDescription", new TextBlock
            {
                Margin = new Thickness(0, 8, 0, 0),
                FontSize = 13,
                Foreground = textSecondary,
                Opacity = 0.85
            });
            BindProperty(StatusDescription, TextBlock.TextProperty, "StatusDescriptionText");
            idleTexts.Children.Add(StatusDescription);

            var idlePlayButton = new PlayButtonControl
            {
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(idlePlayButton, 1);
            idleGrid.Children.Add(idlePlayButton);

            // Shown when no game is selected
            NoGameSelectedCard = Register(nameScope, "NoGameSelectedCard", new Border
            {
                Margin = new Thickness(40, 60, 40, 40),
                Padding = new Thickness(60, 80, 60, 80),
                CornerRadius = new CornerRadius(8)
            });
            BindResource(NoGameSelectedCard, Border.BackgroundProperty, "GlassBackground");
            BindProperty(NoGameSelectedCard, Visual.IsVisibleProperty, "ShowNoGameSelectedCard");
            mainPanel.Children.Add(NoGameSelectedCard);

            var noGameContent = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            NoGameSelectedCard.Child = noGameContent;

            noGameContent.Children.Add(new Icon
            {
                Value = "fa-exclamation-triangle",
                Margin = new Thickness(0, 0, 0, 20),
                FontSize = 60,
                Foreground = textSecondary
            });

            var noGameTitle = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 18,
                FontWeight = FontWeight.SemiBold,
                Foreground = textPrimary
            };
            BindProperty(noGameTitle, TextBlock.TextProperty, "NoGameSelectedText");
            noGameContent.Children.Add(noGameTitle);

            var noGameDescription = new TextBlock
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 13,
                Foreground = textSecondary
            };
            BindProperty(noGameDescription, TextBlock.TextProperty, "SelectGameText");
            noGameContent.Children.Add(noGameDescription);

            // Download queue
            QueueSection = Register(nameScope, "QueueSection", new StackPanel
            {
                Margin = new Thickness(0, 30, 0, 0),
                IsVisible = false
            });
            BindProperty(QueueSection, Visual.IsVisibleProperty, "HasQueuedItems");
            mainPanel.Children.Add(QueueSection);

            var queueDivider = new Border
            {
                Height = 1,
                Margin = new Thickness(20, 0, 20, 0)
            };
            BindResource(queueDivider, Border.BackgroundProperty, "GlassBorder");
            QueueSection.Children.Add(queueDivider);

            var queueHeader = new TextBlock
            {
                Margin = new Thickness(20, 20, 0, 15),
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = textSecondary,
                Opacity = 0.9
            };
            BindProperty(queueHeader, TextBlock.TextProperty, "NextInQueueText");
            QueueSection.Children.Add(queueHeader);

            QueueItemsList = Register(nameScope, "QueueItemsList", new ItemsControl
            {
                Margin = new Thickness(20, 0, 20, 0),
                ItemTemplate = new FuncDataTemplate<object>((item, scope) => CreateQueueItemView())
            });
            BindProperty(QueueItemsList, ItemsControl.ItemsSourceProperty, "QueueItems");
            QueueSection.Children.Add(QueueItemsList);

            // Completed downloads
            CompletedSection = Register(nameScope, "CompletedSection", new StackPanel
            {
                Margin = new Thickness(20, 30, 20, 20),
                IsVisible = true
            });
            mainPanel.Children.Add(CompletedSection);

            var completedHeader = new Border
            {
                Padding = new Thickness(20, 15, 20, 15),
                Background = SolidBrush("#18FFFFFF"),
                BorderBrush = SolidBrush("#22FFFFFF"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8, 8, 0, 0)
            };
            CompletedSection.Children.Add(completedHeader);

            var completedHeaderGrid = new Grid();
            completedHeader.Child = completedHeaderGrid;

            var completedTitlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            completedHeaderGrid.Children.Add(completedTitlePanel);

            var completedIcon = new Icon
            {
                Value = "fa-check-circle",
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                Opacity = 0.9
            };
            BindResource(completedIcon, TemplatedControl.ForegroundProperty, "SuccessGreen");
            completedTitlePanel.Children.Add(completedIcon);

            var completedTitle = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = textPrimary
            };
            BindProperty(completedTitle, TextBlock.TextProperty, "CompletedText");
            completedTitlePanel.Children.Add(completedTitle);

            var clearAllText = CreateSmallButtonText(textSecondary);
            BindProperty(clearAllText, TextBlock.TextProperty, "ClearAllText");

            ClearAllButton = Register(nameScope, "ClearAllButton", CreateSmallButton(clearAllText));
            ClearAllButton.HorizontalAlignment = HorizontalAlignment.Right;
            BindProperty(ClearAllButton, Button.CommandProperty, "ClearHistoryCommand");
            BindProperty(ClearAllButton, Visual.IsVisibleProperty, "ShowCompletedList");
            completedHeaderGrid.Children.Add(ClearAllButton);

            CompletedItemsList = Register(nameScope, "CompletedItemsList", new ItemsControl
            {
                Margin = new Thickness(0),
                ItemTemplate = new FuncDataTemplate<CompletedDownloadItem>((item, scope) => CreateCompletedItemView())
            });
            BindProperty(CompletedItemsList, Visual.IsVisibleProperty, "ShowCompletedList");
            CompletedSection.Children.Add(CompletedItemsList);

            EmptyCompletedCard = Register(nameScope, "EmptyCompletedCard", new Border
            {
                Padding = new Thickness(40, 50, 40, 50),
                Background = SolidBrush("#12000000"),
                BorderBrush = SolidBrush("#22FFFFFF"),
                BorderThickness = new Thickness(1, 0, 1, 1),
                CornerRadius = new CornerRadius(0, 0, 8, 8)
            });
            BindProperty(EmptyCompletedCard, Visual.IsVisibleProperty, "ShowEmptyCompletedMessage");
            CompletedSection.Children.Add(EmptyCompletedCard);

            var emptyContent = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            EmptyCompletedCard.Child = emptyContent;

            emptyContent.Children.Add(new Icon
            {
                Value = "fa-inbox",
                Margin = new Thickness(0, 0, 0, 12),
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 32,
                Foreground = textSecondary,
                Opacity = 0.4
            });

            var emptyText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 14,
                FontWeight = FontWeight.Medium,
                Foreground = textSecondary,
                Opacity = 0.8
            };
            BindProperty(emptyText, TextBlock.TextProperty, "NoCompletedYetText");
            emptyContent.Children.Add(emptyText);

            // Network and disk statistics overlay
            var statsPanel = new StackPanel
            {
                Margin = new Thickness(20, 15, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = Orientation.Horizontal
            };
            rootGrid.Children.Add(statsPanel);

            NetworkSpeedText = Register(nameScope, "NetworkSpeedText", CreateStatValue(SolidBrush("#FF00D9FF")));
            BindProperty(NetworkSpeedText, TextBlock.TextProperty, "NetworkSpeedText");
            statsPanel.Children.Add(CreateStatCard(new Thickness(0, 0, 12, 0), "fa-arrow-down", SolidBrush("#FF00D9FF"), "NetworkText", NetworkSpeedText));

            PeakSpeedText = Register(nameScope, "PeakSpeedText", CreateStatValue(Brushes.White));
            BindProperty(PeakSpeedText, TextBlock.TextProperty, "PeakSpeedText");
            statsPanel.Children.Add(CreateStatCard(new Thickness(0, 0, 12, 0), "fa-signal", SolidBrush("#FFB0BEC5"), "PeakSpeedLabelText", PeakSpeedText));

            DiskUsageText = Register(nameScope, "DiskUsageText", CreateStatValue(Brushes.White));
            BindProperty(DiskUsageText, TextBlock.TextProperty, "DiskUsageText");
            statsPanel.Children.Add(CreateStatCard(new Thickness(0), "fa-database", SolidBrush("#FFB0BEC5"), "DiskUsageLabelText", DiskUsageText));

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Sets Name and records the element in the scope, so it can be found by name once the
        /// scope is attached to this control. Returning the element lets a field be assigned in the
        /// same statement that creates it.
        /// </summary>
        private static T Register<T>(INameScope nameScope, string name, T element) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        /// <summary>
        /// A binding with no Source resolves against the DataContext. A leading "!" in the path
        /// negates a boolean, as with "!HasActiveDownload".
        /// </summary>
        private static void BindProperty(AvaloniaObject target, AvaloniaProperty property, string path, IValueConverter converter = null)
        {
            // With a null converter, the bound value reaches the property unchanged.
            // ColorToBrushConverter is passed only where the view-model path names a color but the
            // property expects a brush.
            target.Bind(property, new Binding(path) { Converter = converter });
        }

        private static void BindResource(Control target, AvaloniaProperty property, string resourceKey)
        {
            // Binding to the resource observable keeps the property following the resource, so a
            // theme change to "GlassBackground" or "SuccessGreen" updates controls already built.
            target.Bind(property, target.GetResourceObservable(resourceKey));
        }

        private IBrush GetStaticBrush(string resourceKey)
        {
            // Read once, without tracking later changes. The result is null when the key is
            // missing or holds something that is not a brush.
            return this.FindResource(resourceKey) as IBrush;
        }

        private static IBrush SolidBrush(string color)
        {
            // Color.Parse throws on text it cannot read, so each literal must be a valid color
            // string.
            return new ImmutableSolidColorBrush(Color.Parse(color));
        }

        private static DropShadowEffect CreateShadow(double blurRadius, double opacity, double offsetY)
        {
            return new DropShadowEffect
            {
                BlurRadius = blurRadius,
                Color = Colors.Black,
                Opacity = opacity,
                OffsetX = 0,
                OffsetY = offsetY
            };
        }

        private static TextBlock CreateProgressLabel()
        {
            return new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brushes.White
            };
        }

        /// <summary>The text of a small translucent button (Clear all, Cancel).</summary>
        private static TextBlock CreateSmallButtonText(IBrush foreground)
        {
            return new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Foreground = foreground
            };
        }

        /// <summary>A small translucent button around its text (Clear all, Cancel).</summary>
        private static Button CreateSmallButton(TextBlock text)
        {
            return new Button
            {
                Padding = new Thickness(12, 6, 12, 6),
                Background = SolidBrush("#22FFFFFF"),
                BorderBrush = SolidBrush("#33FFFFFF"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Cursor = new Cursor(StandardCursorType.Hand),
                Content = text
            };
        }

        private static TextBlock CreateProgressDetails()
        {
            return new TextBlock
            {
                Margin = new Thickness(0, 2, 0, 0),
                FontSize = 11,
                Foreground = SolidBrush("#FFCCCCCC")
            };
        }

        private static ProgressBar CreateProgressBar()
        {
            // Maximum 100 makes the bound DownloadProgress or InstallProgress a percentage: a
            // value of 42 fills 42% of the bar. The transparent background lets the dark track
            // border from CreateProgressCard show behind it.
            return new ProgressBar
            {
                Height = 8,
                Background = SolidBrush("#00FFFFFF"),
                BorderThickness = new Thickness(0),
                Maximum = 100,
                CornerRadius = new CornerRadius(4)
            };
        }

        /// <summary>
        /// The accent resource key colors both the card's 2-pixel left border and the icon badge,
        /// which is dimmed to 0.35 opacity. The caller passes in label, details, trailing and
        /// progressBar already built, so it can name and bind them. Each control can have only one
        /// parent, so every call needs fresh instances.
        /// </summary>
        private static Border CreateProgressCard(string accentResourceKey, string iconValue, TextBlock label, TextBlock details, Control trailing, ProgressBar progressBar)
        {
            var card = new Border
            {
                Padding = new Thickness(20, 15, 20, 15),
                Background = SolidBrush("#40000000"),
                BorderThickness = new Thickness(2, 0, 0, 0),
                CornerRadius = new CornerRadius(8)
            };
            BindResource(card, Border.BorderBrushProperty, accentResourceKey);

            var header = new Grid
            {
                Margin = new Thickness(0, 0, 0, 12),
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };

            var iconBadge = new Border
            {
                Width = 32,
                Height = 32,
                Margin = new Thickness(0, 0, 12, 0),
                CornerRadius = new CornerRadius(16),
                Opacity = 0.35,
                Child = new Icon
                {
                    Value = iconValue,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 14,
                    Foreground = Brushes.White
                }
            };
            BindResource(iconBadge, Border.BackgroundProperty, accentResourceKey);
            Grid.SetColumn(iconBadge, 0);
            header.Children.Add(iconBadge);

            var textPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textPanel, 1);
            textPanel.Children.Add(label);
            textPanel.Children.Add(details);
            header.Children.Add(textPanel);

            // The trailing control takes the Auto column on the right. It is the percent text on
            // the download card and a check icon on the install card.
            Grid.SetColumn(trailing, 2);
            header.Children.Add(trailing);

            // The track has the same height and corner radius as the progress bar, so the bar
            // fills it exactly.
            var track = new Border
            {
                Height = 8,
                Background = SolidBrush("#60000000"),
                CornerRadius = new CornerRadius(4),
                Child = progressBar
            };

            var content = new StackPanel();
            content.Children.Add(header);
            content.Children.Add(track);
            card.Child = content;
            return card;
        }

        private static TextBlock CreateStatValue(IBrush foreground)
        {
            return new TextBlock
            {
                Margin = new Thickness(0, 2, 0, 0),
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                Foreground = foreground
            };
        }

        /// <summary>
        /// Only the label is bound here, through labelPath. The value text comes from the caller so
        /// it can be registered and bound to its own path first.
        /// </summary>
        private static Border CreateStatCard(Thickness margin, string iconValue, IBrush iconBrush, string labelPath, TextBlock valueText)
        {
            var card = new Border
            {
                Margin = margin,
                CornerRadius = new CornerRadius(8),
                ClipToBounds = true,
                BorderBrush = SolidBrush("#33FFFFFF"),
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(Colors.Black, 0.65),
                Effect = CreateShadow(20, 0.4, 2)
            };

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new Icon
            {
                Value = iconValue,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 11,
                Foreground = iconBrush
            });

            var label = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Foreground = SolidBrush("#FFB0BEC5")
            };
            BindProperty(label, TextBlock.TextProperty, labelPath);
            header.Children.Add(label);

            var content = new StackPanel { Margin = new Thickness(14, 10, 14, 10) };
            content.Children.Add(header);
            content.Children.Add(valueText);
            card.Child = content;
            return card;
        }

        private static IValueConverter CreateColorToBrushConverter() => new GameLauncher.Converters.ColorToBrushConverter();

        /// <summary>
        /// The uint overload reads its argument as ARGB.
        /// </summary>
        private static IBrush CreateTextPrimaryBrush() => new ImmutableSolidColorBrush(0xFFFFFFFF);

        private static IBrush CreateTextSecondaryBrush() => new ImmutableSolidColorBrush(0xB3FFFFFF);

        /// <summary>
        /// One queued download (a DownloadQueueItem): the game's title and a button that takes it out of the queue.
        /// </summary>
        private Control CreateQueueItemView()
        {
            var title = new TextBlock { FontSize = 13, Margin = new Thickness(0, 4, 0, 4), VerticalAlignment = VerticalAlignment.Center };
            title.Bind(TextBlock.TextProperty, new Binding("GameInfo.App.Title"));
            BindResource(title, TextBlock.ForegroundProperty, "TextSecondary");
            var remove = new Button { Content = new Icon { Value = "fa-times" }, HorizontalAlignment = HorizontalAlignment.Right, Cursor = new Cursor(StandardCursorType.Hand) };
            // Inside the item template, the DataContext is the queue item. Sourcing from this
            // reaches the page's view-model for the shared remove command, and "." passes the item
            // itself as the parameter.
            remove.Bind(Button.CommandProperty, new Binding("DataContext.RemoveQueueItemCommand") { Source = this });
            remove.Bind(Button.CommandParameterProperty, new Binding("."));
            // Both children sit in one grid cell. The remove button, aligned right, overlays the
            // row's right end instead of taking its own column.
            return new Grid { Children = { title, remove } };
        }
    }
}
