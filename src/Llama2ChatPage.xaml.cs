/*
 * Code-behind for a chat page that connects its XAML controls to a view model taken from a
 * container. The constructor gives the view model callbacks for the XAML root, for resetting the
 * message list and for a progress bar, then shows or hides buttons according to app-variant flags.
 * Window colour changes restyle the buttons from an application brush. Dropped storage items are
 * passed to the view model one at a time, and the view model loads half a second after the page
 * loads. On the Uno 5 variant, a theme view model sets the page background through a callback.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using System.Linq;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Contacts;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using ParallaxGalleryControl;
using PivotParallaxTransitions;
using static ParallaxGalleryControl.MediaSize;
using static WhisperUI.IntelliMessageControl;
using Microsoft.UI.Text;
using System.Diagnostics;

namespace WhisperUI
{
    public sealed partial class Llama2ChatPage : Page
    {
        /// <summary>
        /// Both view models are resolved when the page is constructed, before the constructor body
        /// runs, so the constructor can assign callbacks to them.
        /// </summary>
        public Llama2ChatPageViewModel VM = IOC.Container.GetInstance<Llama2ChatPageViewModel>();
        public ThemeColorViewModel ThemeColorVM = IOC.Container.GetInstance<ThemeColorViewModel>();

        public Llama2ChatPage()
        {
            this.InitializeComponent();
            
            this.Loaded += ChatLLMPage_Loaded;
            VM.WindowAccessor.ColorChanged += WindowAccessor_ColorChanged;
            // The view model reads the XAML root through this callback at the moment it needs it,
            // not when the page is built, because a page's XamlRoot stays null until it joins the
            // visual tree.
            VM.GetXamlRootCallback = () => this.XamlRoot;
            VM.RelativeProgress = rbar;

            // Setting ItemsSource to null first means the list is rebuilt even when the same
            // collection is passed in again.
            VM.ResetMessageCallback = (c) => IOC.RunAtUI(() =>
            {
                msgSource.ItemsSource = null;
                msgSource.ItemsSource = c;
            });
            KeyDown += Llama2ChatPage_KeyDown;

            if (AppGlobalSettings.IsChatPDFApp || AppGlobalSettings.IsChatGPTApp)
            {
                toplogo.Visibility = Visibility.Collapsed;
            }

            if (AppGlobalSettings.IsChatPDFApp || AppGlobalSettings.IsUno5App)
            {
                toplogo.Visibility = Visibility.Collapsed;
                attachmentBtn.Visibility = Visibility.Collapsed;
            }

            // This block runs after the blocks above, so for this variant the attachment button
            // reappears on the Skia macOS build, or whenever a debugger is attached, even if an
            // earlier flag collapsed it.
            if (AppGlobalSettings.IsIntelliAIChatApp)
            {
                if (AppGlobalSettings.IsSkiaMacOSApp || Debugger.IsAttached)
                {
                    attachmentBtn.Visibility = Visibility.Visible;
                }
            }

            // The hover label for reset is wired on every variant except iOS, while the attachment
            // label below is wired on all variants.
            if (!AppGlobalSettings.IsIOSApp)
            {
                resetBtn.PointerEntered += (s,e) =>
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


            if (AppGlobalSettings.IsUno5App)
            {
                toplogo.Visibility = Visibility.Collapsed;

                if (AppGlobalSettings.IsIntelliAIChatApp &&
                    AppGlobalSettings.IsSkiaMacOSApp)
                {
                    listenBtn.Visibility = Visibility.Collapsed;
                }

                // Only on Uno 5 does the page scroll to the bottom, and only when the view model
                // raises the "MessageAdded" event.
                VM.OnMessageReceived += (s, e) =>
                {
                    if (e == "MessageAdded")
                    {
                        scrolller.ScrollToVerticalOffset(scrolller.ScrollableHeight);
                    }
                };
            }

            // Every drag is accepted as a link, and Grid_Drop ignores any payload that holds no
            // storage items.
            rootGrid.AllowDrop = true;
            rootGrid.DragOver += Grid_DragOver;
            rootGrid.Drop += Grid_Drop;

            // Load Custom Color

            if (AppGlobalSettings.IsUno5App)
            {
                ThemeColorVM.GetXamlRootCallback = () => this.XamlRoot;
                ThemeColorVM.DarkThemeColor = (41, 43, 48);
                ThemeColorVM.LightThemeColor = (219, 219, 219);
                // Each brush becomes the page background. The input grid is repainted only when a
                // cached brush already exists and the grid already has a background.
                ThemeColorVM.BrushCallback = (c) =>
                {
                    Background = c;
                    if (_cacheBrush != null)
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

        /// <summary>
        /// Pressing Escape anywhere on the page calls the view model's Stop.
        /// </summary>
        private void Llama2ChatPage_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Escape)
            {
                VM.Stop(); 
            }
        }

        Brush _cacheBrush;
        /// <summary>
        /// Takes the checked-toggle brush from the application resources and does nothing if it is
        /// missing. On iOS the reset button gets the brush as its foreground instead of its
        /// background. The converter's false brush is also updated, so values bound through it
        /// follow the same colour.
        /// </summary>
        private void WindowAccessor_ColorChanged(object sender, EventArgs e)
        {
            if (Application.Current.Resources["ToggleButtonBackgroundChecked"] is Brush b)
            {
                if (AppGlobalSettings.IsIOSApp)
                {
                    resetBtn.Foreground = b;
                }
                else
                {
                    resetBtn.Background = b;
                }
                attachmentBtn.Background = b;
                sendBtn.Foreground = b;
                listenBtn.Foreground = b;
                stopBtn.Foreground = b;
                stopBtn.BorderBrush = b;

                if (this.Resources["BoolToBrushConverter"] is BoolToBrushConverter converter)
                {
                    converter.FalseBrush = b;
                }
            }
        }

        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            e.AcceptedOperation = DataPackageOperation.Link;
        }

        /// <summary>
        /// Each dropped item is awaited in turn, so the items reach the view model in the order
        /// they were dropped.
        /// </summary>
        private async void Grid_Drop(object sender, DragEventArgs e)
        {
            if (e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                IReadOnlyList<IStorageItem> items = await e.DataView.GetStorageItemsAsync();
                if (items.Count > 0)
                {
                    foreach (IStorageItem item in items)
                    {
                        await VM.TryAddStorageItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Waits 500 ms after Loaded, then hands LoadAsync to RunAtUI. That call is not awaited, so
        /// the handler does not wait for the load to finish.
        /// </summary>
        private async void ChatLLMPage_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(500);
            IOC.RunAtUI(async () =>
            {
                await this.VM.LoadAsync();
            });
        }
    }
}
