/*
 * Code-behind for a chat page that connects its controls to view models resolved from the IOC
 * container. The constructor gives the page view model callbacks for scrolling the chat to the
 * bottom and for reaching the XamlRoot, hands it the progress bar, and then hooks keyboard, hover
 * and drag-and-drop handlers. Loading the view model is deferred: after the page loads, it waits
 * half a second and then runs VM.LoadAsync through IOC.RunAtUI. On Uno 5 builds, a theme color
 * view model supplies the page background through a callback, which also caches the brush for the
 * input area.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using Platform.Shared;
using Platform.Shared.Views;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.System;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using System;
using HtmlAgilityPack;



namespace WhisperUI
{
    public sealed partial class AssistantMaxChatPage : Page
    {
        private Brush _cacheBrush = null;
        /// <summary>
        /// Resolved from the container when the page is constructed; the constructor assigns its
        /// callbacks onto whatever instance the container returns here.
        /// </summary>
        public AssistantMaxPageViewModel VM = IOC.Container.GetInstance<AssistantMaxPageViewModel>();

        public AssistantMaxChatPageViewModel EditorVM = IOC.Container.GetInstance<AssistantMaxChatPageViewModel>();

        public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

        public AssistantMaxChatPage()
        {
            this.InitializeComponent();
            

            // ChangeView with null horizontal offset and zoom leaves those unchanged, and a
            // vertical offset of ScrollableHeight is the bottom; passing false for
            // disableAnimation lets the scroll animate.
            VM.ScrollToBottomCallback = () =>
            {
                if (chatScrollViewer != null)
                {
                    chatScrollViewer.ChangeView(null, chatScrollViewer.ScrollableHeight, null, false);
                }
            };

            this.Loaded += AssistantMaxChatPage_Loaded;
            VM.GetXamlRootCallback = () => {
                return this.XamlRoot;
            };
            VM.RelativeProgress = rbar;
            KeyDown += AssistantMaxChatPage_KeyDown;
            // The hover label for the reset button is wired only outside iOS builds, while the
            // attachment button's label below is wired on every build.
            if (AppGlobalSettings.IsIOSApp == false)
            {
                resetBtn.PointerEntered += (s, e) =>
                {
                    resetNewTopicText.Visibility = Visibility.Visible;
                };
                resetBtn.PointerExited += (s, e) =>
                {
                    resetNewTopicText.Visibility = Visibility.Collapsed;
                };
            }

            attachmentBtn.PointerEntered += (s, e) =>
            {
                attachNewTopicText.Visibility = Visibility.Visible;
            };
            attachmentBtn.PointerExited += (s, e) =>
            {
                attachNewTopicText.Visibility = Visibility.Collapsed;
            };

            // The listen button is hidden only when all three flags are true.
            if(AppGlobalSettings.IsUno5App && AppGlobalSettings.IsIntelliAIChatApp && AppGlobalSettings.IsSkiaMacOSApp)
            {
                listenBtn.Visibility = Visibility.Collapsed;
            }

            rootGrid.AllowDrop = true;
            // DragOver must accept an operation, here Link, or the Drop handler is not raised for
            // the dragged items.
            rootGrid.DragOver += Grid_DragOver;
            rootGrid.Drop += Grid_Drop;
            if (AppGlobalSettings.IsUno5App) {
                // Set Colors

                ThemeColorVM.GetXamlRootCallback = () => {
                    return this.XamlRoot;
                };
                ThemeColorVM.DarkThemeColor = (41, 43, 48);
                ThemeColorVM.LightThemeColor = (219, 219, 219);
                // The page background is assigned even when the brush is null, but the cache and
                // the input grid are updated only for a non-null brush; the input grid is
                // recolored only if it already has a background, so a grid with none stays without
                // one.
                ThemeColorVM.BrushCallback = (c) => {
                    this.Background = c;
                    if (c != null)
                    {
                        _cacheBrush = c;
                        if (inputGrid.Background != null)
                        {
                            inputGrid.Background = _cacheBrush;
                        }
                    }
                };
                ThemeColorVM.ReloadThemeColor();
            }
        }
        private void AssistantMaxChatPage_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Escape stops the current response; if no stop command is set, the key does nothing.
            if (e.Key == VirtualKey.Escape)
            {
                VM.StopRespondingCommand?.Execute(null);
            }
        }
        private void WindowAccessor_ColorChanged(object sender, EventArgs e)
        {
            // Reads the checked toggle-button brush from application resources; if it is missing
            // or not a Brush, no control is recolored.
            var accentColorBrush = Microsoft.UI.Xaml.Application.Current.Resources["ToggleButtonBackgroundChecked"] as Microsoft.UI.Xaml.Media.Brush;
            if (accentColorBrush != null)
            {
                // On iOS the reset button takes the accent as its foreground, elsewhere as its
                // background.
                if (AppGlobalSettings.IsIOSApp)
                {
                    resetBtn.Foreground = accentColorBrush;
                }
                else
                {
                    resetBtn.Background = accentColorBrush;
                }
                attachmentBtn.Background = accentColorBrush;
                sendBtn.Foreground = accentColorBrush;
                listenBtn.Foreground = accentColorBrush;
                stopBtn.Foreground = accentColorBrush;
                stopBtn.BorderBrush = accentColorBrush;
                var b = this.Resources["BoolToBrushConverter"] as BoolToBrushConverter;
                if (b != null)
                {
                    // Bindings through this converter that evaluate to false then show the accent
                    // brush.
                    b.FalseBrush = accentColorBrush;
                }
            }
        }
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            e.AcceptedOperation = DataPackageOperation.Link;
        }

        private async void Grid_Drop(object sender, DragEventArgs e)
        {
            if (e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                var items = await e.DataView.GetStorageItemsAsync();
                if (items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        // Each item is awaited before the next, so items are added one at a time
                        // in the order the drop delivered them.
                        await VM.TryAddStorageItem(item);
                    }
                }
            }
        }

        private async void AssistantMaxChatPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler returns to its caller at this await, so the view model loads half a
            // second after the page's Loaded event.
            await Task.Delay(500);
            IOC.RunAtUI(async () => {
                await VM.LoadAsync();
            });
           
        }

        private void Clear() {
 
            // Removes every child of the web view host.
            webViewHost.Children.Clear();
        }

        /// <summary>
        /// Runs the same delayed, UI-thread load as the Loaded handler.
        /// </summary>
        private async Task LoadViewModelAsync()
        {
            await Task.Delay(500);
            IOC.RunAtUI(async () => {
                await VM.LoadAsync();
            });
        }
    }
}
