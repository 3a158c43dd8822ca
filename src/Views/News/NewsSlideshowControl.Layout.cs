/*
 * Builds the news slideshow's whole visual tree in code and binds every visible value, flag and
 * command by name to properties of the inherited DataContext. A root stack holds the news area on
 * top and the slideshow controls beneath. The news area stacks a glass background, a hover overlay
 * and two alternative layouts, side-by-side or horizontal, of which a single boolean shows one at
 * a time. The helper methods create the repeated pieces: text blocks, fading images, placeholders,
 * overlays, countdown rows and indicator styles. Every element the event handlers need is
 * registered in one name scope while it is built, and the scope is completed and read back into
 * private fields at the end.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.ViewModels;
using GameLauncher.Views.UI;
using Projektanker.Icons.Avalonia;
using System;
using System.Net.Http;

namespace GameLauncher.Views.News;

/// <summary>
/// User control that displays news content with button, supporting
/// slideshow transition animations.
/// </summary>
public partial class NewsSlideshowControl : UserControl
{
    /// <summary>
    /// Creates all elements in a fixed order, because the order of children in each Grid is their
    /// drawing order: later children paint over earlier ones in the same cell.
    /// </summary>
    private void BuildLayout()
    {
        // Every element passed through Named is registered here, so the lookups at the end of the
        // method can fill the private fields.
        var nameScope = new NameScope();

        var rootPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        // Assigning Content replaces whatever the control held before, so the whole tree hangs
        // from this single panel.
        Content = rootPanel;

        // News area
        var news = Named(new Grid
        {
            Height = 338,
            Margin = new Thickness(0, 0, 0, 10),
            ClipToBounds = true
        }, "News", nameScope);
        // The enter and leave handlers sit on the whole news grid, so hovering anywhere over the
        // story, image or text raises them.
        news.PointerEntered += News_MouseEnter;
        news.PointerExited += News_MouseLeave;
        news.Bind(Visual.IsVisibleProperty, new Binding("News_Visible"));
        rootPanel.Children.Add(news);

        var newsContainer = Named(new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8)
        }, "NewsContainer", nameScope);
        Grid.SetColumnSpan(newsContainer, 3);
        // A DynamicResourceExtension binding follows later changes to the resource, unlike the
        // one-time lookups done through FindStaticResource.
        newsContainer.Bind(Border.BackgroundProperty, new DynamicResourceExtension("GlassBackground"));
        newsContainer.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("GlassBorder"));
        news.Children.Add(newsContainer);

        // Added right after the background border, so it draws over the glass background but under
        // both layouts added later; it starts at opacity 0 and ignores hit testing.
        var newsHoverOverlay = Named(CreateHoverOverlay(), "NewsHoverOverlay", nameScope);
        Grid.SetColumnSpan(newsHoverOverlay, 3);
        newsHoverOverlay.HorizontalAlignment = HorizontalAlignment.Stretch;
        newsHoverOverlay.VerticalAlignment = VerticalAlignment.Stretch;
        news.Children.Add(newsHoverOverlay);

        // Side-by-side layout
        var sideBySideLayout = Named(new Grid(), "SideBySideLayout", nameScope);
        // The leading ! negates the flag, so for any boolean value exactly one of this grid and
        // HorizontalLayout is visible.
        sideBySideLayout.Bind(Visual.IsVisibleProperty, new Binding("!News_UseHorizontalLayout"));
        news.Children.Add(sideBySideLayout);

        // The 338 height matches the news grid. A non-null background, even a fully transparent
        // one, makes Avalonia hit-test the whole frame, so pointer events arrive where no image
        // pixels are painted.
        var videoSideBySide = Named(new Border
        {
            Width = 601,
            Height = 338,
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = SolidBrush(0x00000000),
            CornerRadius = new CornerRadius(8),
            ClipToBounds = true
        }, "News_Video_SideBySide", nameScope);
        videoSideBySide.PointerEntered += NewsImage_SideBySide_MouseEnter;
        // The click is taken on the picture's frame, so a story without an image (placeholder shown) opens too.
        videoSideBySide.PointerPressed += NewsImage_Click;
        videoSideBySide.PointerExited += NewsImage_SideBySide_MouseLeave;
        sideBySideLayout.Children.Add(videoSideBySide);

        var sideBySideImageGrid = new Grid();
        videoSideBySide.Child = sideBySideImageGrid;
        // The three children share one cell: image at the bottom, the placeholder over it, and the
        // hover overlay on top of both.
        sideBySideImageGrid.Children.Add(CreateNewsImage("news_Image", nameScope));
        sideBySideImageGrid.Children.Add(CreateImagePlaceholder());
        sideBySideImageGrid.Children.Add(Named(CreateHoverOverlay(), "NewsImageHoverOverlay_SideBySide", nameScope));

        // The left margin of 620 is the frame's width of 601 plus a gap of 19, so the text column
        // starts just right of the picture.
        var stackPanel = Named(new StackPanel
        {
            Margin = new Thickness(620, 20, 20, 12),
            Orientation = Orientation.Vertical
        }, "stackPanel", nameScope);
        sideBySideLayout.Children.Add(stackPanel);

        // Each text element has its own visibility flag, so a hidden field collapses inside the
        // StackPanel instead of leaving an empty gap.
        var header = Named(CreateTextBlock("MontserratFontFamily", 16, FontWeight.Normal, SolidBrush(0xFFB1B1B1)), "News_Header", nameScope);
        header.Margin = new Thickness(0, 0, 0, 5);
        header.TextWrapping = TextWrapping.Wrap;
        header.Bind(TextBlock.TextProperty, new Binding("News_Header"));
        header.Bind(Visual.IsVisibleProperty, new Binding("News_HeaderIsVisible"));
        stackPanel.Children.Add(header);

        var title = Named(CreateTextBlock("MontserratFontFamily", 30, FontWeight.Bold, SolidBrush(0xFFFFFFFF)), "News_Actual_Title", nameScope);
        title.TextWrapping = TextWrapping.Wrap;
        title.Bind(TextBlock.TextProperty, new Binding("News_Title"));
        title.Bind(Visual.IsVisibleProperty, new Binding("News_TitleIsVisible"));
        stackPanel.Children.Add(title);

        // No static foreground is passed here, so the colour comes only from the binding on
        // News_SubTitleForeground.
        var subTitle = Named(CreateTextBlock("MontserratFontFamily", 16, FontWeight.Bold), "News_Actual_SubTitle", nameScope);
        subTitle.Margin = new Thickness(0, 0, 0, 5);
        subTitle.TextWrapping = TextWrapping.Wrap;
        subTitle.Bind(TextBlock.ForegroundProperty, new Binding("News_SubTitleForeground"));
        subTitle.Bind(TextBlock.TextProperty, new Binding("News_SubTitle"));
        subTitle.Bind(Visual.IsVisibleProperty, new Binding("News_SubTitleIsVisible"));
        stackPanel.Children.Add(subTitle);

        var date = Named(CreateTextBlock("MontserratFontFamily", 14, FontWeight.Bold, SolidBrush(0xFFCFCFCF)), "News_Actual_Date", nameScope);
        date.Margin = new Thickness(0, 0, 0, 3);
        date.TextWrapping = TextWrapping.Wrap;
        date.Bind(TextBlock.TextProperty, new Binding("News_Date"));
        date.Bind(Visual.IsVisibleProperty, new Binding("News_DateIsVisible"));
        stackPanel.Children.Add(date);

        // Countdown row for this layout: spacing 3, values at 16 and units at 9.
        stackPanel.Children.Add(CreateCountdownPanel(3, new Thickness(0, 0, 0, 5), 16, 9, new Thickness(0, 0, 0, 2)));

        var lineSeparation = Named(new Border
        {
            Height = 1,
            Margin = new Thickness(0, 0, 0, 5)
        }, "News_LineSeparation", nameScope);
        lineSeparation.Bind(Visual.IsVisibleProperty, new Binding("News_LineSeparationIsVisible"));
        // The brush is looked up once. If the key is missing or the value is not a brush, the line
        // keeps no background but still takes its 1 pixel of height.
        if (FindStaticResource("SeparatorGradientBrush") is IBrush separatorBrush)
        {
            lineSeparation.Background = separatorBrush;
        }
        stackPanel.Children.Add(lineSeparation);

        // Disabling the horizontal scrollbar constrains the content to the available width; Auto
        // shows the vertical bar only when the markdown is taller than the bound height.
        var description = Named(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        }, "News_Description", nameScope);
        // The height comes from the view model, so the description scrolls inside a fixed band
        // rather than growing the stack panel past the 338-high area.
        description.Bind(Layoutable.HeightProperty, new Binding("News_ContentHeight"));
        stackPanel.Children.Add(description);

        var descriptionContainer = Named(new StackPanel { Orientation = Orientation.Vertical }, "News_Description_Container", nameScope);
        description.Content = descriptionContainer;

        var actualContent = Named(new MarkdownViewer
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top
        }, "News_Actual_Content", nameScope);
        descriptionContainer.Children.Add(actualContent);

        // The button sits in the layout grid rather than in the stack panel. Its 620 left margin
        // lines it up with the text column, and bottom alignment pins it to the foot of the area
        // whatever the text length.
        var newsButton = Named(new Button
        {
            Margin = new Thickness(620, 0, 20, 0),
            MinHeight = 40,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Padding = new Thickness(20, 10, 20, 10),
            BorderThickness = new Thickness(2),
            Cursor = new Cursor(StandardCursorType.Hand)
        }, "News_Button", nameScope);
        newsButton.Classes.Add("NormalButtonStyle");
        // Clicking runs the view model's command; the tooltip text comes from the shared
        // DesktopTooltips instance, not from the DataContext.
        newsButton.Bind(Button.CommandProperty, new Binding("OpenButtonUrlCommand"));
        newsButton.Bind(ToolTip.TipProperty, new Binding("OpenExternalLink") { Source = DesktopTooltips.Instance });
        newsButton.Bind(Visual.IsVisibleProperty, new Binding("News_ButtonIsVisible"));
        sideBySideLayout.Children.Add(newsButton);

        var newsButtonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 8
        };
        newsButton.Content = newsButtonPanel;

        var buttonContent = Named(CreateTextBlock("FredokaFontFamily", 14, FontWeight.Bold, SolidBrush(0xFFFFFFFF)), "News_Button_Content", nameScope);
        buttonContent.TextAlignment = TextAlignment.Center;
        buttonContent.VerticalAlignment = VerticalAlignment.Center;
        buttonContent.Bind(TextBlock.TextProperty, new Binding("News_ButtonContent"));
        newsButtonPanel.Children.Add(buttonContent);

        var externalLinkIcon = new Icon
        {
            Value = "fa-solid fa-external-link",
            FontSize = 14,
            Foreground = SolidBrush(0xFFFFFFFF),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The external-link icon appears only when the story has a button URL; the label beside it
        // stays regardless.
        externalLinkIcon.Bind(Visual.IsVisibleProperty, new Binding("News_HasButtonUrl"));
        newsButtonPanel.Children.Add(externalLinkIcon);

        // Horizontal layout
        var horizontalLayout = Named(new Grid(), "HorizontalLayout", nameScope);
        // Inverse of the side-by-side flag, so the two layouts swap as one.
        horizontalLayout.Bind(Visual.IsVisibleProperty, new Binding("News_UseHorizontalLayout"));
        news.Children.Add(horizontalLayout);

        // No fixed size here, unlike the side-by-side frame, so this frame stretches across the
        // whole news grid.
        var videoHorizontal = Named(new Border
        {
            Margin = new Thickness(0),
            Background = SolidBrush(0x00000000),
            CornerRadius = new CornerRadius(8),
            ClipToBounds = true
        }, "News_Video_Horizontal", nameScope);
        videoHorizontal.PointerEntered += NewsImage_Horizontal_MouseEnter;
        // Both frames share the same click handler, so either layout opens the story the same way.
        videoHorizontal.PointerPressed += NewsImage_Click;
        videoHorizontal.PointerExited += NewsImage_Horizontal_MouseLeave;
        horizontalLayout.Children.Add(videoHorizontal);

        var horizontalImageGrid = new Grid();
        videoHorizontal.Child = horizontalImageGrid;
        horizontalImageGrid.Children.Add(CreateNewsImage("news_ImageHorizontal", nameScope));
        horizontalImageGrid.Children.Add(CreateImagePlaceholder());
        horizontalImageGrid.Children.Add(Named(CreateHoverOverlay(), "NewsImageHoverOverlay_Horizontal", nameScope));

        // A 120-high band at the bottom of the picture whose gradient darkens downward behind the
        // overlay text. Its bottom corners match the frame's radius of 8, and it ignores hit
        // testing so clicks pass through to the frame.
        var horizontalOverlay = new Border
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            CornerRadius = new CornerRadius(0, 0, 8, 8),
            ClipToBounds = true,
            IsHitTestVisible = false,
            Height = 120,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.FromUInt32(0x00000000), 0),
                    new GradientStop(Color.FromUInt32(0x99000000), 0.4),
                    new GradientStop(Color.FromUInt32(0xCC000000), 1)
                }
            }
        };
        horizontalOverlay.Bind(Visual.IsVisibleProperty, new Binding("News_HorizontalOverlayVisible"));
        horizontalImageGrid.Children.Add(horizontalOverlay);

        // Every overlay line is limited to one line with an ellipsis, so the text stays inside the
        // fixed 120-high band.
        var overlayPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(16, 0, 16, 12),
            Orientation = Orientation.Vertical
        };
        horizontalOverlay.Child = overlayPanel;

        var overlayHeader = CreateTextBlock("MontserratFontFamily", 13, FontWeight.Normal, SolidBrush(0xFFB1B1B1));
        overlayHeader.Margin = new Thickness(0, 0, 0, 3);
        overlayHeader.TextTrimming = TextTrimming.CharacterEllipsis;
        overlayHeader.MaxLines = 1;
        overlayHeader.Bind(TextBlock.TextProperty, new Binding("News_Header"));
        overlayHeader.Bind(Visual.IsVisibleProperty, new Binding("News_HeaderIsVisible"));
        overlayPanel.Children.Add(overlayHeader);

        var overlayTitle = CreateTextBlock("MontserratFontFamily", 30, FontWeight.Bold, SolidBrush(0xFFFFFFFF));
        overlayTitle.TextTrimming = TextTrimming.CharacterEllipsis;
        overlayTitle.MaxLines = 1;
        overlayTitle.Bind(TextBlock.TextProperty, new Binding("News_Title"));
        overlayTitle.Bind(Visual.IsVisibleProperty, new Binding("News_TitleIsVisible"));
        overlayPanel.Children.Add(overlayTitle);

        var overlaySubTitle = CreateTextBlock("MontserratFontFamily", 16, FontWeight.Bold);
        overlaySubTitle.TextTrimming = TextTrimming.CharacterEllipsis;
        overlaySubTitle.MaxLines = 1;
        overlaySubTitle.Bind(TextBlock.ForegroundProperty, new Binding("News_SubTitleForeground"));
        overlaySubTitle.Bind(TextBlock.TextProperty, new Binding("News_SubTitle"));
        overlaySubTitle.Bind(Visual.IsVisibleProperty, new Binding("News_SubTitleIsVisible"));
        overlayPanel.Children.Add(overlaySubTitle);

        // A null weight leaves the default weight, giving a lighter date line than in the
        // side-by-side column.
        var overlayDate = CreateTextBlock("MontserratFontFamily", 11, null, SolidBrush(0x80FFFFFF));
        overlayDate.Margin = new Thickness(0, 2, 0, 0);
        overlayDate.Bind(TextBlock.TextProperty, new Binding("News_Date"));
        overlayDate.Bind(Visual.IsVisibleProperty, new Binding("News_DateIsVisible"));
        overlayPanel.Children.Add(overlayDate);

        // A smaller countdown for the overlay: spacing 2, values at 13 and units at 8.
        overlayPanel.Children.Add(CreateCountdownPanel(2, new Thickness(0, 2, 0, 0), 13, 8, new Thickness(0, 0, 0, 1)));

        // Slideshow controls
        var slideShowGrid = new Grid();
        // Second child of the root stack, so the controls sit below the news area, which has a 10
        // bottom margin.
        rootPanel.Children.Add(slideShowGrid);

        var slideShowContent = Named(new StackPanel
        {
            Height = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        }, "SlideShow_Content", nameScope);
        slideShowGrid.Children.Add(slideShowContent);

        var slideShowButton = Named(new Button
        {
            Width = 30,
            Height = 30,
            Margin = new Thickness(0, 0, 10, 0),
            Padding = new Thickness(0),
            Background = null
        }, "SlideShow_Button", nameScope);
        slideShowButton.Classes.Add("NormalButtonStyle");
        slideShowButton.Click += SlideShow_Button_Click;
        slideShowButton.Bind(Visual.IsVisibleProperty, new Binding("ShowSlideshowControls"));
        slideShowButton.Bind(ToolTip.TipProperty, new Binding("PlayPauseSlideshow") { Source = DesktopTooltips.Instance });
        slideShowContent.Children.Add(slideShowButton);

        var slideShowButtonIcon = Named(new Icon
        {
            FontSize = 20,
            Foreground = SolidBrush(0xFFFFFFFF)
        }, "SlideShow_Button_Icon", nameScope);
        // OneWay: the icon only follows the view model and never writes back.
        slideShowButtonIcon.Bind(Icon.ValueProperty, new Binding("PlayPauseButtonIcon") { Mode = BindingMode.OneWay });
        slideShowButton.Content = slideShowButtonIcon;

        // The ListBox serves as a row of slide indicators. The item template ignores each item's
        // data, so the number of items in MainNewsElements is all that decides how many indicators
        // appear.
        var navigationIndicators = Named(new ListBox
        {
            Background = SolidBrush(0x00FFFFFF),
            BorderThickness = new Thickness(0)
        }, "SlideShow_NavigationIndicators", nameScope);
        navigationIndicators.Bind(ItemsControl.ItemsSourceProperty, new Binding("MainNewsElements"));
        ScrollViewer.SetHorizontalScrollBarVisibility(navigationIndicators, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(navigationIndicators, ScrollBarVisibility.Disabled);
        // TwoWay keeps the selection and CurrentNewsIndex in step: clicking an indicator writes
        // the index back, and a change in the view model moves the selection. The SelectionChanged
        // handler below runs in both cases.
        navigationIndicators.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("CurrentNewsIndex") { Mode = BindingMode.TwoWay });
        navigationIndicators.SelectionChanged += SlideShow_NavigationIndicators_SelectionChanged;
        navigationIndicators.Bind(Visual.IsVisibleProperty, new Binding("ShowSlideshowControls"));
        navigationIndicators.ItemsPanel = NavigationIndicatorsPanelTemplate;
        // The styles live in the list box's own Styles collection, so they affect only these items
        // and indicators.
        AddNavigationIndicatorStyles(navigationIndicators);
        navigationIndicators.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildNavigationIndicator());
        slideShowContent.Children.Add(navigationIndicators);

        // The scope is attached to the control and completed only after every Named call, because
        // a completed scope accepts no further registrations.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();

        // Each string must match the name given to Named. A mismatch makes Find return null, and
        // the ! only silences the warning, so the field would stay null.
        News = nameScope.Find<Grid>("News")!;
        news_Image = nameScope.Find<Image>("news_Image")!;
        news_ImageHorizontal = nameScope.Find<Image>("news_ImageHorizontal")!;
        this.stackPanel = nameScope.Find<StackPanel>("stackPanel")!;
        News_Video_SideBySide = nameScope.Find<Border>("News_Video_SideBySide")!;
        News_Video_Horizontal = nameScope.Find<Border>("News_Video_Horizontal")!;
        SlideShow_Content = nameScope.Find<StackPanel>("SlideShow_Content")!;
        SlideShow_Button = nameScope.Find<Button>("SlideShow_Button")!;
        SlideShow_NavigationIndicators = nameScope.Find<ListBox>("SlideShow_NavigationIndicators")!;
        News_Actual_Content = nameScope.Find<MarkdownViewer>("News_Actual_Content")!;
        NewsHoverOverlay = nameScope.Find<Border>("NewsHoverOverlay")!;
        NewsImageHoverOverlay_SideBySide = nameScope.Find<Border>("NewsImageHoverOverlay_SideBySide")!;
        NewsImageHoverOverlay_Horizontal = nameScope.Find<Border>("NewsImageHoverOverlay_Horizontal")!;
    }

    // Named elements the code-behind uses (the tree has no markup, so no generated fields).
    private Grid News = null!;
    /// <summary>
    /// These fields are filled only at the end of BuildLayout; until then they hold null despite
    /// their non-null types.
    /// </summary>
    private Image news_Image = null!, news_ImageHorizontal = null!;
    private StackPanel stackPanel = null!, SlideShow_Content = null!;
    private Border News_Video_SideBySide = null!, News_Video_Horizontal = null!;
    private Border NewsHoverOverlay = null!, NewsImageHoverOverlay_SideBySide = null!, NewsImageHoverOverlay_Horizontal = null!;
    private Button SlideShow_Button = null!;
    private ListBox SlideShow_NavigationIndicators = null!;
    private MarkdownViewer News_Actual_Content = null!;

    /// <summary>
    /// Removes the theme's item padding, margin and selection fill so that only each item's
    /// indicator border is seen. Opacity then marks the state: 0.4 normally, 0.7 on hover and 1
    /// when selected. Styles later in the collection win where two of them match equally.
    /// </summary>
    private static void AddNavigationIndicatorStyles(ListBox listBox)
    {
        var itemStyle = new Style(x => x.OfType<ListBoxItem>());
        itemStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        itemStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0)));
        itemStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        listBox.Styles.Add(itemStyle);

        var selectedItemStyle = new Style(x => x.OfType<ListBoxItem>().Class(":selected"));
        selectedItemStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        listBox.Styles.Add(selectedItemStyle);

        // The selection highlight can be painted by the ContentPresenter inside the item's
        // template, so its background is cleared as well as the item's own.
        var selectedPresenterStyle = new Style(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>());
        selectedPresenterStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        listBox.Styles.Add(selectedPresenterStyle);

        var indicatorStyle = new Style(x => x.OfType<Border>().Class("NavigationIndicator"));
        indicatorStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.4));
        indicatorStyle.Setters.Add(new Setter(Border.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        indicatorStyle.Setters.Add(new Setter(Border.BorderBrushProperty, SolidBrush(0x66FFFFFF)));
        listBox.Styles.Add(indicatorStyle);

        var hoverIndicatorStyle = new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Border>().Class("NavigationIndicator"));
        hoverIndicatorStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.7));
        hoverIndicatorStyle.Setters.Add(new Setter(Border.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        hoverIndicatorStyle.Setters.Add(new Setter(Border.BorderBrushProperty, SolidBrush(0x99FFFFFF)));
        listBox.Styles.Add(hoverIndicatorStyle);

        var selectedIndicatorStyle = new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("NavigationIndicator"));
        selectedIndicatorStyle.Setters.Add(new Setter(Visual.OpacityProperty, 1d));
        selectedIndicatorStyle.Setters.Add(new Setter(Border.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        selectedIndicatorStyle.Setters.Add(new Setter(Border.BorderBrushProperty, SolidBrush(0xFFFFFFFF)));
        listBox.Styles.Add(selectedIndicatorStyle);

        // Pins full opacity and the brightest border for an item that is both selected and
        // hovered.
        var selectedHoverIndicatorStyle = new Style(x => x.OfType<ListBoxItem>().Class(":selected").Class(":pointerover").Descendant().OfType<Border>().Class("NavigationIndicator"));
        selectedHoverIndicatorStyle.Setters.Add(new Setter(Visual.OpacityProperty, 1d));
        selectedHoverIndicatorStyle.Setters.Add(new Setter(Border.BackgroundProperty, SolidBrush(0x00FFFFFF)));
        selectedHoverIndicatorStyle.Setters.Add(new Setter(Border.BorderBrushProperty, SolidBrush(0xFFFFFFFF)));
        listBox.Styles.Add(selectedHoverIndicatorStyle);
    }

    /// <summary>
    /// Builds one row of days, hours, minutes and seconds. Each value is a bound text block
    /// followed by a fixed unit letter, with a ":" between groups. For the four fields the panel
    /// gets 4 values, 4 units and 3 separators, 11 children in all, shown only while
    /// News_CountdownIsVisible is true.
    /// </summary>
    private StackPanel CreateCountdownPanel(double spacing, Thickness margin, double valueFontSize, double unitFontSize, Thickness unitMargin)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = spacing,
            Margin = margin
        };
        panel.Bind(Visual.IsVisibleProperty, new Binding("News_CountdownIsVisible"));

        string[] valuePaths = { "News_CountdownDays", "News_CountdownHours", "News_CountdownMinutes", "News_CountdownSeconds" };
        // Indexed in step with valuePaths, so both arrays must keep the same length and order.
        string[] units = { "d", "h", "m", "s" };

        for (int index = 0; index < valuePaths.Length; index++)
        {
            // Skipped for the first field, so the row starts with a value instead of a colon.
            if (index > 0)
            {
                var separator = CreateTextBlock("MontserratFontFamily", valueFontSize, FontWeight.Bold, SolidBrush(0x55FFFFFF));
                separator.Text = ":";
                panel.Children.Add(separator);
            }

            var value = CreateTextBlock("MontserratFontFamily", valueFontSize, FontWeight.Bold, SolidBrush(0xFFFFFFFF));
            value.Bind(TextBlock.TextProperty, new Binding(valuePaths[index]));
            panel.Children.Add(value);

            var unit = CreateTextBlock("JostFontFamily", unitFontSize, null, SolidBrush(0x55FFFFFF));
            // Bottom alignment puts the smaller unit letter at the foot of the taller value;
            // unitMargin lifts it slightly.
            unit.VerticalAlignment = VerticalAlignment.Bottom;
            unit.Margin = unitMargin;
            unit.Text = units[index];
            panel.Children.Add(unit);
        }

        return panel;
    }

    /// <summary>
    /// Creates a named, hand-cursor image that fills its frame with UniformToFill, cropping rather
    /// than letterboxing. Its opacity is bound to News_ImageOpacity.
    /// </summary>
    private Image CreateNewsImage(string name, NameScope nameScope)
    {
        var image = Named(new Image
        {
            Cursor = new Cursor(StandardCursorType.Hand),
            Stretch = Stretch.UniformToFill
        }, name, nameScope);
        image.Bind(Visual.OpacityProperty, new Binding("News_ImageOpacity"));
        // Any change to the bound opacity is animated over 400 ms with a cubic ease-out instead of
        // jumping, so setting News_ImageOpacity fades the picture in or out.
        image.Transitions = new Transitions
        {
            new DoubleTransition
            {
                Property = Visual.OpacityProperty,
                Duration = TimeSpan.FromMilliseconds(400),
                Easing = new CubicEaseOut()
            }
        };
        return image;
    }

    private static Border CreateImagePlaceholder()
    {
        // A diagonal dark gradient with a large centered picture icon, sized by its parent cell to
        // cover the same area as the image beneath it.
        var placeholder = new Border
        {
            CornerRadius = new CornerRadius(8),
            IsHitTestVisible = false,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.FromUInt32(0xFF232323), 0),
                    new GradientStop(Color.FromUInt32(0xFF111111), 1)
                }
            },
            Child = new Icon
            {
                Value = "fa-solid fa-image",
                FontSize = 48,
                Foreground = SolidBrush(0x1AFFFFFF),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        // The placeholder shows only while News_HasImage is false; it ignores hit testing so
        // clicks still reach the frame's click handler underneath.
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("!News_HasImage"));
        return placeholder;
    }

    /// <summary>
    /// Each call returns a new border, so the three overlays are independent. Opacity 0 keeps it
    /// invisible until its Opacity is changed, and ignoring hit testing keeps it from blocking
    /// pointer input.
    /// </summary>
    private static Border CreateHoverOverlay()
    {
        return new Border
        {
            Background = SolidBrush(0xFF000000),
            CornerRadius = new CornerRadius(8),
            IsHitTestVisible = false,
            Opacity = 0
        };
    }

    /// <summary>
    /// The font family is read once by key; if the key is missing or holds no FontFamily, the
    /// inherited font applies. A null weight or foreground leaves the default or inherited value,
    /// so a later binding can supply it.
    /// </summary>
    private TextBlock CreateTextBlock(string fontKey, double fontSize, FontWeight? fontWeight = null, IBrush? foreground = null)
    {
        var textBlock = new TextBlock { FontSize = fontSize };
        if (FindStaticResource(fontKey) is FontFamily fontFamily)
        {
            textBlock.FontFamily = fontFamily;
        }
        if (fontWeight.HasValue)
        {
            textBlock.FontWeight = fontWeight.Value;
        }
        if (foreground != null)
        {
            textBlock.Foreground = foreground;
        }
        return textBlock;
    }

    /// <summary>
    /// Looks first in the control's own resource lookup, then in the application's resources, which
    /// covers keys that the control's lookup cannot reach, for example before it is attached to a
    /// tree. Returns null if neither has the key, and callers then leave the property unset; the
    /// result is a snapshot that later resource changes do not update.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
        {
            return value;
        }
        if (Application.Current != null && Application.Current.TryFindResource(key, out value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// The value is ARGB with alpha in the top byte; each call creates a new immutable brush.
    /// </summary>
    private static IBrush SolidBrush(uint argb) => new ImmutableSolidColorBrush(argb);

    /// <summary>
    /// Sets Name and registers the element under the same string, then returns it so calls can be
    /// nested inline. Each name can be registered only once in the scope.
    /// </summary>
    private static T Named<T>(T element, string name, NameScope nameScope) where T : StyledElement
    {
        element.Name = name;
        nameScope.Register(name, element);
        return element;
    }
}
