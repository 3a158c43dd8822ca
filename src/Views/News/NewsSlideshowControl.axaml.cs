/*
 * Code-behind for a news slideshow control: it exposes named layout elements through properties,
 * attaches a slideshow view model and forwards user input to it. Setting ViewModel detaches
 * handlers from the previous model, sets DataContext, hands both image controls to the new model,
 * then subscribes to its property and news-collection changes. A News_Content change pushes
 * markdown into News_Actual_Content. An Add to MainNewsElements while no indicator is selected
 * posts a deferred sync of the indicator list's SelectedIndex to CurrentNewsIndex, and indicator
 * selections flow back through SelectNewsIndex. Pointer enter and leave handlers switch hover
 * overlays between 0.3 and 0 opacity.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Interactivity;
using GameLauncher;

namespace GameLauncher.Views.News
{
    using App = global::GameLauncher.App;
    public partial class NewsSlideshowControl : UserControl
    {
        public bool navigationCompleted = false;
        
        // Controles principales
        public Avalonia.Controls.Grid NewsGrid => News;
        /// <summary>
        /// These accessors return the named layout elements, so outside code reaches them without
        /// knowing the element names.
        /// </summary>
        public Avalonia.Controls.Image? NewsImageControl => news_Image;
        public Avalonia.Controls.Image? NewsImageHorizontalControl => news_ImageHorizontal;
        /// <summary>
        /// The accessors from here through SlideShow_MiniButtonListPanel that are written as null
        /// always return null, so callers must handle a null result.
        /// </summary>
        public Avalonia.Controls.Control? WebViewControl => null; // Ya no se usa
        public Avalonia.Controls.Control? WebViewHorizontalControl => null; // Ya no se usa
        public Avalonia.Controls.Control? StackPanelControl => stackPanel;
        public Avalonia.Controls.Control? StackPanelHorizontalControl => null; // Vertical no tiene stackPanel horizontal
        public Avalonia.Controls.Control? ImageContainerControl => News_Video_SideBySide;
        public Avalonia.Controls.Control? ImageContainerHorizontalControl => News_Video_Horizontal;
        public Avalonia.Controls.Panel? SlideShow_MiniButtonListPanel => null; // No se usa en esta versión
        public Avalonia.Controls.Control? SlideShow_ContentControl => SlideShow_Content;
        public Avalonia.Controls.Button? SlideShow_ButtonControl => SlideShow_Button;
        
        private GameLauncher.ViewModels.News.NewsSlideshowViewModel? _viewModel;
        
        public GameLauncher.ViewModels.News.NewsSlideshowViewModel? ViewModel
        {
            get => _viewModel;
            set
            {
                App.LogErrorToFile($"NewsSlideshowControl: Setting ViewModel - value is null: {value == null}");
                // Desregistrar ViewModel anterior
                if (_viewModel != null)
                {
                    App.LogErrorToFile("NewsSlideshowControl: Removing old ViewModel");
                    // Unsubscribing before replacing keeps the old model from calling into this
                    // control. When the same instance is assigned twice, it also keeps handlers
                    // from being attached twice.
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    _viewModel.MainNewsElements.CollectionChanged -= MainNewsElements_CollectionChanged;
                }
                
                _viewModel = value;
                // DataContext follows the assignment even when it is null, which clears what the
                // bindings read.
                DataContext = value;
                
                // Inicializar referencias de imagen en el ViewModel
                if (_viewModel != null)
                {
                    // The image controls are handed over before the events are subscribed, so the
                    // model holds them before any change notification reaches this control.
                    _viewModel.SetImageControls(news_Image, news_ImageHorizontal);
                    App.LogErrorToFile($"NewsSlideshowControl: Image controls set - newsImage: {news_Image != null}, newsImageHorizontal: {news_ImageHorizontal != null}");
                    
                    // Registrar nuevo ViewModel
                    _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // MainNewsElements is dereferenced without a check, so a model whose
                    // collection is null would throw here.
                    _viewModel.MainNewsElements.CollectionChanged += MainNewsElements_CollectionChanged;
                }
                
                App.LogErrorToFile($"NewsSlideshowControl: DataContext set to ViewModel - DataContext is null: {DataContext == null}");

                App.LogErrorToFile($"NewsSlideshowControl: DataContext type: {DataContext?.GetType().Name}");

                App.LogErrorToFile($"NewsSlideshowControl: Test News_Title value: {_viewModel?.News_Title}");
            }
        }

        public NewsSlideshowControl()
        {
            // The layout is built before the Loaded handler is attached. The handler only writes
            // state to the console and changes nothing.
            BuildLayout();
            
            // Agregar diagnóstico básico pero útil
            Loaded += (s, e) =>
            {
                Console.WriteLine("[NEWSSLIDESHOW/LOADED] Control loaded");
                Console.WriteLine($"[NEWSSLIDESHOW/LOADED] ViewModel is null: {_viewModel == null}");
                Console.WriteLine($"[NEWSSLIDESHOW/LOADED] DataContext is null: {DataContext == null}");
                Console.WriteLine($"[NEWSSLIDESHOW/LOADED] News Grid found: {News != null}");
                
                if (News != null)
                {
                    Console.WriteLine($"[NEWSSLIDESHOW/LOADED] News Grid IsVisible: {News.IsVisible}");
                    Console.WriteLine($"[NEWSSLIDESHOW/LOADED] News Grid Opacity: {News.Opacity}");
                    Console.WriteLine($"[NEWSSLIDESHOW/LOADED] News Grid Height: {News.Height}");
                }
                
                if (_viewModel != null)
                {
                    Console.WriteLine($"[NEWSSLIDESHOW/LOADED] News_Visible: {_viewModel.News_Visible}");
                    Console.WriteLine($"[NEWSSLIDESHOW/LOADED] News_Title: {_viewModel.News_Title}");
                    Console.WriteLine($"[NEWSSLIDESHOW/LOADED] HasNews: {_viewModel.HasNews}");
                }
            };
            
            // Los controles WebView2 ya no se usan, ahora usamos imágenes
        }
        
        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only News_Content is handled here. Other property names are ignored by this handler.
            if (e.PropertyName == nameof(GameLauncher.ViewModels.News.NewsSlideshowViewModel.News_Content))
            {
                UpdateMarkdownContent();
            }
        }

        private void MainNewsElements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Cuando las noticias se cargan (NotifyCollectionChangedAction.Add), actualizar el SelectedIndex si es necesario
            if (e.Action == NotifyCollectionChangedAction.Add && 
                SlideShow_NavigationIndicators != null &&
                _viewModel != null &&
                SlideShow_NavigationIndicators.SelectedIndex < 0)
            {
                // Usar Dispatcher para asegurar que las colecciones ya están listas
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Both checks are repeated inside the callback because the model can be
                    // cleared or replaced between posting and running.
                    if (SlideShow_NavigationIndicators != null && _viewModel != null)
                    {
                        // For example, if three items are added and CurrentNewsIndex is 0, the
                        // list ends with SelectedIndex 0. Running at Loaded priority lets the
                        // current collection change finish first.
                        SlideShow_NavigationIndicators.SelectedIndex = _viewModel.CurrentNewsIndex;
                    }
                }, Avalonia.Threading.DispatcherPriority.Loaded);
            }
        }

        private void UpdateMarkdownContent()
        {
            if (_viewModel != null && News_Actual_Content != null)
            {
                App.LogErrorToFile($"NewsSlideshowControl: Updating MarkdownViewer content - Content length: {_viewModel.News_Content?.Length ?? 0}");
                // A null News_Content becomes an empty string, so the viewer is cleared rather
                // than given null.
                News_Actual_Content.MarkdownContent = _viewModel.News_Content ?? string.Empty;
            }
        }

        private void SlideShow_Button_Click(object sender, RoutedEventArgs e)
        {
            // Play and pause state lives in the view model. The control only forwards the click.
            _viewModel?.TogglePlayPause();
        }

        /// <summary>
        /// Opening the detail view is left entirely to the model, and nothing happens while no
        /// model is attached.
        /// </summary>
        private void NewsImage_Click(object? sender, PointerPressedEventArgs e)
        {
            // Abrir detalle de noticia
            _viewModel?.OpenCurrentNewsDetail();
        }

        private void SlideShow_NavigationIndicators_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Manejar cambios en el SelectedIndex del ListBox (usado para recibir binding)
            if (sender is Avalonia.Controls.ListBox listBox && listBox.SelectedIndex >= 0 && _viewModel != null)
            {
                // A SelectedIndex of -1 means the selection was cleared, and it is skipped so no
                // invalid index reaches the model.
                App.LogErrorToFile($"[NewsSlideshowControl] SelectionChanged - SelectedIndex={listBox.SelectedIndex}, CurrentNewsIndex={_viewModel.CurrentNewsIndex}");
                // When this handler is attached to the indicator list, the deferred sync also
                // arrives here and sends CurrentNewsIndex back through SelectNewsIndex.
                _viewModel.SelectNewsIndex(listBox.SelectedIndex);
            }
        }

        // Manejadores de eventos para efectos hover
        private void News_MouseEnter(object? sender, PointerEventArgs e)
        {
            if (NewsHoverOverlay != null)
            {
                // Each of the three overlays has its own enter and leave pair. Enter sets 0.3 and
                // leave returns to 0.0.
                NewsHoverOverlay.Opacity = 0.3;
            }
        }

        private void News_MouseLeave(object? sender, PointerEventArgs e)
        {
            if (NewsHoverOverlay != null)
            {
                NewsHoverOverlay.Opacity = 0.0;
            }
        }

        private void NewsImage_SideBySide_MouseEnter(object? sender, PointerEventArgs e)
        {
            if (NewsImageHoverOverlay_SideBySide != null)
            {
                // Same 0.3 and 0.0 switch, applied only to the side-by-side image overlay.
                NewsImageHoverOverlay_SideBySide.Opacity = 0.3;
            }
        }

        private void NewsImage_SideBySide_MouseLeave(object? sender, PointerEventArgs e)
        {
            if (NewsImageHoverOverlay_SideBySide != null)
            {
                NewsImageHoverOverlay_SideBySide.Opacity = 0.0;
            }
        }

        private void NewsImage_Horizontal_MouseEnter(object? sender, PointerEventArgs e)
        {
            if (NewsImageHoverOverlay_Horizontal != null)
            {
                // Same 0.3 and 0.0 switch, applied only to the horizontal image overlay.
                NewsImageHoverOverlay_Horizontal.Opacity = 0.3;
            }
        }

        private void NewsImage_Horizontal_MouseLeave(object? sender, PointerEventArgs e)
        {
            if (NewsImageHoverOverlay_Horizontal != null)
            {
                NewsImageHoverOverlay_Horizontal.Opacity = 0.0;
            }
        }
    }
}
