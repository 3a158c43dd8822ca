/*
 * Builds the visual tree in code for one row of the completed-downloads list. The row is a
 * bordered three-column grid: a clickable game icon, the game's name with environment and
 * completion details, and Play and Remove buttons. Each interactive part binds its Tag to the
 * row's GameId, so the shared handlers OnGameItemClick, OnPlayButtonClickEvent and
 * OnRemoveButtonClick can tell which game was acted on. Most text and colors come from data
 * bindings or theme resources, so the row shows its data only once a DataContext is set on it.
 */
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Web;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using GameLauncher.Localization;
using GameLauncher.Services;
using GameLauncher.ViewModels;
using GameLauncher.ViewModels.Downloads;
using GameLauncher.Views.Windows;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Projektanker.Icons.Avalonia;

namespace GameLauncher.Views.Downloads;

public partial class DownloadsPageControl : UserControl, INotifyPropertyChanged, ILocalizable
{

    /// <summary>
    /// Each call creates a new set of controls with its own name scope and event subscriptions, so
    /// the returned tree can serve as one independent list item.
    /// </summary>
    private Control CreateCompletedItemView()
    {
        // Each row gets its own scope, so names like "PlayButton" stay unique within the row.
        // Registering the same name twice in one scope throws, so a single shared scope could not
        // hold several rows.
        var nameScope = new NameScope();

        var itemBorder = new Border
        {
            Name = "ItemBorder",
            Margin = new Thickness(20, 0, 20, 10),
            Padding = new Thickness(15, 12, 15, 12),
            BorderBrush = new ImmutableSolidColorBrush(0x22FFFFFF),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6)
        };
        // The scope is attached to the root border, so name lookups from any control inside this
        // row resolve within this row only.
        NameScope.SetNameScope(itemBorder, nameScope);
        nameScope.Register("ItemBorder", itemBorder);
        // The background is bound through a resource observable rather than read once, so it
        // follows later changes to the GlassBackground resource.
        itemBorder.Bind(Border.BackgroundProperty, itemBorder.GetResourceObservable("GlassBackground"));
        // Colors are ARGB. For example, 0x44FFFFFF is white with alpha 0x44 (68 of 255, about 27%
        // opacity), so hovering brightens the border slightly.
        itemBorder.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x25FFFFFF)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0x44FFFFFF))
            }
        });

        var grid = new Grid();
        // The fixed 60 px column holds the 50 px icon with some slack. The star column gives the
        // info panel all remaining width. The Auto column fits the buttons: 90 + 8 spacing + 32 =
        // 130 px.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Pixel) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
        itemBorder.Child = grid;

        // Game icon
        var iconBorder = new Border
        {
            Width = 50,
            Height = 50,
            CornerRadius = new CornerRadius(4),
            ClipToBounds = true,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        Grid.SetColumn(iconBorder, 0);
        // The icon and the info panel both route presses to OnGameItemClick. Their bound Tag
        // (GameId) is what identifies the clicked game.
        iconBorder.PointerPressed += OnGameItemClick;
        iconBorder.Bind(Control.TagProperty, new Binding("GameId"));
        iconBorder.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.8) }
        });

        var gameIcon = new Image
        {
            Name = "GameIcon",
            Stretch = Stretch.UniformToFill
        };
        nameScope.Register("GameIcon", gameIcon);
        iconBorder.Child = gameIcon;
        grid.Children.Add(iconBorder);

        // Game info
        var infoPanel = new StackPanel
        {
            Margin = new Thickness(15, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        Grid.SetColumn(infoPanel, 1);
        infoPanel.PointerPressed += OnGameItemClick;
        infoPanel.Bind(Control.TagProperty, new Binding("GameId"));

        var nameText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        };
        // The brush is looked up once, at construction. If "TextPrimary" is not found, the
        // foreground stays inherited, and later resource changes are not picked up here.
        if (this.TryFindResource("TextPrimary", out var textPrimary))
        {
            nameText.Foreground = textPrimary as IBrush;
        }
        nameText.Bind(TextBlock.TextProperty, new Binding("GameName"));
        nameText.Styles.Add(new Style(x => x.OfType<TextBlock>().Class(":pointerover"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
        });
        infoPanel.Children.Add(nameText);

        var detailsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 4, 0, 0),
            Spacing = 8
        };

        var statusText = new TextBlock { FontSize = 11 };
        // EnvironmentColor is converted to a brush by ColorToBrushConverter, so each environment
        // name is drawn in its own color.
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("EnvironmentColor") { Converter = GameLauncher.Converters.ColorToBrushConverter.Instance });
        statusText.Bind(TextBlock.TextProperty, new Binding("EnvironmentName"));
        detailsPanel.Children.Add(statusText);

        // This is a static separator between the environment name and the completion time.
        detailsPanel.Children.Add(new TextBlock
        {
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(0xFF666666),
            Text = "•"
        });

        var sizeText = new TextBlock { FontSize = 11 };
        sizeText.Bind(TextBlock.ForegroundProperty, sizeText.GetResourceObservable("SuccessGreen"));
        // This shows CompletedTime in the SuccessGreen resource color, which is bound so it can
        // follow resource changes.
        sizeText.Bind(TextBlock.TextProperty, new Binding("CompletedTime"));
        detailsPanel.Children.Add(sizeText);

        infoPanel.Children.Add(detailsPanel);
        grid.Children.Add(infoPanel);

        // Actions
        var actionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(actionsPanel, 2);

        var playButton = new Button
        {
            Name = "PlayButton",
            Width = 90,
            Height = 32,
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(4),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        nameScope.Register("PlayButton", playButton);
        // The FeaturedButton class lets page-level styles apply. The background is bound
        // separately to ThemePrimaryColor.
        playButton.Classes.Add("FeaturedButton");
        playButton.Bind(Button.BackgroundProperty, playButton.GetResourceObservable("ThemePrimaryColor"));
        playButton.Click += OnPlayButtonClickEvent;
        playButton.Bind(Control.TagProperty, new Binding("GameId"));
        playButton.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.9) }
        });

        var playContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        playContent.Children.Add(new Icon
        {
            Width = 12,
            Height = 12,
            Value = "fa-play",
            Margin = new Thickness(0, 0, 6, 0),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF)
        });

        var playText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF)
        };
        // The label is read from the DataContext of the nearest UserControl ancestor, not from the
        // row's item, so every row shows the page's PlayText. It resolves only after the row is
        // attached under a UserControl.
        playText.Bind(TextBlock.TextProperty, new Binding("DataContext.PlayText")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        playContent.Children.Add(playText);
        playButton.Content = playContent;
        actionsPanel.Children.Add(playButton);

        var removeButton = new Button
        {
            Name = "RemoveButton",
            Width = 32,
            Height = 32,
            Background = new ImmutableSolidColorBrush(0x20FF0000),
            BorderBrush = new ImmutableSolidColorBrush(0x40FF0000),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        nameScope.Register("RemoveButton", removeButton);
        // The Click handler gets the game through the Tag, which is bound to GameId just below.
        removeButton.Click += OnRemoveButtonClick;
        removeButton.Bind(Control.TagProperty, new Binding("GameId"));
        // The tooltip is a fixed English string and does not come from the localization bindings
        // used elsewhere.
        ToolTip.SetTip(removeButton, "Remove from list");
        removeButton.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Button.BackgroundProperty, new ImmutableSolidColorBrush(0x30FF0000)),
                new Setter(Button.BorderBrushProperty, new ImmutableSolidColorBrush(0x60FF0000))
            }
        });
        removeButton.Content = new Icon
        {
            Width = 14,
            Height = 14,
            Value = "fa-trash",
            Foreground = new ImmutableSolidColorBrush(0xFFFF5555)
        };
        actionsPanel.Children.Add(removeButton);

        grid.Children.Add(actionsPanel);

        // The root border is returned. Its name scope and GameId bindings resolve against whatever
        // DataContext the caller assigns.
        return itemBorder;
    }
}
